/*
 * Ordered stages of handling a client request. ExecutionContext.CheckStep compares them as
 * numbers, so a context property can be read only once CurrentStep has reached its stage or passed
 * it.
 */
namespace Allabex.ASP.Server
{
    /// <summary>
    /// Этап обработки запроса клиента.
    /// </summary>
    public enum ProcessRequestStep
    {
        /// <summary>
        /// The members' order sets which ExecutionContext properties each stage may read, so
        /// inserting or moving one shifts that rule.
        /// </summary>
        BeginProcessRequest = 0,
        ExtractTestDebug,
        ExtractClientType,
        ExtractZip,
        ExtractHttpMethod,
        ExtractDataFormat,
        ExtractAppInfo,
        RunApp,
        CheckExecuteRequest,
        AllocRegisteredSession,
        CheckSession,
        ExtractQueryParams,
        ExtractExecutionMethod,
        ConstructExecuteType,
        DefineExecuteMethodParams,
        FindExecuteMethod,
        CheckExecuteMethodSecurity,
        Execute,
        SendExecuteResult,
        SendError,
    }
}
