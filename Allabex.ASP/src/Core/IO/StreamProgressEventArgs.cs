/*
 * Event data for one step of a data transfer: the total size, the size of the latest portion and
 * the amount moved so far, plus a percent derived from the total and the amount moved. The
 * constructor takes length, portion and current in that order.
 */
using System;

namespace Allabex.ASP.Core.IO
{
  /// <summary>
  /// Предоставляет данные для событий об осуществлении передачи данных.
  /// </summary>
  [Serializable]
  public class StreamProgressEventArgs : EventArgs
  {
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="StreamProgressEventArgs"/>.
    /// </summary>
    public StreamProgressEventArgs()
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="StreamProgressEventArgs"/>.
    /// </summary>
    /// <param name="length">Размер данных для передачи.</param>
    /// <param name="current">Размер уже переданных данных.</param>
    /// <param name="portion">Размер данных при очередной попытки передачи.</param>
    public StreamProgressEventArgs(Int64 length, Int64 portion, Int64 current)
    {
      this.Length = length;
      this.Portion = portion;
      this.Current = current;

      // Percent is computed only for a positive length and otherwise stays 0. The conversion to
      // int truncates, so 512 of 2048 bytes gives 25, and 2047 of 2048 gives 99.
      if (length > 0)
      {
        this.Percent = (int)(((float)current / length) * 100);
      }
    }

    /// <summary>
    /// Возвращает или задает размер данных при очередной попытке передачи.
    /// </summary>
    public Int64 Portion { get; set; }

    /// <summary>
    /// Возвращает или задает размер данных для передачи.
    /// </summary>
    public Int64 Length { get; set; }

    /// <summary>
    /// Возвращает или задает размер уже переданных данных.
    /// </summary>
    public Int64 Current { get; set; }

    /// <summary>
    /// Возвращает или задает числовое представление процента завершения передачи данных.
    /// </summary>
    public Int32 Percent { get; set; }
  }
}
