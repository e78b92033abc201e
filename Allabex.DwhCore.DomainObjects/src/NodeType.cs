/*
 * Kinds of tree node; Leaf starts every node at NODE_NONE. Values are implicit and sequential from
 * 0, so inserting or reordering a member changes the number of every later one wherever the number
 * is stored or compared.
 */
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    public enum NodeType
    {
        NODE_NONE,

        NODE_TREE_VERSION,

        NODE_ALGORITM,

        NODE_DS,

        NODE_DS_FILTER,

        NODE_PROJECT,

        NODE_PROJECT_CUBE,

        NODE_REP,

        NODE_VERSION,

        UNKNOWN,

        /// <summary>
        /// The _SYS, _ARM and _USER groups repeat mostly the same kinds with a different suffix.
        /// </summary>
        NODE_FOLD_SYS,
        NODE_DOC_SYS,
        NODE_DICT_SYS,
        NODE_NASTR_SYS,
        NODE_EOD_IN_SYS,
        NODE_EOD_OUT_SYS,
        NODE_EOD_SYS,
        NODE_REP_SYS,
        NODE_REP_US_SYS,
        NODE_REP_ALL_US_SYS,
        NODE_FILT_SYS,
        NODE_VRNRS_SYS, 

        /// <summary>
        /// The _ARM group also has NODE_UFOLD_ARM, which the other two groups lack.
        /// </summary>
        NODE_FOLD_ARM,
        NODE_UFOLD_ARM,
        NODE_DOC_ARM,
        NODE_DICT_ARM,
        NODE_NASTR_ARM,
        NODE_EOD_IN_ARM, 
        NODE_EOD_OUT_ARM,
        NODE_EOD_ARM,
        NODE_FILT_ARM,
        NODE_REP_ARM,
        NODE_REP_US_ARM,
        NODE_REP_ALL_US_ARM,
        NODE_VRNRS_ARM,

        NODE_FOLD_USER,
        NODE_DOC_USER,
        NODE_DICT_USER,
        NODE_NASTR_USER,
        NODE_EOD_IN_USER,
        NODE_EOD_OUT_USER,
        NODE_EOD_USER,
        NODE_REP_USER,
        NODE_REP_US_USER,
        NODE_REP_ALL_US_USER,
        NODE_FILT_USER,
        NODE_VRNRS_USER
        
    }
}
