/*
 * Event data for progress while reading a response from the server, pairing an IRequest with a
 * completion percent. It mirrors RequestProgressEventArgs field for field, is Serializable, and
 * has a parameterless constructor for filling it in later.
 */
using System;

namespace Allabex.ASP
{
  /// <summary>
  /// Предоставляет данные для событий о ходе выполнения загрузки ответа с удаленного сервера.
  /// </summary>
  [Serializable]
  public class ResponseProgressEventArgs : EventArgs, IProgress
  {
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ResponseProgressEventArgs"/>.
    /// </summary>
    public ResponseProgressEventArgs()
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ResponseProgressEventArgs"/>.
    /// </summary>
    /// <param name="request"><see cref="IRequest"/>, сопоставленный событию.</param>
    /// <param name="percent">Процент завершения асинхронной операции.</param>
    public ResponseProgressEventArgs(IRequest request, int percent)
    {
      // Both values are stored as given; the percent is not limited to 0 to 100.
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
