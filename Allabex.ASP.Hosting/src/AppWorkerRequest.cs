/*
 * Presents a request that arrives through an HttpRequestProcessor to the ASP.NET runtime of a
 * hosted application, as if it were aimed at that application's endpoint handler.
 * AppHost.ProcessRequest builds one instance per request and calls Process, which hands it to
 * HttpRuntime.ProcessRequest. The runtime then calls back into the overrides. Most of them forward
 * to the processor, which forwards to the outer request. The members that deal with paths are
 * answered here from the application's virtual and physical paths, so every request resolves to
 * the endpoint file inside the application directory.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;

namespace Allabex.ASP.Hosting
{
  /// <summary>
  /// Рабочий объект нового приложения.
  /// </summary>
  public class AppWorkerRequest : HttpWorkerRequest
  {
    /// <summary>
    /// The processor that every forwarding member calls. It derives from MarshalByRefObject, so
    /// when it comes from another application domain each call goes through a proxy.
    /// </summary>
    HttpRequestProcessor wr;
    /// <summary>
    /// Always starts and ends with '/' after the constructor has normalised it. GetFilePath,
    /// GetUriPath and MapPath all rely on this form.
    /// </summary>
    string appVirtualPath;
    string appPhysicalPath;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="appVirtualPath"></param>
    /// <param name="appPhysicalPath"></param>
    /// <param name="requestProcessor"></param>
    public AppWorkerRequest(
      string appVirtualPath,
      string appPhysicalPath,
      HttpRequestProcessor requestProcessor)
    {
      // Normalises the path so it has exactly one slash at each end: "root/shop_2/" becomes
      // "/root/shop_2/". A null argument throws here, before any request processing starts.
      this.appVirtualPath = '/' + appVirtualPath.Trim('/') + '/';
      this.appPhysicalPath = appPhysicalPath;
      this.wr = requestProcessor;
    }

    public override string MachineConfigPath
    {
      // The configuration and install locations come from the outer request, so the hosted runtime
      // reads the same machine-level and root configuration.
      get { return this.wr.MachineConfigPath(); }
    }
    public override string MachineInstallDirectory
    {
      get { return this.wr.MachineInstallDirectory(); }
    }
    public override Guid RequestTraceIdentifier
    {
      get { return this.wr.RequestTraceIdentifier(); }
    }
    public override string RootWebConfigPath
    {
      get { return this.wr.RootWebConfigPath(); }
    }

    public override void CloseConnection()
    {
      this.wr.CloseConnection();
    }
    public override void EndOfRequest()
    {
      this.wr.EndOfRequest();
    }
    public override void FlushResponse(bool finalFlush)
    {
      this.wr.FlushResponse(finalFlush);
    }
    public override string GetAppPath()
    {
      // This is the normalised virtual path of the hosted application, not the path of the outer
      // site.
      return this.appVirtualPath;
    }
    public override string GetAppPathTranslated()
    {
      // The physical directory the request is run from. MapPath resolves paths under it and
      // GetFilePathTranslated combines it with the endpoint name.
      return this.appPhysicalPath;
    }
    public override string GetAppPoolID()
    {
      return this.wr.GetAppPoolID();
    }
    public override long GetBytesRead()
    {
      return this.wr.GetBytesRead();
    }
    public override byte[] GetClientCertificate()
    {
      return this.wr.GetClientCertificate();
    }
    public override byte[] GetClientCertificateBinaryIssuer()
    {
      return this.wr.GetClientCertificateBinaryIssuer();
    }
    public override int GetClientCertificateEncoding()
    {
      return this.wr.GetClientCertificateEncoding();
    }
    public override byte[] GetClientCertificatePublicKey()
    {
      return this.wr.GetClientCertificatePublicKey();
    }
    public override DateTime GetClientCertificateValidFrom()
    {
      return this.wr.GetClientCertificateValidFrom();
    }
    public override DateTime GetClientCertificateValidUntil()
    {
      return this.wr.GetClientCertificateValidUntil();
    }
    public override long GetConnectionID()
    {
      return this.wr.GetConnectionID();
    }

    /// <summary>
    /// Получение пути файла приложения.
    /// </summary>
    /// <returns></returns>
    public override string GetFilePath()
    {
      // The trailing slash on the application path lets the endpoint name be appended directly,
      // e.g. "/root/shop_2/" gives "/root/shop_2/app.ashx". The runtime therefore sees the
      // endpoint as the requested file whatever URL the client used.
      return this.GetAppPath() + AppHostingConstants.ENDPOINT;
    }

    /// <summary>
    /// Получение транслированного пути файла приложения.
    /// </summary>
    /// <returns></returns>
    public override string GetFilePathTranslated()
    {
      // Gives the physical file that matches GetFilePath, e.g. the application directory joined
      // with "app.ashx".
      return Path.Combine(
        this.GetAppPathTranslated(),
        AppHostingConstants.ENDPOINT);
    }

    public override string GetHttpVerbName()
    {
      return this.wr.GetHttpVerbName();
    }
    public override string GetHttpVersion()
    {
      return this.wr.GetHttpVersion();
    }
    public override string GetKnownRequestHeader(int index)
    {
      return this.wr.GetKnownRequestHeader(index);
    }
    public override string GetLocalAddress()
    {
      return this.wr.GetLocalAddress();
    }
    public override int GetLocalPort()
    {
      return this.wr.GetLocalPort();
    }
    public override string GetPathInfo()
    {
      // The outer request is still queried, but the runtime is told there is no path info. Nothing
      // follows the endpoint name in the paths built below.
      this.wr.GetPathInfo();
      return "";
    }
    public override byte[] GetPreloadedEntityBody()
    {
      return this.wr.GetPreloadedEntityBody();
    }
    public override int GetPreloadedEntityBody(byte[] buffer, int offset)
    {
      return this.wr.GetPreloadedEntityBody(buffer, offset);
    }
    public override int GetPreloadedEntityBodyLength()
    {
      return this.wr.GetPreloadedEntityBodyLength();
    }
    public override string GetProtocol()
    {
      return this.wr.GetProtocol();
    }
    public override string GetQueryString()
    {
      return this.wr.GetQueryString();
    }
    public override byte[] GetQueryStringRawBytes()
    {
      return this.wr.GetQueryStringRawBytes();
    }
    public override string GetRawUrl()
    {
      // Rebuilds the URL from the endpoint path and the outer query string. The "?" is always
      // added, so an empty query gives "/root/shop_2/app.ashx?".
      return this.GetFilePath() + "?" +
        this.GetQueryString();
    }
    public override string GetRemoteAddress()
    {
      return this.wr.GetRemoteAddress();
    }
    public override string GetRemoteName()
    {
      return this.wr.GetRemoteName();
    }
    public override int GetRemotePort()
    {
      return this.wr.GetRemotePort();
    }
    public override int GetRequestReason()
    {
      return this.wr.GetRequestReason();
    }
    public override string GetServerName()
    {
      return this.wr.GetServerName();
    }
    public override string GetServerVariable(string name)
    {
      return this.wr.GetServerVariable(name);
    }
    public override int GetTotalEntityBodyLength()
    {
      return this.wr.GetTotalEntityBodyLength();
    }
    public override string GetUnknownRequestHeader(string name)
    {
      return this.wr.GetUnknownRequestHeader(name);
    }
    public override string[][] GetUnknownRequestHeaders()
    {
      return this.wr.GetUnknownRequestHeaders();
    }

    /// <summary>
    /// Получение URI для приложения.
    /// </summary>
    /// <returns></returns>
    public override string GetUriPath()
    {
      // Gives the same endpoint URL as GetFilePath, built step by step below.
      string result = this.GetAppPath();
      // Worked case: "/root/shop_2/" is trimmed to "/root/shop_2", the empty path info is added,
      // then "/" and "app.ashx", giving "/root/shop_2/app.ashx".
      result = result.TrimEnd('/') +
        this.GetPathInfo() + '/' + 
        AppHostingConstants.ENDPOINT;
      return result;
    }

    public override long GetUrlContextID()
    {
      return this.wr.GetUrlContextID();
    }
    public override IntPtr GetUserToken()
    {
      // The runtime receives a zero handle here, not the token the outer request reports. The same
      // applies to the virtual path token below.
      this.wr.GetUserToken();
      return IntPtr.Zero;
    }
    public override IntPtr GetVirtualPathToken()
    {
      this.wr.GetVirtualPathToken();
      return IntPtr.Zero;
    }
    public override bool HeadersSent()
    {
      return this.wr.HeadersSent();
    }
    public override bool IsClientConnected()
    {
      return this.wr.IsClientConnected();
    }
    public override bool IsEntireEntityBodyIsPreloaded()
    {
      return this.wr.IsEntireEntityBodyIsPreloaded();
    }
    public override bool IsSecure()
    {
      return this.wr.IsSecure();
    }

    /// <summary>
    /// Маппинг пути.
    /// </summary>
    /// <param name="virtualPath"></param>
    /// <returns></returns>
    public override string MapPath(string virtualPath)
    {
      string result;
      // A path under the application prefix is mapped below the application directory. For
      // example, "/root/shop_2/img/a.png" becomes the application directory joined with
      // "img\a.png". Any other path, including "/root/shop_2" without its trailing slash, maps to
      // the application directory itself. A null path throws.
      if (virtualPath.StartsWith(this.GetAppPath()))
        result = Path.Combine(
          this.GetAppPathTranslated(),
          virtualPath.Substring(this.GetAppPath().Length)
          .TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
      else
        result = this.GetAppPathTranslated();

      return result;
    }

    public override int ReadEntityBody(byte[] buffer, int offset, int size)
    {
      // Reads the body through the outer request, so data crosses the domain boundary in the
      // returned buffer.
      return this.wr.ReadEntityBody(buffer, offset, size);
    }
    public override int ReadEntityBody(byte[] buffer, int size)
    {
      return this.wr.ReadEntityBody(buffer, size);
    }
    public override void SendCalculatedContentLength(int contentLength)
    {
      this.wr.SendCalculatedContentLength(contentLength);
    }
    public override void SendCalculatedContentLength(long contentLength)
    {
      this.wr.SendCalculatedContentLength(contentLength);
    }
    public override void SendKnownResponseHeader(int index, string value)
    {
      this.wr.SendKnownResponseHeader(index, value);
    }
    public override void SendResponseFromFile(
      IntPtr handle, long offset, long length)
    {
      this.wr.SendResponseFromFile(handle, offset, length);
    }
    public override void SendResponseFromFile(
      string filename, long offset, long length)
    {
      this.wr.SendResponseFromFile(filename, offset, length);
    }
    public override void SendResponseFromMemory(byte[] data, int length)
    {
      this.wr.SendResponseFromMemory(data, length);
    }
    public override void SendResponseFromMemory(IntPtr data, int length)
    {
      this.wr.SendResponseFromMemory(data, length);
    }
    public override void SendStatus(int statusCode, string statusDescription)
    {
      this.wr.SendStatus(statusCode, statusDescription);
    }
    public override void SendUnknownResponseHeader(string name, string value)
    {
      this.wr.SendUnknownResponseHeader(name, value);
    }

    /// <summary>
    /// Установка оповещения об окончании отправки ответа.
    /// </summary>
    /// <param name="callback"></param>
    /// <param name="extraData"></param>
    public override void SetEndOfSendNotification(
      EndOfSendNotification callback, object extraData)
    {
      //если extraData не имеет прокси по ссылке, то его типом может быть что 
      //угодно и, ввиду невозможности сериализации, попытка вызова метода
      //завершится ошибкой, помимо этого, дополнительные данные также
      //не имеют смысла.
      if (extraData is MarshalByRefObject)
        this.wr.SetEndOfSendNotification(callback, extraData);
      else
        this.wr.SetEndOfSendNotification(callback, null);
    }

    /// <summary>
    /// Процессинг запроса приложением.
    /// </summary>
    public void Process()
    {
      // Runs the ASP.NET pipeline of the current application domain for this request. Every later
      // runtime callback lands on the overrides above.
      HttpRuntime.ProcessRequest(this);
    }
  }
}
