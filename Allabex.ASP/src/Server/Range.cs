/*
 * Parses one start-end item of a Range header into nullable bounds, where an empty side stays
 * null.
 */
using System;
using System.Web;

namespace Allabex.ASP.Server
{
  /// <summary>
  /// Диапазон значений HTTP-запроса.
  /// </summary>
  public class Range
  {
    private Range()
    {
    }

    /// <summary>
    /// Получает или задает начальное значение.
    /// </summary>
    public Int64? Start { get; set; }

    /// <summary>
    /// Получает или задает конечное значение.
    /// </summary>
    public Int64? End { get; set; }

    #region Static methods

    /// <summary>
    /// Разбирает диапазон и возвращает объект <see cref="Range"/>.
    /// </summary>
    /// <param name="range">Диапазон.</param>
    public static Range Parse(string range)
    {
      Range model = new Range();

      // Splitting on the dash turns 100-200 into Start 100 and End 200, 100- into Start 100 with
      // End null, and -500 into End 500 with Start null. Text that Int64.Parse rejects throws
      // FormatException.
      string[] interval = range.Split('-');

      if (!string.IsNullOrEmpty(interval[0]))
      {
        model.Start = Int64.Parse(interval[0]);
      }

      if (!string.IsNullOrEmpty(interval[1]))
      {
        model.End = Int64.Parse(interval[1]);
      }

      return model;
    }

    #endregion

    /// <summary>
    /// Возвращает строку, представляющую текущий объект.
    /// </summary>
    public override string ToString()
    {
      return string.Format("Range: {0}-{1}", Start, End);
    }
  }
}
