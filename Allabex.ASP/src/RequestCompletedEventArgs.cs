/*
 * Event data for the end of a remote call, typed by the call's result. It carries the request, the
 * returned value, any RequestException and a cancellation flag. All four are settable, so an
 * instance can also be built empty and filled in later.
 */
using System;

namespace Allabex.ASP
{
  /// <summary>
  /// Предоставляет данные для событий о завершении выполнения запроса на удаленный сервер.
  /// </summary>
  /// <typeparam name="TResult">Тип возвращаемого значения по завершению выполнения запроса.</typeparam>
  public class RequestCompletedEventArgs<TResult> : EventArgs
  {
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="RequestCompletedEventArgs{TResult}"/>.
    /// </summary>
    public RequestCompletedEventArgs()
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="RequestCompletedEventArgs{TResult}"/>.
    /// </summary>
    /// <param name="request">Запрос переданный в метод <see cref="Request{TResult}.EndExecute"/>.</param>
    /// <param name="result">Возвращаемые данные удаленного метода.</param>
    public RequestCompletedEventArgs(Request<TResult> request, TResult result, RequestException error, bool cancelled)
    {
      this.Request = request;
      this.Result = result;
      this.Error = error;
      // Arguments are stored as given with no consistency check, so Result can be set together
      // with an error, and Cancelled together with either.
      this.Cancelled = cancelled;
    }

    /// <summary>
    /// Возвращает или задает объект <see cref="Request{TResult}"/>.
    /// </summary>
    public Request<TResult> Request { get; set; }

    /// <summary>
    /// Возвращает или задает данные возращаемые методом на сервере.
    /// </summary>
    public TResult Result { get; set; }

    /// <summary>
    /// Возвращает значение, указывающее, содержит ли объект ошибку выполнения удаленного метода.
    /// </summary>
    public Boolean HasError
    {
      // Derived from Error alone, so it follows any later change to the Error property.
      get { return (this.Error != null); }
    }

    /// <summary>
    /// Возвращает или задает объект <see cref="Exception"/>, вызвавший завершение удаленного метода.
    /// </summary>
    public RequestException Error { get; set; }

    /// <summary>
    /// Получает или задает значение, указывающее, было ли отменено выполнение асинхронной операции.
    /// </summary>
    public bool Cancelled { get; set; }
  }
}
