/*
 * Node of a UI tree, such as the toolbar ToolbarHelper builds, with text, images, plugin names,
 * access mask and style. Children are held in Items, and a node is linked to its parent by its
 * ParentCode matching the parent's Code.
 */
using Allabex.DwhCore.Logging;
using System.Collections.Generic;

namespace Allabex.DwhCore.DomainObjects
{
    public interface ILeaf
    {
        UINodeStyle NodeStyle { get; set; }
        NodeType NodeType { get; set; }
        AccessMask Mask { get; set; }
        string Code { get; set; }
        List<ILeaf> Items { get; set; }
        string Text { get; set; }
		string Image {get;set;}
		string SelectedImage {get;set;}
		string PluginName{get;set;}
        string PluginNameWeb { get; set; }
		string ParentCode {get;set;}
        string Link {get;set;}
        string Link_Var { get; set; }
        string HotKey { get; set; }
    }
}
