/*
 * Holds the response-side state of one request, namely the ZIP packing flag and the range answer,
 * next to the ExecutionContext that owns it. Getters call CheckStep on that context with the
 * processing step tied to the value before returning it; setters store without any check.
 * ResponseRange.Create both reads and writes Range.
 */
using System;

namespace Allabex.ASP.Server
{
  /// <summary>
  /// Представляет контекст данных ответа.
  /// </summary>
  public class ResponseContext
  {
    /// <summary>
    /// The owning context, which supplies HttpResponse and the step checks.
    /// </summary>
    ExecutionContext context;

    private bool fZip;
    private ResponseRange fRange;

    /// <summary>
    /// Возвращает новый экземпляр класса <see cref="ResponseContext"/>.
    /// </summary>
    /// <param name="context">Контекст выполнения запроса.</param>
    public ResponseContext(ExecutionContext context)
    {
      this.context = context;
    }

    #region Properties

    /// <summary>
    /// Возвращает контекст данных ответа для текущего потока.
    /// </summary>
    public static ResponseContext Current
    {
      get { return ExecutionContext.Current.ResponseContext; }
    }

    /// <summary>
    /// Возвращает <see cref="T:System.Web.HttpResponse"/>, отображающий HTTP-ответ, полученный от выполнения запроса.
    /// </summary>
    public System.Web.HttpResponse HttpResponse
    {
      // Taken from the owning context, as RequestContext.HttpRequest is.
      get { return context.HttpResponse; }
    }

    /// <summary>
    /// Получает и задает признак необходимости упаковки, возвращаемых данных, в формат ZIP.
    /// </summary>
    public bool Zip
    {
      get
      {
        context.CheckStep(ProcessRequestStep.ExtractZip, "ResponseContext.Zip");
        return fZip;
      }
      set
      {
        fZip = value;
      }
    }

    /// <summary>
    /// Возвращает заголовок ответа об успешном выполнении запроса.
    /// </summary>
    public ResponseRange Range
    {
      get
      {
        // Range is tied to the Execute step, and Zip to ExtractZip.
        context.CheckStep(ProcessRequestStep.Execute, "ResponseContext.Range");
        return fRange;
      }
      set
      {
        fRange = value;
      }
    }

    #endregion

    /// <summary>
    /// Возвращает строку, представляющую текущий объект.
    /// </summary>
    public override string ToString()
    {
      return context.ToString();
    }
  }
}
