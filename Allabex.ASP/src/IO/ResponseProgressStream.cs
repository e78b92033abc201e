/*
 * Wraps the body stream of an HttpWebResponse in the ProgressStream base, passing false as its
 * second argument.
 */
using System.Net;

namespace Allabex.ASP.IO
{
  /// <summary>
  /// Обертка по управлению чтением потока ответа.
  /// </summary>
  public class ResponseProgressStream : Core.IO.ProgressStream
  {
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ResponseProgressStream"/>.
    /// </summary>
    /// <param name="response"><see cref="HttpWebResponse"/> из которого считываются данные.</param>
    public ResponseProgressStream(HttpWebResponse response)
      : base(response.GetResponseStream(), false)
    {
      // HttpWebResponse.ContentLength is -1 when the response has no Content-Length header, and
      // that value is passed to SetLength unchanged.
      this.SetLength(response.ContentLength);
    }
  }
}
