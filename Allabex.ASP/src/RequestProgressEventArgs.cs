/*
 * Event data for request progress that pairs an IRequest with a completion percent. The
 * parameterless constructor and the public setters let the object be filled in afterwards, and the
 * type is marked Serializable.
 */
using System;

namespace Allabex.ASP
{
  /// <summary>
  /// Предоставляет данные для событий о ходе выполнения запроса на удаленный сервер.
  /// </summary>
  [Serializable]
  public class RequestProgressEventArgs : EventArgs, IProgress
  {
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="RequestProgressEventArgs"/>.
    /// </summary>
    public RequestProgressEventArgs()
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="RequestProgressEventArgs"/>.
    /// </summary>
    /// <param name="request"><see cref="IRequest"/>, сопоставленный событию.</param>
    /// <param name="percent">Процент завершения асинхронной операции.</param>
    public RequestProgressEventArgs(IRequest request, int percent)
    {
      // The percent is stored as given, with no range check, so values outside 0 to 100 pass
      // through.
      this.Request = request;
      this.Percent = percent;
    }

    /// <summary>
    /// Возвращает или задает объект <see cref="IRequest"/>, сопоставленный событию.
    /// </summary>
    public IRequest Request { get; set; }

    /// <summary>
    /// Возвращает или задает значение, показывающее, процент завершения асинхронной операции.
    /// </summary>
    public int Percent { get; set; }
  }
}
