/*
 * Holds the request-side state of one call: the server method found, its parameter types and
 * values and the ZIP flag. The values read from the HTTP request, namely the data format, the query
 * parameters and the parsed Range header, stand in RequestContext.HttpRequest.cs. Each getter first
 * calls CheckStep on the owning ExecutionContext with the processing step tied to that value.
 * Setters store their value without any check. ResponseRange.Create reads Range.
 */
using System;
using System.Threading;
using Allabex.ASP.IO;

namespace Allabex.ASP.Server
{
  /// <summary>
  /// Представляет контекст данных запроса.
  /// </summary>
  public partial class RequestContext
  {
    private ExecutionMethod fMethod;
    private Type[] fParamTypes;
    private Object[] fParams;
    private bool fZip;

    #region Properties

    /// <summary>
    /// Получает и задает вызываемый метод.
    /// </summary>
    public ExecutionMethod Method
    {
      get
      {
        // Method is tied to ExtractExecutionMethod, ParamTypes and Params to
        // DefineExecuteMethodParams, Zip to ExtractZip.
        context.CheckStep(ProcessRequestStep.ExtractExecutionMethod, "RequestContext.Method");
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
        context.CheckStep(ProcessRequestStep.DefineExecuteMethodParams, "RequestContext.ParamTypes");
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
        context.CheckStep(ProcessRequestStep.DefineExecuteMethodParams, "RequestContext.Params");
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

    #endregion
  }
}
