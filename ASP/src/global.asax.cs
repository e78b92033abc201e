/*
 * Ties service lifetime to the ASP.NET application: on start it creates a trace-level logger, runs
 * Init, then starts BaseService; on end it stops it, passing the host's shutdown reason.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.Profile;
using Allabex.DwhCore.Logging;
using Allabex.ASP.Services;
using System.Web.Hosting;

namespace ASP
{
  public class Global : System.Web.HttpApplication
  {
    /// <summary>
    /// Casts the current context's profile to DefaultProfile, so reading it throws if the profile
    /// is of another type.
    /// </summary>
    protected DefaultProfile Profile
    {
      get { return (DefaultProfile)Context.Profile; }
    }



    void Application_Start(object sender, EventArgs e)
    {
      Loggers.CreateDefaultLogger(Loggers.LogLevel.Trace);
      Init();
      BaseService.Start(this);
    }

    void Application_End(object sender, EventArgs e)
    {
      BaseService.Stop("Причина: " + HostingEnvironment.ShutdownReason);
    }
  }

}
