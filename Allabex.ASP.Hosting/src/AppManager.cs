using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Allabex.ASP.Hosting
{
  /// <summary>
  /// Application's manager.
  /// </summary>
  public class AppManager
  {
    /// <summary>
    /// Base physical directory to store and execute applications.
    /// </summary>
    public static string AppsBaseDirectory()
    {
      return Path.Combine(
        AppDomain.CurrentDomain.BaseDirectory,
        AppHostingConstants.APPS_BASEDIR);
    }

    /// <summary>
    /// Checks if the app is a valid app to execute. Its directory must contain
    /// the endpoint file within.
    /// </summary>
    /// <param name="appName">Application name.</param>
    /// <param name="appVersion">Application's version.</param>
    /// <returns></returns>
    public static bool AppExists(string appName, string appVersion)
    {
      var appPhysicalPath = GetAppPhysicalPath(appName, appVersion);

      //result
      return Directory.Exists(appPhysicalPath) &&
        Directory.GetFiles(
          appPhysicalPath,
          AppHostingConstants.ENDPOINT).Length > 0;
    }

    /// <summary>
    /// Runs the app subject to execute.
    /// </summary>
    /// <param name="appName">Application name.</param>
    /// <param name="appVersion">Application's version.</param>
    /// <returns></returns>
    public static AppHost RunApp(string appName, string appVersion)
    {
      try
      {
        var appPhysicalPath = GetAppPhysicalPath(appName, appVersion);
        var appVirtualPath = GetAppVirtualPath(appName, appVersion);

        var appID = GetAppID(appVirtualPath, appPhysicalPath);

        //получение существующего или создание нового приложения
        ApplicationManager appManager = 
          ApplicationManager.GetApplicationManager();
        var app = (AppHost)appManager.CreateObject(appID, //идентификатор
          typeof(AppHost), //тип создаваемого объекта
          appVirtualPath, //путь
          appPhysicalPath, 
          false, //не считать ошибкой уже существующий объект
          true); //выбрасывать исключение при ошибке создания

        //атрибуты хоста приложения
        app.AppName = appName;
        app.AppVersion = appVersion;
        //result
        return app;
      }
      catch (Exception error)
      {
        throw new Exception(
          "Ошибка активации хоста приложения.", error);
      }
    }

    /// <summary>
    /// Gets application's physical path.
    /// </summary>
    /// <param name="appName">Name of the application.</param>
    /// <param name="appVersion">The version.</param>
    /// <returns></returns>
    public static string GetAppPhysicalPath(string appName, string appVersion)
    {
      if (string.IsNullOrEmpty(appVersion))
        return Path.Combine(
          AppsBaseDirectory(),
          appName);
      else
        return Path.Combine(
          AppsBaseDirectory(),
          appName + AppHostingConstants.APPNAMEVERSION_DELIMITER +
          appVersion);
    }

    /// <summary>
    /// Creates application's physical path.
    /// </summary>
    /// <param name="appName">Name of the application.</param>
    /// <param name="appVersion">The version.</param>
    /// <returns></returns>
    public static string CreateAppPhysicalPath(string appName, string appVersion)
    {
      var appPath = GetAppPhysicalPath(appName, appVersion); 
      if (!Directory.Exists(appPath))
        Directory.CreateDirectory(appPath);
      //result
      return appPath;
    }

    /// <summary>
    /// Gets application's virtual path.
    /// </summary>
    /// <param name="appName">Name of the application.</param>
    /// <param name="appVersion">The version.</param>
    /// <returns></returns>
    public static string GetAppVirtualPath(string appName, string appVersion)
    {
      if (string.IsNullOrEmpty(appVersion))
        return string.Format(
          "{0}/{1}",
          HostingEnvironment.ApplicationVirtualPath.TrimEnd('/'),
          appName);
      else
        return string.Format(
          "{0}/{1}",
          HostingEnvironment.ApplicationVirtualPath.TrimEnd('/'),
          appName + AppHostingConstants.APPNAMEVERSION_DELIMITER + appVersion);
    }

    /// <summary>
    /// Gets application's ID.
    /// </summary>
    /// <param name="appVirtualPath">App's virtual path.</param>
    /// <param name="appPhysicalPath">App's physical path.</param>
    /// <returns></returns>
    public static string GetAppID(string appVirtualPath, string appPhysicalPath)
    {
      return
        (appVirtualPath + appPhysicalPath).ToLowerInvariant()
        .GetHashCode().ToString("x");
    }
  }
}
