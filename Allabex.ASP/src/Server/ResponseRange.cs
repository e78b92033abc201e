/*
 * Describes a partial-content answer for one server call. It takes the parsed Range header and the
 * response data, records the resource length, checks the requested ranges and the conditional
 * headers, turns each range into start and end byte offsets, and works out the body size. Create
 * is the entry point. It stores the object in ResponseContext.Range before the checks run, because
 * every Check method reads it back from there instead of taking it as an argument. A failed check
 * throws. An If-None-Match hit sets status 304 and clears the range, and a resource length of 0
 * clears it as well.
 */
using System;
using System.IO;
using Allabex.ASP.Core.Extensions;

namespace Allabex.ASP.Server
{
  /// <summary>
  /// Представляет заголовок ответа об успешном выполнении запроса.
  /// </summary>
  public class ResponseRange
  {
    /// <summary>
    /// Разделитель частей ответа multipart/byteranges.
    /// </summary>
    public const string Boundary = "<q1w2e3r4t5y6u7i8o9p0>";

    /// <summary>
    /// Возвращает новый экземпляр класса <see cref="ResponseRange"/>.
    /// </summary>
    /// <param name="requestRange">Заголовок запроса.</param>
    /// <param name="stream">Поток данных ответа.</param>
    public ResponseRange(RequestRange requestRange, Stream stream)
    {
      // A range header is required here. RequestRange.Parse gives null when the request has no
      // Range header, so a request without one that reaches Create with a seekable stream throws
      // at this point.
      if (requestRange == null)
      {
        throw new ArgumentNullException("requestRange");
      }

      if (stream == null)
      {
        throw new ArgumentNullException("stream");
      }

      RequestRange = requestRange;

      // Length stays 0 unless HasLength reports that the stream has one, and Create treats a
      // length of 0 as nothing to serve in ranges.
      if (stream.HasLength())
      {
        Length = stream.Length;
      }
    }

    /// <summary>
    /// Возвращает новый экземпляр класса <see cref="ResponseRange"/>.
    /// </summary>
    /// <param name="requestRange">Заголовок запроса.</param>
    /// <param name="data">Данные ответа.</param>
    public ResponseRange(RequestRange requestRange, byte[] data)
    {
      if (requestRange == null)
      {
        throw new ArgumentNullException("requestRange");
      }

      if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      RequestRange = requestRange;
      // A byte array always has a known size, so Length is set unconditionally; an empty array
      // gives 0.
      Length = data.Length;
    }

    #region Properties

    /// <summary>
    /// Возвращает заголовок запроса.
    /// </summary>
    public RequestRange RequestRange { get; private set; }

    /// <summary>
    /// Получает и задает тэг, идентифицирующий запрашиваемый ресурс.
    /// </summary>
    /// <remarks>По умолчанию для тэга используется имя запрашиваемого метода.</remarks>
    public string EntityTag { get; set; }

    /// <summary>
    /// Возвращает значение, указывающее, представляет ли данный заголовок multipart.
    /// </summary>
    public bool IsMultipart
    {
      // Reads StartRangeBytes, so it can be used only after that array has been filled; one range
      // gives false, and two or more give true.
      get { return StartRangeBytes.Length > 1; }
    }

    /// <summary>
    /// Возвращает или задает массив, начальных значений(в байтах) запрошенных диапазонов.
    /// </summary>
    public long[] StartRangeBytes { get; set; }

    /// <summary>
    /// Возвращает или задает массив, конечных значений(в байтах) запрошенных диапазонов.
    /// </summary>
    public long[] EndRangeBytes { get; set; }

    /// <summary>
    /// Возвращает длину(размер) запрашиваемого ресурса в байтах.
    /// </summary>
    public long Length { get; private set; }

    /// <summary>
    /// Возвращает или задает тип возвращаемых данных.
    /// </summary>
    public string ContentType { get; set; }

    /// <summary>
    /// Возвращает размер данных, в байтах, содержащихся в теле ответа.
    /// </summary>
    public long ContentLength { get; private set; }

    /// <summary>
    /// Получает и задает дату и время последнего обновления запрашиваемого ресурса в формате UTC.
    /// </summary>
    public DateTime? LastWriteTimeUtc { get; set; }

    #endregion

    #region Static methods

