/*
 * Wraps the HttpWorkerRequest of a live request in the outer site so that it can be handed by
 * reference to a hosted application in another application domain. AppWorkerRequest calls these
 * methods there through a proxy, and each one forwards directly to the captured worker request.
 * Properties of the worker request are exposed as methods. Returning null from
 * InitializeLifetimeService gives the object an unlimited remoting lease, so the proxy stays
 * usable for as long as the hosted runtime holds it.
 */
using System;
using System.Web;
using System.Web.Hosting;

namespace Allabex.ASP.Hosting
{
  /// <summary>
  /// Хелпер-класс для инкапсуляции процессора запросов.
  /// </summary>
  public class HttpRequestProcessor : MarshalByRefObject
  {
    /// <summary>
    /// Рабочий запрос.
    /// </summary>
    private HttpWorkerRequest wr;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="httpContext"></param>
    public HttpRequestProcessor(HttpContext httpContext)
    {
      // Gets the worker request of the current request through HttpContext's IServiceProvider
      // implementation, which returns it when asked for the HttpWorkerRequest type. The processor
      // is tied to this one request, so it must be built while that request is still being served.
      this.wr = (HttpWorkerRequest)((IServiceProvider)httpContext).GetService(
        typeof(HttpWorkerRequest));
    }

    public string MachineConfigPath()
    {
      return wr.MachineConfigPath;
    }

    public string MachineInstallDirectory()
    {
      return wr.MachineInstallDirectory;
    }

    public Guid RequestTraceIdentifier()
    {
      return wr.RequestTraceIdentifier;
    }

    public string RootWebConfigPath()
    {
      return wr.RootWebConfigPath;
    }

    public void CloseConnection()
    {
      wr.CloseConnection();
    }

    public void EndOfRequest()
    {
      wr.EndOfRequest();
    }

    public void FlushResponse(bool finalFlush)
    {
      wr.FlushResponse(finalFlush);
    }

    /// <summary>
    /// These report the paths of the outer application, not of the hosted one. AppWorkerRequest
    /// answers these questions itself instead of calling them.
    /// </summary>
    public string GetAppPath()
    {
      return wr.GetAppPath();
    }

    public string GetAppPathTranslated()
    {
      return wr.GetAppPathTranslated();
    }

    public string GetAppPoolID()
    {
      return wr.GetAppPoolID();
    }

    public long GetBytesRead()
    {
      return wr.GetBytesRead();
    }

    public byte[] GetClientCertificate()
    {
      return wr.GetClientCertificate();
    }

    public byte[] GetClientCertificateBinaryIssuer()
    {
      return wr.GetClientCertificateBinaryIssuer();
    }

    public int GetClientCertificateEncoding()
    {
      return wr.GetClientCertificateEncoding();
    }

    public byte[] GetClientCertificatePublicKey()
    {
      return wr.GetClientCertificatePublicKey();
    }

    public DateTime GetClientCertificateValidFrom()
    {
      return wr.GetClientCertificateValidFrom();
    }

    public DateTime GetClientCertificateValidUntil()
    {
      return wr.GetClientCertificateValidUntil();
    }

    public long GetConnectionID()
    {
      return wr.GetConnectionID();
    }

    /// <summary>
    /// Gives the file path of the outer request. The hosted runtime sees the endpoint path built by
    /// AppWorkerRequest instead.
    /// </summary>
    public string GetFilePath()
    {
      return wr.GetFilePath();
    }

    public string GetFilePathTranslated()
    {
      return wr.GetFilePathTranslated();
    }

    public string GetHttpVerbName()
    {
      return wr.GetHttpVerbName();
    }

    public string GetHttpVersion()
    {
      return wr.GetHttpVersion();
    }

    public string GetKnownRequestHeader(int index)
    {
      return wr.GetKnownRequestHeader(index);
    }

    public string GetLocalAddress()
    {
      return wr.GetLocalAddress();
    }

    public int GetLocalPort()
    {
      return wr.GetLocalPort();
    }

    public string GetPathInfo()
    {
      return wr.GetPathInfo();
    }

    public byte[] GetPreloadedEntityBody()
    {
      return wr.GetPreloadedEntityBody();
    }

    public int GetPreloadedEntityBody(byte[] buffer, int offset)
    {
      return wr.GetPreloadedEntityBody(buffer, offset);
    }

    public int GetPreloadedEntityBodyLength()
    {
      return wr.GetPreloadedEntityBodyLength();
    }

