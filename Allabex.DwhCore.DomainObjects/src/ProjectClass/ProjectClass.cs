/*
 * Serializable settings of a project: its name, version, start-up methods for desktop and web, and
 * the query texts for the navigator and the main menu. Every property is a plain get and set over
 * its field, with no checks or defaults, so an unset value is null.
 */
using System;

namespace Allabex.DwhCore.DomainObjects.ProjectClass
{
    [Serializable]
    public class ProjectClass
    {
        private string m_Name;
        private string m_StartUpMethod;
        private string m_StartUpMethodWeb;
        private string m_version;
        private string m_navigatorQuery;
        private string m_mainMenuQuery;

        /// <summary>
        /// Holds query text only; nothing in this class runs it.
        /// </summary>
        public string NavigatorQuery
        {
            get { return m_navigatorQuery; }
            set { m_navigatorQuery = value; }
        }

        public string MainMenuQuery
        {
            get { return m_mainMenuQuery; }
            set { m_mainMenuQuery = value; }
        }
       
        public string Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        public string StartUpMethod
        {
            get { return m_StartUpMethod; }
            set { m_StartUpMethod = value; }
        }
        
        public string StartUpMethodWeb
        {
            get { return m_StartUpMethodWeb; }
            set { m_StartUpMethodWeb = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
    }
}
