/*
 * Serializable node of a UI tree: a plain implementation of ILeaf whose properties read and write
 * private fields with no checks. ToolbarHelper fills instances through the parameterless
 * constructor and the setters and links them through Items. The other constructors set the common
 * fields in one call. Code and ParentCode are plain strings, and nothing here checks that they
 * match.
 */
using System;
using System.Collections.Generic;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    [Serializable] 
    public class Leaf : ILeaf
    {
        private string m_code;
        private string m_image;
        private string m_link;
        private string m_link_var;
        private AccessMask m_mask;
        private UINodeStyle m_NodeStyle;
        /// <summary>
        /// The only field with an explicit start value; every constructor leaves it as NODE_NONE.
        /// </summary>
        private NodeType m_nodeType = NodeType.NODE_NONE;
        private string m_parentCode;
        private string m_pluginName;
		private string m_selectedImage;
        private string m_text;
        private string m_pluginNameWeb;
		private string m_hotKey;

        public UINodeStyle NodeStyle
        {
            get { return m_NodeStyle; }
            set { m_NodeStyle = value; }
        }

        public NodeType NodeType
        {
            get { return m_nodeType; }
            set { this.m_nodeType = value; }
        }

        public AccessMask Mask
        {
            get { return m_mask; }
            set { m_mask = value; }
        }

		public string SelectedImage
		{
			get { return m_selectedImage; }
			set { this.m_selectedImage = value; }
		}

        public string PluginName
        {
            get { return m_pluginName; }
            set { this.m_pluginName = value; }
        }

        public string PluginNameWeb
        {
            get { return m_pluginNameWeb; }
            set { this.m_pluginNameWeb = value; }
        }


        public string ParentCode
        {
            get { return m_parentCode; }
            set { m_parentCode = value; }
        }

        public string Link
        {
            get { return m_link; }
            set { m_link = value; }
        }

        public string Link_Var
        {
            get { return m_link_var; }
            set { m_link_var = value; }
        }


		public string HotKey
		{
			get { return m_hotKey; }
			set { m_hotKey = value; }
		}


		public string Code
		{
			get { return m_code; }
			set { this.m_code = value; }
		}

        public string Image
        {
            get { return m_image; }
            set { m_image = value; }
        }

        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }
        
        /// <summary>
        /// Starts as an empty list, so children can be added at once. The setter accepts any list,
        /// null included.
        /// </summary>
        private List<ILeaf> m_items = new List<ILeaf>();

        public List<ILeaf> Items
        {
            get { return m_items; }
            set { m_items = value; }
        }


        /// <summary>
        /// Leaves NodeStyle and Mask at their zero values, UINodeStyle.DEFAULT and
        /// AccessMask.DEFAULT.
        /// </summary>
        public Leaf()
        {
        }

        /// <summary>
        /// imageID is stored as Image. NodeStyle is set to BUTTONTOOL, and Mask stays
        /// AccessMask.DEFAULT.
        /// </summary>
        public Leaf(string text, string pluginName, string imageID, string code)
        {
            m_image = imageID;
            m_pluginName = pluginName;
            m_text = text;
            m_code = code;
            m_NodeStyle = UINodeStyle.BUTTONTOOL;
        }

        /// <summary>
        /// Same as the four-argument form, but with Mask given.
        /// </summary>
        public Leaf(string text, string pluginName, string imageID, string code, AccessMask mask)
        {
        	m_code = code;
            m_image = imageID;
            m_pluginName = pluginName;
            m_text = text;
            m_NodeStyle = UINodeStyle.BUTTONTOOL;
            m_mask = mask;
        }

        /// <summary>
        /// Takes the node style explicitly instead of defaulting it to BUTTONTOOL.
        /// </summary>
        public Leaf(string text, string pluginName, string imageID, string code, AccessMask mask, UINodeStyle nodeStyle)
        {
        	m_code = code;
            m_image = imageID;
            m_pluginName = pluginName;
            m_text = text;          
            m_NodeStyle = nodeStyle;
            m_mask = mask;
        }

        /// <summary>
        /// The only constructor that sets PluginNameWeb. ParentCode, Link, Link_Var, SelectedImage
        /// and HotKey are set by none of the constructors.
        /// </summary>
        public Leaf(string text, string pluginName, string imageID, string code, AccessMask mask, UINodeStyle nodeStyle, string pluginNameWeb)
        {
            m_code = code;
            m_image = imageID;
            m_pluginName = pluginName;
            m_pluginNameWeb = pluginNameWeb;
            m_text = text;
            m_NodeStyle = nodeStyle;
            m_mask = mask;
        }
    }
}