    public string GetProtocol()
    {
      return wr.GetProtocol();
    }

    public string GetQueryString()
    {
      return wr.GetQueryString();
    }

    public byte[] GetQueryStringRawBytes()
    {
      return wr.GetQueryStringRawBytes();
    }

    /// <summary>
    /// The URL exactly as the client sent it to the outer site.
    /// </summary>
    public string GetRawUrl()
    {
      return wr.GetRawUrl();
    }

    public string GetRemoteAddress()
    {
      return wr.GetRemoteAddress();
    }

    public string GetRemoteName()
    {
      return wr.GetRemoteName();
    }

    public int GetRemotePort()
    {
      return wr.GetRemotePort();
    }

    public int GetRequestReason()
    {
      return wr.GetRequestReason();
    }

    public string GetServerName()
    {
      return wr.GetServerName();
    }

    public string GetServerVariable(string name)
    {
      return wr.GetServerVariable(name);
    }

    public int GetTotalEntityBodyLength()
    {
      return wr.GetTotalEntityBodyLength();
    }

    public string GetUnknownRequestHeader(string name)
    {
      return wr.GetUnknownRequestHeader(name);
    }

    public string[][] GetUnknownRequestHeaders()
    {
      return wr.GetUnknownRequestHeaders();
    }

    public string GetUriPath()
    {
      return wr.GetUriPath();
    }

    public long GetUrlContextID()
    {
      return wr.GetUrlContextID();
    }

    /// <summary>
    /// Returns the outer request's handle. Handles are only meaningful in the process that issued
    /// them.
    /// </summary>
    public IntPtr GetUserToken()
    {
      return wr.GetUserToken();
    }

    public IntPtr GetVirtualPathToken()
    {
      return wr.GetVirtualPathToken();
    }

    public bool HeadersSent()
    {
      return wr.HeadersSent();
    }

    public bool IsClientConnected()
    {
      return wr.IsClientConnected();
    }

    public bool IsEntireEntityBodyIsPreloaded()
    {
      return wr.IsEntireEntityBodyIsPreloaded();
    }

    public bool IsSecure()
    {
      return wr.IsSecure();
    }

    /// <summary>
    /// Resolves against the outer site's mapping, not against the hosted application's directory.
    /// </summary>
    public string MapPath(string virtualPath)
    {
      return wr.MapPath(virtualPath);
    }

    public int ReadEntityBody(byte[] buffer, int offset, int size)
    {
      return wr.ReadEntityBody(buffer, offset, size);
    }

    public int ReadEntityBody(byte[] buffer, int size)
    {
      // This overload has no offset, so it reads into the buffer from position 0. For example, a
      // size of 4096 fills buffer[0..4095] at most.
      return wr.ReadEntityBody(buffer, 0, size);
    }

    public void SendCalculatedContentLength(int contentLength)
    {
      wr.SendCalculatedContentLength(contentLength);
    }

    public void SendCalculatedContentLength(long contentLength)
    {
      wr.SendCalculatedContentLength(contentLength);
    }

    public void SendKnownResponseHeader(int index, string value)
    {
      wr.SendKnownResponseHeader(index, value);
    }

    public void SendResponseFromFile(IntPtr handle, long offset, long length)
    {
      wr.SendResponseFromFile(handle, offset, length);
    }

    public void SendResponseFromFile(string filename, long offset, long length)
    {
      wr.SendResponseFromFile(filename, offset, length);
    }

    public void SendResponseFromMemory(byte[] data, int length)
    {
      wr.SendResponseFromMemory(data, length);
    }

    public void SendResponseFromMemory(IntPtr data, int length)
    {
      wr.SendResponseFromMemory(data, length);
    }

    public void SendStatus(int statusCode, string statusDescription)
    {
      wr.SendStatus(statusCode, statusDescription);
    }

    public void SendUnknownResponseHeader(string name, string value)
    {
      wr.SendUnknownResponseHeader(name, value);
    }

    public void SetEndOfSendNotification(
      HttpWorkerRequest.EndOfSendNotification callback, object extraData)
    {
      // extraData is passed through as given. AppWorkerRequest has already replaced any value that
      // does not derive from MarshalByRefObject with null.
      wr.SetEndOfSendNotification(callback, extraData);
    }

    public override object InitializeLifetimeService()
    {
      // A null lifetime service means the remoting lease never expires. The object lives for as
      // long as the outer domain keeps it.
      return null;
    }
  }
}
