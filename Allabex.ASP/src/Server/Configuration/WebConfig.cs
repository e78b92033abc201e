/*
 * Holds plain settings objects shaped like the system.web group and its sessionState section; each
 * constructor creates the level below, so a new WebConfig has SystemWeb.SessionState ready to
 * fill.
 */
using System.Web;
using System.Web.Configuration;
using Allabex.ASP.Server;
using Allabex.ASP.Core.Extensions;
using Allabex.ASP.Core.Data;

namespace Allabex.ASP.Server.Configuration
{
    public class WebConfig
    {
        public WebConfig()
        {
            SystemWeb = new SystemWebSectionGroupInfo();
        }
        
        public SystemWebSectionGroupInfo SystemWeb { get; set; }
    }
    public class SessionStateSectionInfo
    {
        public SessionStateSectionInfo()
        {

        }
        public static readonly string name = @"sessionState";
        /// <summary>
        /// Spells out the group's name, a slash, then this section's name, so it must change along
        /// with either.
        /// </summary>
        public static readonly string fullName = @"system.web/sessionState";
        public HttpCookieMode Cookieless { get; set; }
        public int MaxUploadFileSize { get; set; }
    }
    
    public class SystemWebSectionGroupInfo
    {
        public SystemWebSectionGroupInfo()
        {
            SessionState = new SessionStateSectionInfo();
        }
        public static readonly string name = @"system.web";
        public SessionStateSectionInfo SessionState { get; set; }
    }
}
