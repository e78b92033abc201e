/*
 * Read-only view of a list: its document schema, its entries as a table, a count and a toolbar
 * tree.
 */
using System.Data;
using Allabex.DwhCore.DomainObjects;

namespace Allabex.DwhCore.DomainObjectsManagers
{
    public interface IListController
    {
        DocumentSchema Schema { get; }
        DataTable Entries { get; }
        int Count { get; }
        ITreeStruct<ILeaf> Toolbar { get; }
    }
}
