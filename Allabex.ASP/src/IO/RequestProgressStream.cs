/*
 * Wraps the body stream of an HttpWebRequest in the ProgressStream base. ContentLength must be
 * set before, since it is taken as the expected total; the request stream is closed with the
 * wrapper.
 */
using System.Net;

namespace Allabex.ASP.IO
{
  /// <summary>
  /// Обертка по управлению записью потока запроса.
  /// </summary>
  public class RequestProgressStream : Core.IO.ProgressStream
  {
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="RequestProgressStream"/>.
    /// </summary>
    /// <param name="request"><see cref="HttpWebRequest"/>, в который записываются данные.</param>
    public RequestProgressStream(HttpWebRequest request)
      : base(request.GetRequestStream(), false)
    {
      this.SetLength(request.ContentLength);
    }
  }
}
