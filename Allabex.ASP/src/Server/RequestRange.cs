/*
 * Parses the Range header of the current request into a list of Range objects. Parse returns null
 * when the header is missing or empty; otherwise the private constructor stores the raw header and
 * splits it at once. The Ranges list keeps header order, and ResponseRange needs a non-null
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Allabex.ASP.Server
{
  /// <summary>
  /// Представляет заголовок диапазона данных запроса.
  /// Диапазоны задаются в формате "{unit}={range}" например: Range: bytes=100-200
  /// Чтобы указать несколько диапазонов: Range: bytes=0-40,50-90
  /// </summary>
  public class RequestRange
  {
    /// <summary>
    /// Ranges must exist before ParseHeader runs, because parsing adds to it. A malformed item
    /// makes the constructor throw, so no half-filled instance is returned.
    /// </summary>
    private RequestRange(string rangeHeader)
    {
      Ranges = new List<Range>();
      RangeHeader = rangeHeader;
      ParseHeader();
    }

    /// <summary>
    /// Возвращает заголовок запроса.
    /// </summary>
    public string RangeHeader { get; private set; }

    /// <summary>
    /// Возвращает диапазоны содержащиеся в заголовке запроса.
    /// </summary>
    public List<Range> Ranges { get; private set; }

    /// <summary>
    /// Возвращает значение, указывающее, представляет ли данный заголовок multipart.
    /// </summary>
    public bool IsMultipart
    {
      get { return Ranges.Count > 1; }
    }

    #region Static methods

    /// <summary>
    /// Разбирает HTTP-запрос и извлекает заголовок диапазона данных.
    /// </summary>
    /// <param name="request"><see cref="T:System.Web.HttpRequest"/>, описывающий выполняемый HTTP-запрос.</param>
    /// <returns>Заголовок, содержащий диапазон данных.</returns>
    public static RequestRange Parse(HttpRequest request)
    {
      var value = request.Headers["Range"];
      if (!string.IsNullOrEmpty(value))
      {
        return new RequestRange(value);
      }

      return null;
    }

    #endregion

    #region Private methods

    void ParseHeader()
    {
      // Only the text bytes= is removed, and the items are then split on commas. For example,
      // bytes=0-40,50-90 gives the two ranges 0-40 and 50-90, and IsMultipart becomes true.
      var header = this.RangeHeader.Replace("bytes=", "");

      var items = header.Split(',');

      foreach (var item in items)
      {
        var range = Range.Parse(item);

        Ranges.Add(range);
      }
    }

    #endregion

    /// <summary>
    /// Возвращает строку, представляющую текущий объект.
    /// </summary>
    public override string ToString()
    {
      return string.Format("Range: {0}", RangeHeader);
    }
  }
}
