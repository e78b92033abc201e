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
    HttpRequestProcessor wr;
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
      this.appVirtualPath = '/' + appVirtualPath.Trim('/') + '/';
      this.appPhysicalPath = appPhysicalPath;
      this.wr = requestProcessor;
    }

    public override string MachineConfigPath
    {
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
      return this.appVirtualPath;
    }
    public override string GetAppPathTranslated()
    {
      return this.appPhysicalPath;
    }
    public override string GetAppPoolID()
    {
      string result = this.wr.GetAppPoolID();
      return result;
    }
    public override long GetBytesRead()
    {
      long result = this.wr.GetBytesRead();
      return result;
    }
    public override byte[] GetClientCertificate()
    {
      byte[] result = this.wr.GetClientCertificate();
      return result;
    }
    public override byte[] GetClientCertificateBinaryIssuer()
    {
      byte[] result = this.wr.GetClientCertificateBinaryIssuer();
      return result;
    }
    public override int GetClientCertificateEncoding()
    {
      int result = this.wr.GetClientCertificateEncoding();
      return result;
    }
    public override byte[] GetClientCertificatePublicKey()
    {
      byte[] result = this.wr.GetClientCertificatePublicKey();
      return result;
    }
    public override DateTime GetClientCertificateValidFrom()
    {
      DateTime result = this.wr.GetClientCertificateValidFrom();
      return result;
    }
    public override DateTime GetClientCertificateValidUntil()
    {
      DateTime result = this.wr.GetClientCertificateValidUntil();
      return result;
    }
    public override long GetConnectionID()
    {
      long result = this.wr.GetConnectionID();
      return result;
    }

    /// <summary>
    /// Получение пути файла приложения.
    /// </summary>
    /// <returns></returns>
    public override string GetFilePath()
    {
      string result = this.GetAppPath() + AppHostingConstants.ENDPOINT;
      return result;
    }

    /// <summary>
    /// Получение транслированного пути файла приложения.
    /// </summary>
    /// <returns></returns>
    public override string GetFilePathTranslated()
    {
      string result = Path.Combine(
        this.GetAppPathTranslated(),
        AppHostingConstants.ENDPOINT);
      return result;
    }

    public override string GetHttpVerbName()
    {
      string result = this.wr.GetHttpVerbName();
      return result;
    }
    public override string GetHttpVersion()
    {
      string result = this.wr.GetHttpVersion();
      return result;
    }
    public override string GetKnownRequestHeader(int index)
    {
      string result = this.wr.GetKnownRequestHeader(index);
      return result;
    }
    public override string GetLocalAddress()
    {
      string result = this.wr.GetLocalAddress();
      return result;
    }
    public override int GetLocalPort()
    {
      int result = this.wr.GetLocalPort();
      return result;
    }
    public override string GetPathInfo()
    {
      this.wr.GetPathInfo();
      return "";
    }
    public override byte[] GetPreloadedEntityBody()
    {
      byte[] result = this.wr.GetPreloadedEntityBody();
      return result;
    }
    public override int GetPreloadedEntityBody(byte[] buffer, int offset)
    {
      int result = this.wr.GetPreloadedEntityBody(buffer, offset);
      return result;
    }
    public override int GetPreloadedEntityBodyLength()
    {
      int result = this.wr.GetPreloadedEntityBodyLength();
      return result;
    }
    public override string GetProtocol()
    {
      string result = this.wr.GetProtocol();
      return result;
    }
    public override string GetQueryString()
    {
      string result = this.wr.GetQueryString();
      return result;
    }
    public override byte[] GetQueryStringRawBytes()
    {
      byte[] result = this.wr.GetQueryStringRawBytes();
      return result;
    }
    public override string GetRawUrl()
    {
      string result = this.GetFilePath() + "?" +
        this.GetQueryString();
      return result;
    }
    public override string GetRemoteAddress()
    {
      string result = this.wr.GetRemoteAddress();
      return result;
    }
    public override string GetRemoteName()
    {
      string result = this.wr.GetRemoteName();
      return result;
    }
    public override int GetRemotePort()
    {
      int result = this.wr.GetRemotePort();
      return result;
    }
    public override int GetRequestReason()
    {
      int result = this.wr.GetRequestReason();
      return result;
    }
    public override string GetServerName()
    {
      string result = this.wr.GetServerName();
      return result;
    }
    public override string GetServerVariable(string name)
    {
      string result = this.wr.GetServerVariable(name);
      return result;
    }
    public override int GetTotalEntityBodyLength()
    {
      int result = this.wr.GetTotalEntityBodyLength();
      return result;
    }
    public override string GetUnknownRequestHeader(string name)
    {
      string result = this.wr.GetUnknownRequestHeader(name);
      return result;
    }
    public override string[][] GetUnknownRequestHeaders()
    {
      string[][] result = this.wr.GetUnknownRequestHeaders();
      return result;
    }

    /// <summary>
    /// Получение URI для приложения.
    /// </summary>
    /// <returns></returns>
    public override string GetUriPath()
    {
      string result = this.GetAppPath();
      result = result.TrimEnd('/') +
        this.GetPathInfo() + '/' + 
        AppHostingConstants.ENDPOINT;
      return result;
    }

    public override long GetUrlContextID()
    {
      long result = this.wr.GetUrlContextID();
      return result;
    }
    public override IntPtr GetUserToken()
    {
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
      bool result = this.wr.HeadersSent();
      return result;
    }
    public override bool IsClientConnected()
    {
      bool result = this.wr.IsClientConnected();
      return result;
    }
    public override bool IsEntireEntityBodyIsPreloaded()
    {
      bool result = this.wr.IsEntireEntityBodyIsPreloaded();
      return result;
    }
    public override bool IsSecure()
    {
      bool result = this.wr.IsSecure();
      return result;
    }

    /// <summary>
    /// Маппинг пути.
    /// </summary>
    /// <param name="virtualPath"></param>
    /// <returns></returns>
    public override string MapPath(string virtualPath)
    {
      string result;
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
      int result = this.wr.ReadEntityBody(buffer, offset, size);
      return result;
    }
    public override int ReadEntityBody(byte[] buffer, int size)
    {
      int result = this.wr.ReadEntityBody(buffer, size);
      return result;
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
      HttpRuntime.ProcessRequest(this);
    }
  }
}