    /// <summary>
    /// Создает экземпляр класса <see cref="ResponseRange"/> для указанного запроса.
    /// </summary>
    /// <param name="context">Контекст выполнения запроса.</param>
    /// <param name="stream">Поток данных ответа.</param>
    public static bool Create(ExecutionContext context, Stream stream)
    {
      var requestRange = context.RequestContext.Range;

      var responseRange = context.ResponseContext.Range;

      // Ranges are served only from seekable streams. For any other stream nothing below runs, and
      // the context keeps whatever range it already held, which then decides the return value.
      if (stream.CanSeek)
      {
        if (responseRange == null) //Может быть уже установлен в блоке перехвата
        {
          responseRange = new ResponseRange(requestRange, stream);
          responseRange.ContentType = context.HttpResponse.ContentType;

          // The new object has to be stored before the checks, because CheckRequestRanges and
          // every header check read it through context.ResponseContext.Range.
          context.ResponseContext.Range = responseRange;
        }

        var methodName = context.ExecutionMethod.Name;
        // The entity tag is the Base64 form of the ASCII bytes of the name of the called method;
        // for a method named Ping it is UGluZw==. UTF8Encoding.ASCII is the static
        // Encoding.ASCII reached through a derived class. The tag is recomputed even for a reused
        // range object, overwriting any tag set earlier.
        responseRange.EntityTag = Convert.ToBase64String(System.Text.UTF8Encoding.ASCII.GetBytes(methodName));

        if (responseRange.Length > 0)
        {
          // The checks run in this order, and && stops at the first false. Every check except
          // If-None-Match signals failure by throwing, so an exception here leaves
          // ResponseContext.Range holding the object stored above. Only a matching If-None-Match
          // returns false.
          if (CheckRequestRanges(context)
            && CheckIfModifiedSinceHeader(context)
            && CheckIfUnmodifiedSinceHeader(context)
            && CheckIfMatchHeader(context)
            && CheckIfNoneMatchHeader(context)
            && CheckIfRangeHeader(context)
            )
          {
            // One slot per requested range, in header order, so index i of both arrays always
            // describes Ranges[i].
            responseRange.StartRangeBytes = new long[requestRange.Ranges.Count];
            responseRange.EndRangeBytes = new long[requestRange.Ranges.Count];

            for (var i = 0; i < requestRange.Ranges.Count; i++)
            {
              var range = requestRange.Ranges[i];
              // An open end such as bytes=100- on a 1000-byte resource becomes the last byte, 999,
              // giving 100 to 999.
              if (range.End != null)
              {
                responseRange.EndRangeBytes[i] = range.End.Value;
              }
              else
              {
                responseRange.EndRangeBytes[i] = (responseRange.Length - 1);
              }

              if (range.Start != null)
              {
                responseRange.StartRangeBytes[i] = range.Start.Value;
              }
              else
              {
                // A suffix such as bytes=-500 on a 1000-byte resource is its last 500 bytes, 500 to 999.
                responseRange.StartRangeBytes[i] = responseRange.Length - (range.End ?? responseRange.Length);
                responseRange.EndRangeBytes[i] = responseRange.Length - 1;
              }
            }

            // Must follow the loop, because it reads both arrays and Length.
            responseRange.ComputeContentLength();
          }
          else
          {
            // Reached only when If-None-Match matched, since the other checks throw instead of
            // returning false; the 304 status and ETag header are already set at this point.
            responseRange = null;
          }
        }
        else
        {
          // A reused range object whose Length is 0 is dropped here too.
          responseRange = null; //Content-Length = 0
        }
      }

      // Writing the value back makes the context agree with the return value, so later readers of
      // ResponseContext.Range see null whenever no range answer is prepared.
      context.ResponseContext.Range = responseRange;

      return responseRange != null;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Checks every range against the resource size and throws on the first bad one, so it never
    /// returns false. With Length 1000, bytes=0-999 passes, bytes=500-1000 fails on the end, and
    /// bytes=200-100 fails because the end is below the start. A range that lacks a start or an end
    /// is checked only on the side that is present.
    /// </summary>
    static bool CheckRequestRanges(ExecutionContext context)
    {
      var requestRange = context.RequestContext.Range;

      var responseRange = context.ResponseContext.Range;

      foreach (var range in requestRange.Ranges)
      {
        if (range.Start != null && range.Start.Value > (responseRange.Length - 1))
        {
          throw new Exception("Начальное значение, запрашиваемого диапазона, больше размера данных.");
        }

        if (range.End != null && range.End.Value > (responseRange.Length - 1))
        {
          throw new Exception("Конечное значение, запрашиваемого диапазона, больше размера данных.");
        }

        if (range.Start != null && range.Start.Value < 0)
        {
          throw new Exception("Начальное значение, запрашиваемого диапазона, отрицательно.");
        }

        if (range.End != null && range.End.Value < 0)
        {
          throw new Exception("Конечное значение, запрашиваемого диапазона, отрицательно.");
        }

        if (range.Start != null && range.End != null && range.End.Value < range.Start.Value)
        {
          throw new Exception("Конечное значение, запрашиваемого диапазона, меньше начального значения.");
        }
      }

      return true;
    }

    /// <summary>
    /// Passes when the header is absent or parses to DateTime.MinValue. Otherwise the header date
    /// is converted to UTC and compared with LastWriteTimeUtc cut to whole seconds. The check
    /// passes only when the resource is strictly newer. An equal or older time throws, and so does
    /// a resource with no recorded time. For example, a write time of 12:00:00.750 against a header
    /// naming 12:00:00 GMT counts as equal and throws.
    /// </summary>
    static bool CheckIfModifiedSinceHeader(ExecutionContext context)
    {
      var responseRange = context.ResponseContext.Range;

      var value = context.HttpRequest.Headers["If-Modified-Since"];
      if (string.IsNullOrEmpty(value))
      {
        return true; //Любая дата - OK.
      }

      DateTime date;
      try
      {
        // DateTime.Parse follows the current culture. A parse failure is rethrown with the header
        // name and value, keeping the original exception as the inner one.
        date = DateTime.Parse(value);
      }
      catch (Exception exception)
      {
        throw new Exception(string.Format("Значение заголовка запроса '{0}: {1}' имеет некорректный формат.", HttpHeader.IF_MODIFIED_SINCE, value), exception);
      }

      if (date > DateTime.MinValue)
      {
        if (responseRange.LastWriteTimeUtc != null)
        {
          var lastModified = ((DateTime)responseRange.LastWriteTimeUtc);
          lastModified = new DateTime(lastModified.Year, lastModified.Month, lastModified.Day, lastModified.Hour, lastModified.Minute, lastModified.Second); //Игнорируем миллисекунды

          date = date.ToUniversalTime();

          if (lastModified > date)
          {
            return true;
          }
          else
          {
            throw new Exception(string.Format("Дата модификации '{0}', запрашиваемого ресурса, меньше даты в заголовке запроса '{1}: {2}'.", lastModified, HttpHeader.IF_MODIFIED_SINCE, value));
          }
        }
        else
        {
          throw new Exception("Запрашиваемый ресурс не имеет информацию о дате модификации.");
        }
      }
      else
      {
        return true; //Любая дата - OK.
      }
    }

    /// <summary>
    /// Reads If-Unmodified-Since and falls back to Unless-Modified-Since only when the first is
    /// missing or empty, keeping the name that was used for the error messages. The check passes
    /// when neither header is present, or when the resource time cut to whole seconds is not later
    /// than the header date. A later time, or a resource with no recorded time, throws.
    /// </summary>
    static bool CheckIfUnmodifiedSinceHeader(ExecutionContext context)
    {
      var responseRange = context.ResponseContext.Range;

      var headerName = "If-Unmodified-Since";

      var value = context.HttpRequest.Headers[headerName];
      if (string.IsNullOrEmpty(value))
      {
        headerName = "Unless-Modified-Since";
        value = context.HttpRequest.Headers[headerName];
      }

      if (string.IsNullOrEmpty(value))
      {
        return true;
      }

      DateTime date;
      try
      {
        date = DateTime.Parse(value);
      }
      catch (Exception exception)
      {
        throw new Exception(string.Format("Значение заголовка запроса '{0}: {1}' имеет некорректный формат.", headerName, value), exception);
      }

      if (responseRange.LastWriteTimeUtc != null)
      {
        var lastModified = ((DateTime)responseRange.LastWriteTimeUtc);
        lastModified = new DateTime(lastModified.Year, lastModified.Month, lastModified.Day, lastModified.Hour, lastModified.Minute, lastModified.Second); //Игнорируем миллисекунды

        // A parsed DateTime.MinValue is compared as it is, without conversion to UTC.
        if (date != DateTime.MinValue)
        {
          date = date.ToUniversalTime();
        }

        if (lastModified <= date)
        {
          return true;
        }
        else
        {
          throw new Exception(string.Format("Дата модификации '{0}', запрашиваемого ресурса, меньше даты в заголовке запроса '{1}: {2}'.", lastModified, headerName, value));
        }
      }
      else
      {
        throw new Exception("Запрашиваемый ресурс не имеет информацию о дате модификации.");
      }
    }

    /// <summary>
    /// Passes when the header is missing or is *. Otherwise any bytes= text is removed and the
    /// value is split on commas. One of the pieces, without its spaces and quotes, must equal
    /// EntityTag; if none does, the check throws.
    /// </summary>
    static bool CheckIfMatchHeader(ExecutionContext context)
    {
      var responseRange = context.ResponseContext.Range;

      var value = context.HttpRequest.Headers["If-Match"];
      if (string.IsNullOrEmpty(value) || value == "*")
      {
        return true;
      }

      var items = value.Replace("bytes=", "").Split(',');
      foreach (var item in items)
      {
        if (responseRange.EntityTag == item.Trim().Trim('"'))
        {
          return true;
        }
      }
      throw new Exception(string.Format("Тэг '{0}', запрашиваемого ресурса, не найден.", responseRange.EntityTag));
    }

    /// <summary>
    /// The value * throws, and a value with no matching piece passes. When a piece, without its
    /// spaces and quotes, equals EntityTag, that piece is echoed in an ETag header, the status is
    /// set to 304, and false is returned so that Create drops the range.
    /// </summary>
    static bool CheckIfNoneMatchHeader(ExecutionContext context)
    {
      var responseRange = context.ResponseContext.Range;

      var value = context.HttpRequest.Headers["If-None-Match"];
      if (string.IsNullOrEmpty(value))
      {
        return true;
      }

      if (value == "*")
      {
        throw new Exception(string.Format("Заголовок запроса '{0}' равен '{1}'.", HttpHeader.IF_NONE_MATCH, value));
      }

      var items = value.Replace("bytes=", "").Split(',');
      foreach (var item in items)
      {
        if (responseRange.EntityTag == item.Trim().Trim('"'))
        {
          context.HttpResponse.AppendHeader("ETag", item.Trim());
          context.HttpResponse.StatusCode = 304;
          return false; //если тэги равны - нет смысла гонять данные!
        }
      }

      return true;
    }

    /// <summary>
    /// Passes when If-Range is absent. Otherwise double quotes are removed and the whole value must
    /// equal EntityTag, so a quoted UGluZw== matches the Ping tag; any other value throws.
    /// </summary>
    static bool CheckIfRangeHeader(ExecutionContext context)
    {
      var responseRange = context.ResponseContext.Range;

      var value = context.HttpRequest.Headers["If-Range"];
      if (string.IsNullOrEmpty(value))
      {
        return true;
      }
      else
      {
        value = value.Replace("\"", "");

        if (value == responseRange.EntityTag)
        {
          return true;
        }
        else
        {
          throw new Exception("");
        }
      }
    }

    #endregion

    /// <summary>
    /// Вычисляет размер, в байтах, содержащихся в теле ответа.
    /// </summary>
    public void ComputeContentLength()
    {
      // Sums the bytes of every range as end minus start plus one, so 0-99 counts as 100. For a
      // multipart answer each range also adds the 22-character boundary, the ContentType
      // length, the digit counts of its start, its end and Length, and 49 for the fixed text and
      // line breaks of its headers and data. The total then gains the closing delimiter, one more
      // boundary plus 6. With Length 100, ContentType text/plain and ranges 0-9 and 20-29, this
      // gives 96 + 98 + 28 = 222.
      long contentLength = 0;
      for (int k = 0; k < StartRangeBytes.Length; k++)
      {
        contentLength += EndRangeBytes[k] - StartRangeBytes[k] + 1;

        if (IsMultipart)
        {
          contentLength += Boundary.Length
                          + (string.IsNullOrEmpty(ContentType) ? 0 : ContentType.Length)
                          + StartRangeBytes[k].ToString().Length
                          + EndRangeBytes[k].ToString().Length
                          + Length.ToString().Length
                          + 49;
        }
      }

      if (IsMultipart)
      {
        contentLength += Boundary.Length + 6;
      }

      ContentLength = contentLength;
    }

    /// <summary>
    /// Возвращает строку, представляющую текущий объект.
    /// </summary>
    public override string ToString()
    {
      // RequestRange prints as Range: followed by its header, so the result reads like Range:
      // bytes=0-99, Length: 1000.
      return string.Format("{0}, Length: {1}", RequestRange, Length);
    }
  }
}
