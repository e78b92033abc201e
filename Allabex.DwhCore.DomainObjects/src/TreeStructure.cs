/*
 * Root container of ILeaf nodes. Items starts as an empty list, so ToolbarHelper adds to it
 * directly.
 */
using System;
using System.Collections.Generic;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    [Serializable]
    public class TreeStructure : ITreeStruct<ILeaf>
    {
        public List<ILeaf> Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
    	private List<ILeaf> m_items = new List<ILeaf>();
    }
}
