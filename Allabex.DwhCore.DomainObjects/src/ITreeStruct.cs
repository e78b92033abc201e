/*
 * Generic root that holds a list of child items; T must be a reference type.
 */
using System.Collections.Generic;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    public interface ITreeStruct<T> where T : class
    {
        List<T> Items { get; set; }
    }
}
