/*
 * Classifies exceptions as lost-connection failures and reads the server response text attached to
 * a WebException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Расширения для сетевых исключений
    /// </summary>
    public static class WebExtensions
    {
        /// <summary>
        /// Вызвано ли исключение (или вложенное) отсутствием соединения с сервером
        /// </summary>
        public static bool IsConnectionException( this Exception ex )
        {
            if (ex.Is<ConnectionException>() || ex.Is<SocketException>())
                return true;

            var webEx = ex.FindException<WebException>();
            if (webEx == null)
                return false;

            // Only these four statuses count as a missing connection; a timeout or an HTTP error
            // response (ProtocolError) returns false.
            switch (webEx.Status)
            {
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                case WebExceptionStatus.ConnectionClosed:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Текст ответа сервера, приложенного к исключению; null - ответа нет
        /// </summary>
        public static string GetResponseText( this WebException ex )
        {
            if (ex.Response == null)
                return null;

            // ReadString(false) leaves the stream open, so this using block is what disposes it.
            // The text is decoded as UTF-8.
            using (var stream = ex.Response.GetResponseStream())
            {
                if (stream == null)
                    return null;
                return stream.ReadString( false );
            }
        }
    }
}
