using System;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;

namespace Allabex.ASP.Hosting
{
  /// <summary>
  /// Хост ASP приложения.
  /// </summary>
  public class AppHost : MarshalByRefObject, IRegisteredObject
  {
    /// <summary>
    /// Идентификатор запущенного приложения.
    /// </summary>
    private string fAppID;

    /// <summary>
    /// Наименование приложения.
    /// </summary>
    private string fAppName;

    /// <summary>
    /// Версия приложения.
    /// </summary>
    private string fAppVersion;

    /// <summary>
    /// Виртуальный путь к папке приложения.
    /// </summary>
    private string fAppVirtualPath;

    /// <summary>
    /// Физический путь к папке приложения.
    /// </summary>
    private string fAppPhysicalPath;

    /// <summary>
    /// Домен текущего приложения.
    /// </summary>
    private AppDomain fAppDomain;

    /// <summary>
    /// Конструктор.
    /// </summary>
    public AppHost()
    {
      HostingEnvironment.RegisterObject(this);

      AppID = HostingEnvironment.ApplicationID;
      AppVirtualPath = HostingEnvironment.ApplicationVirtualPath;
      AppPhysicalPath = HostingEnvironment.ApplicationPhysicalPath;
      AppDomain = AppDomain.CurrentDomain;
    }

    public string AppID
    {
      get { return fAppID; }
      private set { fAppID = value; }
    }

    public string AppName
    {
      get { return fAppName; }
      internal set { fAppName = value; }
    }

    public string AppVersion
    {
      get { return fAppVersion; }
      internal set { fAppVersion = value; }
    }

    public string AppVirtualPath
    {
      get { return fAppVirtualPath; }
      private set { fAppVirtualPath = value; }
    }

    public string AppPhysicalPath
    {
      get { return fAppPhysicalPath; }
      private set { fAppPhysicalPath = value; }
    }

    public AppDomain AppDomain
    {
      get { return fAppDomain; }
      private set { fAppDomain = value; }
    }

    /// <summary>
    /// Обработчик запроса приложением.
    /// </summary>
    /// <param name="requestProcessor"></param>
    public void ProcessRequest(HttpRequestProcessor requestProcessor)
    {
      try
      {
        var workerRequest = new AppWorkerRequest(
          AppVirtualPath,
          AppPhysicalPath,
          requestProcessor);
        workerRequest.Process();
      }
      catch (Exception error)
      {
        throw new Exception(
          "Ошибка при обработке запроса приложением.", error);
      }
    }

    /// <summary>
    /// Хелпер-метод.
    /// </summary>
    /// <returns></returns>
    public override object InitializeLifetimeService()
    {
      return null;
    }

    /// <summary>
    /// Остановка хоста приложения.
    /// </summary>
    /// <param name="immediate"></param>
    void IRegisteredObject.Stop(bool immediate)
    {
      HostingEnvironment.UnregisterObject(this);
    }
  }
}
