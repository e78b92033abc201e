using System;
using System.Web;

namespace Allabex.ASP.Server
{
    /// <summary>
    /// Предоставляет асинхронный HTTP-обработчик модуля, который переопределяет
    /// поведение обработки запросов по умолчанию.
    /// </summary>
    public interface IAsyncRequestHandler
    {
        /// <summary>
        /// Starts processing of the HTTP request and signals completion through callBack.
        /// </summary>
        IAsyncResult ProcessRequestAsync(HttpContext httpContext, AsyncCallback callBack);
    }
}
