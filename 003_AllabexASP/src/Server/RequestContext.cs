/*
 * Holds the request-side state of one call: the server method found, its parameter types and
 * values, the ZIP flag and the parsed Range header. Each getter first calls CheckStep on the
 * owning ExecutionContext with the processing step tied to that value. Setters store their value
 * without any check. ResponseRange.Create reads Range from here.
 */
using System;
using System.Threading;
using Allabex.ASP.IO;

namespace Allabex.ASP.Server
{
  /// <summary>
  /// Представляет контекст данных запроса.
  /// </summary>
  public class RequestContext
  {
    ExecutionContext context;

    private ServerMethod fMethod;
    private Type[] fParamTypes;
    private Object[] fParams;
    private bool fZip;
    private RequestRange fRange;

    /// <summary>
    /// Возвращает новый экземпляр класса <see cref="RequestContext"/>.
    /// </summary>
    /// <param name="context">Контекст выполнения запроса.</param>
    public RequestContext(ExecutionContext context)
    {
      this.context = context;
    }

    #region Properties

    /// <summary>
    /// Возвращает контекст данных запроса для текущего потока.
    /// </summary>
    public static RequestContext Current
    { 
      get { return ExecutionContext.Current.RequestContext; }
    }

    /// <summary>
    /// Возвращает <see cref="T:System.Web.HttpRequest"/>, отображающий HTTP-запрос.
    /// </summary>
    public System.Web.HttpRequest HttpRequest
    { 
      // Read from HttpContext.Current rather than from the owning context, so it works only on a
      // thread where ASP.NET has set the current HttpContext. Elsewhere HttpContext.Current is
      // null and this throws NullReferenceException.
      get { return System.Web.HttpContext.Current.Request; }
    }

    /// <summary>
    /// Получает и задает вызываемый метод.
    /// </summary>
    public ServerMethod Method
    {
      get
      {
        // Method is tied to FindMethod, ParamTypes and Params to PrepareParameters, Zip to
        // ExtractZip, and Range to ExtractRange.
        context.CheckStep(ProcessRequestStep.FindMethod, "RequestContext.Method");
        return fMethod;
      }
      set
      {
        fMethod = value;
      }
    }

    /// <summary>
    /// Получает и задает массив типов параметров вызываемого метода.
    /// </summary>
    public Type[] ParamTypes
    {
      get
      {
        context.CheckStep(ProcessRequestStep.PrepareParameters, "RequestContext.ParamTypes");
        return fParamTypes;
      }
      set
      {
        fParamTypes = value;
      }
    }

    /// <summary>
    /// Получает и задает массив параметров вызываемого метода.
    /// </summary>
    public Object[] Params
    {
      get
      {
        context.CheckStep(ProcessRequestStep.PrepareParameters, "RequestContext.Params");
        return fParams;
      }
      set
      {
        fParams = value;
      }
    }

    /// <summary>
    /// Возвращает значение, указывающее, распакован ли формат ZIP исходных данных.
    /// </summary>
    public bool Zip
    {
      get
      {
        context.CheckStep(ProcessRequestStep.ExtractZip, "RequestContext.Zip");
        return fZip;
      }
      set
      {
        fZip = value;
      }
    }

    /// <summary>
    /// Возвращает заголовок диапазона данных запроса.
    /// </summary>
    public RequestRange Range
    {
      get 
      {
        // Returns whatever was assigned; RequestRange.Parse yields null for a request without a
        // Range header.
        context.CheckStep(ProcessRequestStep.ExtractRange, "RequestContext.Range");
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
