/*
 * Sends calls to an application server over HTTP and turns each response into a result of type
 * TResult, either on the caller's thread through Execute or on a BackgroundWorker through
 * ExecuteAsync. The static CreateUrl family builds the address from the connection address, the
 * endpoint, the app name and version, and a query carrying the debug flag, the session, the class,
 * the method with its inline serialized arguments, the format and the zip flag. Execute checks the
 * parameters and picks the Json or Binary path. Each path then sends a GET, a POST with the
 * serialized method as body, or a multipart upload when some parameters are files, streams or
 * directories. Progress streams report percentages either straight through the events or, while
 * the worker runs, through ReportProgress. When Service is set, the connection parameters, the
 * cookies and the session and app identity are read from it instead of from the instance's own
 * fields.
 */
namespace Allabex.ASP
{
    using Allabex.ASP.Core.Extensions;
    using Allabex.ASP.Core.IO;
    using Allabex.ASP.Extensions;
    using Allabex.ASP.Hosting;
    using Allabex.ASP.IO;
    using Allabex.ASP.Serialization;
    using static Allabex.ASP.Serialization.Serializer;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Web;

    /// <summary>
    /// TResult decides how the response is decoded: Execute handles VoidResult, Json, Stream,
    /// Image, Icon and Bitmap specially and deserializes any other type according to the request's
    /// Format.
    /// </summary>
    public class Request<TResult> : IRequest<TResult>, IRequest, IDisposable
    {
        /// <summary>
        /// The public method forwards to the explicit IDisposable implementation, so both entry
        /// points run Dispose(true, false) and suppress finalization.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// The placeholder receives the event name; each On… raiser wraps a subscriber's exception
        /// in a new exception built from this template, with the original kept as the inner
        /// exception.
        /// </summary>
        private static readonly string errorEventMessageTemplate = "Ошибка при обработке события \"{0}\".";

        /// <summary>
        /// Static fields of a generic class exist once per closed type, so Request&lt;Json&gt; and
        /// Request&lt;VoidResult&gt; keep separate counts; IncRequestsCount adds one per Execute
        /// that passes parameter validation.
        /// </summary>
        public static long requestCount = 0L;
        /// <summary>
        /// Only the constructor taking RequestParams creates the worker; the protected
        /// parameterless constructor leaves this field null.
        /// </summary>
        private BackgroundWorker bgWorker;
        /// <summary>
        /// These delegate fields back the events through explicit accessors; Dispose sets all four
        /// to null, and OnCompleted may clear completedHandler after a run that belongs to a
        /// Service.
        /// </summary>
        private EventHandler<RequestProgressEventArgs> sendProgressHandler;
        private EventHandler sendedHandler;
        private EventHandler<ResponseProgressEventArgs> receiveProgressHandler;
        private EventHandler<RequestCompletedEventArgs<TResult>> completedHandler;
        /// <summary>
        /// The instance's own clone of the connection settings; the ConnectionParams getter ignores
        /// it while Service is set.
        /// </summary>
        private ConnectionParams fConnectionParams;
        private RequestParams fRequestParams;
        private CookieContainer fCookies;
        /// <summary>
        /// Lazily filled by the ID getter and overwritten whenever RequestParams.RequestID is
        /// non-empty.
        /// </summary>
        private string fID;
        /// <summary>
        /// Set by Execute around the network exchange; IsBusy ORs it with the worker's own flag,
        /// while CheckInternalBusy reads this field alone.
        /// </summary>
        private bool fIsBusy;
        /// <summary>
        /// Holds the last request made by CreateRequest, so that AbortRequest can abort a transfer
        /// that is still running.
        /// </summary>
        private HttpWebRequest fHttpRequest;
        /// <summary>
        /// Kept after a successful send; the next Execute and Dispose close it so the connection is
        /// released.
        /// </summary>
        private HttpWebResponse fHttpResponse;
        protected bool disposed;

        /// <summary>
        /// Only the upload list is created here, which lets the other constructors add files to it
        /// through ExtractUploadingFiles.
        /// </summary>
        protected Request()
        {
            UploadingFiles = new List<UploadingFile>();
        }

        /// <summary>
        /// Null parameters are rejected before any other work, so a failed construction leaves no
        /// worker behind.
        /// </summary>
        public Request(RequestParams requestParams)
            : this()
        {
            if (requestParams == null)
            {
                throw new ArgumentNullException("requestParams", "Не заданы параметры запроса.");
            }
            // ReportProgress throws unless WorkerReportsProgress is true, and CancelAsync throws
            // unless WorkerSupportsCancellation is true, so both flags are needed by the progress
            // reporting and by the IsBusy setter.
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            // Captured once; Execute and ResultJsonRequest compare it against the specially
            // handled result types.
            ResultType = typeof(TResult);
            // The class later rewrites HttpMethod and Method.ZipParams on the object stored here,
            // so it keeps the clone rather than the caller's instance.
            RequestParams = (RequestParams)requestParams.Clone();
            // UploadingFiles is filled from the stored parameters; JsonRequest and BinaryRequest
            // test its count to choose a multipart upload over GET or POST.
            ExtractUploadingFiles(RequestParams);
        }

        /// <summary>
        /// The string address is wrapped in a new ConnectionParams, and construction goes on
        /// through the ConnectionParams overload.
        /// </summary>
        public Request(string serviceAddress, RequestParams requestParams)
            : this(new ConnectionParams(serviceAddress), requestParams)
        {
        }

        /// <summary>
        /// Same as the string overload, starting from a Uri.
        /// </summary>
        public Request(Uri serviceAddress, RequestParams requestParams)
            : this(new ConnectionParams(serviceAddress), requestParams)
        {
        }

        /// <summary>
        /// The chained constructor runs first, so missing request parameters fail with
        /// ArgumentNullException before connParams is touched; a null connParams fails at Clone.
        /// </summary>
        public Request(ConnectionParams connParams, RequestParams requestParams)
            : this(requestParams)
        {
            ConnectionParams = (ConnectionParams)connParams.Clone();
        }

        // Events
        public event EventHandler<RequestProgressEventArgs> SendProgress
        {
            // Synchronized instance accessors lock on this, the same monitor that Dispose(bool,
            // bool) takes, so subscribing and disposing cannot interleave.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Combine with a null field returns the new handler itself, and Remove yields null
                // once the last handler is gone, which the raisers test for.
                sendProgressHandler = (EventHandler<RequestProgressEventArgs>)Delegate.Combine(sendProgressHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                sendProgressHandler = (EventHandler<RequestProgressEventArgs>)Delegate.Remove(sendProgressHandler, value);
            }
        }
        /// <summary>
        /// Raised by JsonRequest and BinaryRequest after the status code has been checked and
        /// before the response body is read.
        /// </summary>
        public event EventHandler Sended
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                sendedHandler = (EventHandler)Delegate.Combine(sendedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                sendedHandler = (EventHandler)Delegate.Remove(sendedHandler, value);
            }
        }
        /// <summary>
        /// Raised while the response body is read, either directly or through the worker's
        /// ProgressChanged.
        /// </summary>
        public event EventHandler<ResponseProgressEventArgs> ReceiveProgress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                receiveProgressHandler = (EventHandler<ResponseProgressEventArgs>)Delegate.Combine(receiveProgressHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                receiveProgressHandler = (EventHandler<ResponseProgressEventArgs>)Delegate.Remove(receiveProgressHandler, value);
            }
        }
        /// <summary>
        /// Raised only at the end of an ExecuteAsync run, from the worker's RunWorkerCompleted; a
        /// synchronous Execute never raises it.
        /// </summary>
        public event EventHandler<RequestCompletedEventArgs<TResult>> Completed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                completedHandler = (EventHandler<RequestCompletedEventArgs<TResult>>)Delegate.Combine(completedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                completedHandler = (EventHandler<RequestCompletedEventArgs<TResult>>)Delegate.Remove(completedHandler, value);
            }
        }

        /// <summary>
        /// Called on whichever thread runs Execute, which is the worker thread in async mode,
        /// because it does not go through ReportProgress.
        /// </summary>
        private void OnSended(EventArgs args)
        {
            if (sendedHandler != null)
            {
                try
                {
                    sendedHandler(this, args);
                }
                catch (Exception exception)
                {
                    // A failing subscriber stops the request: the wrapped exception propagates out
                    // of Execute and becomes a RequestException there.
                    string message = string.Format(errorEventMessageTemplate, "Sended");
                    throw new Exception(message, exception);
                }
            }
        }

        /// <summary>
        /// Reached directly in synchronous mode, or from request_ProgressChanged when the worker
        /// delivers a RequestProgressEventArgs.
        /// </summary>
        private void OnSendProgress(RequestProgressEventArgs args)
        {
            if (sendProgressHandler != null)
            {
                try
                {
                    sendProgressHandler(this, args);
                }
                catch (Exception exception)
                {
                    string message = string.Format(errorEventMessageTemplate, "SendProgress");
                    throw new Exception(message, exception);
                }
            }
        }

        /// <summary>
        /// Reached directly, from request_ProgressChanged, or from ReportReceiveProgress once the
        /// worker has stopped.
        /// </summary>
        private void OnReceiveProgress(ResponseProgressEventArgs args)
        {
            if (receiveProgressHandler != null)
            {
                try
                {
                    receiveProgressHandler(this, args);
                }
                catch (Exception exception)
                {
                    string message = string.Format(errorEventMessageTemplate, "ReceiveProgress");
                    throw new Exception(message, exception);
                }
            }
        }

        /// <summary>
        /// The filter in the inner catch leaves a ThreadAbortException unwrapped, so the abort
        /// keeps its own type; every other handler failure is wrapped.
        /// </summary>
        private void OnCompleted(RequestCompletedEventArgs<TResult> args)
        {
            if (completedHandler != null)
            {
                try
                {
                    try
                    {
                        completedHandler(this, args);
                    }
                    // a thread aborted at the program's exit is no error of the handler
                    catch (Exception exception) when (!(exception is System.Threading.ThreadAbortException))
                    {
                        string message = string.Format(errorEventMessageTemplate, "Completed");
                        throw new Exception(message, exception);
                    }

                }
                finally
                {
                    // Only when subscribers exist: if the request belongs to a Service, all
                    // Completed handlers are dropped after this one completion. Service is reset
                    // in both cases, so later reads of the properties fall back to the instance's
                    // own fields.
                    if (Service != null)
                    {
                        completedHandler = null;
                    }
                    Service = null;
                }
            }
        }

        // Properties
        public ConnectionParams ConnectionParams
        {
            // While Service is set, its connection parameters take precedence over the clone
            // stored by the constructor.
            get
            {
                if (Service != null)
                {
                    return Service.ConnectionParams;
                }
                return fConnectionParams;
            }
            private set
            {
                fConnectionParams = value;
            }
        }
        public RequestParams RequestParams
        {
            // Each read copies the Service's current session ID, app name and app version into the
            // stored parameters, so URLs built afterwards carry them; the getter therefore has
            // side effects.
            get
            {
                if (Service != null)
                {
                    fRequestParams.SessionID = Service.SessionID;
                    fRequestParams.AppName = Service.AppName;
                    fRequestParams.AppVersion = Service.AppVersion;
                }
                return fRequestParams;
            }
            private set
            {
                fRequestParams = value;
            }
        }
        public CookieContainer Cookies
        {
            // A Service's container is shared by all its requests; otherwise each instance lazily
            // creates its own, which CreateRequest then attaches to every HttpWebRequest.
            get
            {
                if (Service != null)
                {
                    return Service.Cookies;
                }
                if (fCookies == null)
                {
                    fCookies = new CookieContainer();
                }
                return fCookies;
            }
        }
        public List<UploadingFile> UploadingFiles { get; private set; }
        public Type ResultType { get; private set; }
        /// <summary>
        /// The random file name minus its extension is generated once and cached; a non-empty
        /// RequestID replaces it on every read, so changing RequestID changes ID too.
        /// </summary>
        public string ID
        {
            get
            {
                if (fID == null)
                {
                    fID = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
                }
                if (!string.IsNullOrEmpty(RequestParams.RequestID))
                {
                    fID = RequestParams.RequestID;
                }
                return fID;
            }
        }
        /// <summary>
        /// Building the URL runs the data encoders, which on Zip.Auto replace ZipParams with On or
        /// Off on the stored method, so reading this property can change what a later Execute
        /// sends.
        /// </summary>
        public string Url
        {
            get
            {
                return CreateUrl(ConnectionParams, RequestParams);
            }
        }
        /// <summary>
        /// True while a synchronous Execute runs or while the worker is active, even after Execute
        /// has cleared its own flag inside the worker.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return fIsBusy || bgWorker.IsBusy;
            }
            // Clearing the flag also calls CancelAsync, which only raises the worker's
            // CancellationPending flag; stopping the transfer itself is done by AbortRequest
            // aborting the HttpWebRequest.
            private set
            {
                fIsBusy = value;
                if (!value && bgWorker.IsBusy)
                {
                    bgWorker.CancelAsync();
                }
            }
        }
        /// <summary>
        /// Settable at any time; OnCompleted and Dispose reset it to null.
        /// </summary>
        public ServiceClient Service { get; set; }

        /// <summary>
        /// Throws while busy, so the request object can be inspected only when no call is running.
        /// </summary>
        public HttpWebRequest HttpRequest
        {
            get
            {
                CheckBusy();
                return fHttpRequest;
            }
            private set
            {
                fHttpRequest = value;
            }
        }
        /// <summary>
        /// Same busy guard as HttpRequest; the response stays available here until the next Execute
        /// or Dispose closes it.
        /// </summary>
        public HttpWebResponse HttpResponse
        {
            get
            {
                CheckBusy();
                return fHttpResponse;
            }
            private set
            {
                fHttpResponse = value;
            }
        }
        // Methods

        public static string CreateUrl(string serviceAddress, RequestParams requestParams)
        {
            // Wraps the string address in a ConnectionParams and returns what the main overload
            // builds.
            ConnectionParams connParams = new ConnectionParams(serviceAddress);
            return CreateUrl(connParams, requestParams);
        }

        /// <summary>
        /// Wraps the Uri in a ConnectionParams and returns what the main overload builds.
        /// </summary>
        public static string CreateUrl(Uri serviceAddress, RequestParams requestParams)
        {
            ConnectionParams connParams = new ConnectionParams(serviceAddress);
            return CreateUrl(connParams, requestParams);
        }

        /// <summary>
        /// Returns null when HttpMethod is neither "GET" nor "POST" (case-sensitive) or the Format
        /// is not handled.
        /// </summary>
        public static string CreateUrl(ConnectionParams connParams, RequestParams requestParams)
        {
            if (connParams == null)
            {
                throw new ArgumentNullException("connParams", "Не заданы параметры подключения.");
            }
            if (requestParams == null)
            {
                throw new ArgumentNullException("requestParams", "Не заданы параметры запроса.");
            }
            string url = null;
            // Any file-like parameter selects the upload form of the URL, and the Json builder is
            // used here for either Format.
            if (FilterFilesUploadParams(requestParams.Method).Count > 0)
            {
                url = JsonUrlSendStream(connParams, requestParams);
                return url;
            }
            // The cases mirror Execute's dispatch, so this returns the URL the corresponding send
            // method builds.
            switch (requestParams.HttpMethod)
            {
                case "GET":
                    switch (requestParams.Format)
                    {
                        case DataFormat.Json:
                            url = JsonUrlGET(connParams, requestParams);
                            break;
                        case DataFormat.Binary:
                            url = BinaryUrlGET(connParams, requestParams);
                            break;
                    }
                    break;
                case "POST":
                    switch (requestParams.Format)
                    {
                        case DataFormat.Json:
                            url = JsonUrlPOST(connParams, requestParams);
                            break;
                        case DataFormat.Binary:
                            url = BinaryUrlPOST(connParams, requestParams);
                            break;
                    }
                    break;
            }
            return url;
        }

        /// <summary>
        /// Builds the GET query in this order: debug, session, class, then the method name carrying
        /// its arguments inline, then zip. For example, a method "Sum" with parameters and Zip.Off
        /// gives method=Sum(&lt;serialized arguments&gt;). Any failure is rethrown wrapped in one
        /// exception with a fixed message.
        /// </summary>
        private static string JsonUrlGET(ConnectionParams connParams, RequestParams requestParams)
        {
            try
            {
                NameValueCollection queryParams = new NameValueCollection();

                if (requestParams.Debug)
                {
                    queryParams.Add(RequestParamsNames.DEBUG, "on");
                }

                if (!string.IsNullOrEmpty(requestParams.SessionID))
                {
                    queryParams.Add(RequestParamsNames.SESSION, requestParams.SessionID);
                }

                // A null Method fails here with NullReferenceException, which the catch below
                // wraps.
                if (!string.IsNullOrEmpty(requestParams.Method.AssemblyQualifiedName))
                {
                    queryParams.Add(RequestParamsNames.CLASS, requestParams.Method.AssemblyQualifiedName);
                }

                string methodName = GetMethodName(requestParams);

                if (requestParams.Method.Params.Count > 0)
                {
                    // JsonDataGET runs before the zip check below, because on Zip.Auto it is what
                    // settles ZipParams to On or Off.
                    var data = JsonDataGET(queryParams, requestParams);
                    methodName += string.Format("({0})", data);
                }
                queryParams.Add(RequestParamsNames.METHOD, methodName);

                // The zip flag is sent only when there were arguments and compression was actually
                // chosen, including the case where Auto resolved to On.
                if ((requestParams.Method.Params.Count > 0) && (requestParams.Method.ZipParams == Zip.On))
                {
                    queryParams.Add(RequestParamsNames.ZIP, "on");
                }
                return CreateUrl(connParams, requestParams, queryParams);
            }
            catch (Exception exception)
            {
                throw new Exception("Ошибка при формировании строки запроса.", exception);
            }
        }

        /// <summary>
        /// A single parameter is serialized as its bare value; two or more are serialized as the
        /// whole name-to-value dictionary. On Zip.Auto both the plain and the zipped form are built
        /// and the shorter string wins. For example, 120 plain characters against 90 zipped choose
        /// zipped and set ZipParams to On. Equal lengths keep plain because the test is strict.
        /// </summary>
        private static string JsonDataGET(NameValueCollection queryParams, RequestParams requestParams)
        {
            string data = null;
            switch (requestParams.Method.ZipParams)
            {
                case Zip.On:
                    if (requestParams.Method.Params.Count == 1)
                    {
                        data = Serializer.Json.Zip(requestParams.Method.Params.Values.ToArray()[0]);
                    }
                    else
                    {
                        data = Serializer.Json.Zip(requestParams.Method.Params);
                    }
                    break;
                case Zip.Auto:
                    string plainData;
                    string zipData;
                    if (requestParams.Method.Params.Count == 1)
                    {
                        plainData = Json.Serialize(requestParams.Method.Params.Values.ToArray()[0]);
                        zipData = Serializer.Json.Zip(requestParams.Method.Params.Values.ToArray()[0]);
                    }
                    else
                    {
                        plainData = Json.Serialize(requestParams.Method.Params);
                        zipData = Serializer.Json.Zip(requestParams.Method.Params);
                    }
                    if (zipData.Length < plainData.Length)
                    {
                        data = zipData;
                        // Writing the choice back makes the zip check in the caller, and any later
                        // call, see a concrete On or Off instead of re-deciding.
                        requestParams.Method.ZipParams = Zip.On;
                    }
                    else
                    {
                        data = plainData;
                        requestParams.Method.ZipParams = Zip.Off;
                    }
                    break;
                case Zip.Off:
                    if (requestParams.Method.Params.Count == 1)
                    {
                        data = Json.Serialize(requestParams.Method.Params.Values.ToArray()[0]);
                    }
                    else
                    {
                        data = Json.Serialize(requestParams.Method.Params);
                    }
                    break;
            }
            return data;
        }

        /// <summary>
        /// For a JSON POST the query names only the session, debug, format and zip; the class,
        /// method and arguments travel in the body. RequestJsonPOST builds that body first, so an
        /// Auto setting is already resolved by the time ZipParams is read here.
        /// </summary>
        private static string JsonUrlPOST(ConnectionParams connParams, RequestParams requestParams)
        {
            try
            {
                NameValueCollection queryParams = new NameValueCollection();

                if (requestParams.Debug)
                {
                    queryParams.Add(RequestParamsNames.DEBUG, "on");
                }

                if (!string.IsNullOrEmpty(requestParams.SessionID))
                {
                    queryParams.Add(RequestParamsNames.SESSION, requestParams.SessionID);
                }

                // Only the POST builders and the binary builders send the format explicitly; a
                // JSON GET leaves it out.
                queryParams.Add(RequestParamsNames.FORMAT, DataFormat.Json.ToString().ToLower());

                if (requestParams.Method.ZipParams == Zip.On)
                {
                    queryParams.Add(RequestParamsNames.ZIP, "on");
                }

                return CreateUrl(connParams, requestParams, queryParams);
            }
            catch (Exception exception)
            {
                throw new Exception("Ошибка при формировании строки запроса.", exception);
            }
        }

        /// <summary>
        /// The whole method object is serialized, not just its parameters. On Auto the plain bytes
        /// are zipped and the shorter array is kept, with equal sizes choosing the plain bytes, and
        /// ZipParams is rewritten to the choice.
        /// </summary>
        private static byte[] JsonDataPOST(RequestParams requestParams)
        {
            byte[] data = null;
            switch (requestParams.Method.ZipParams)
            {
                case Zip.On:
                    data = Serializer.Json.ZipToByteArray(requestParams.Method);
                    break;
                case Zip.Auto:
                    byte[] plainData = Serializer.Json.SerializeToByteArray(requestParams.Method);
                    byte[] zipData = Serializer.Json.ZipToByteArray(plainData);
                    if (zipData.Length < plainData.Length)
                    {
                        data = zipData;
                        requestParams.Method.ZipParams = Zip.On;
                    }
                    else
                    {
                        data = plainData;
                        requestParams.Method.ZipParams = Zip.Off;
                    }
                    break;
                case Zip.Off:
                    data = Serializer.Json.SerializeToByteArray(requestParams.Method);
                    break;
            }
            return data;
        }

        /// <summary>
        /// Same query layout as JsonUrlGET, but the inline arguments come from JsonDataSendStream,
        /// which leaves out file-like parameters because those go in the multipart body. If every
        /// parameter is a file, the data is null and the method becomes Name().
        /// </summary>
        private static string JsonUrlSendStream(ConnectionParams connParams, RequestParams requestParams)
        {
            try
            {
                NameValueCollection queryParams = new NameValueCollection();
                if (requestParams.Debug)
                {
                    queryParams.Add(RequestParamsNames.DEBUG, "on");
                }
                if (!string.IsNullOrEmpty(requestParams.SessionID))
                {
                    queryParams.Add(RequestParamsNames.SESSION, requestParams.SessionID);
                }
                if (!string.IsNullOrEmpty(requestParams.Method.AssemblyQualifiedName))
                {
                    queryParams.Add(RequestParamsNames.CLASS, requestParams.Method.AssemblyQualifiedName);
                }
                string methodName = GetMethodName(requestParams);
                if (requestParams.Method.Params.Count > 0)
                {
                    var data = JsonDataSendStream(queryParams, requestParams);
                    methodName += string.Format("({0})", data);
                }
                queryParams.Add(RequestParamsNames.METHOD, methodName);
                // Params.Count still includes the file parameters, so a preset Zip.On adds the zip
                // flag even when no inline arguments remain.
                if ((requestParams.Method.Params.Count > 0) && (requestParams.Method.ZipParams == Zip.On))
                {
                    queryParams.Add(RequestParamsNames.ZIP, "on");
                }
                return CreateUrl(connParams, requestParams, queryParams);
            }
            catch (Exception exception)
            {
                throw new Exception("Ошибка при формировании строки запроса.", exception);
            }
        }

        /// <summary>
        /// Works on the parameters left after GetRequestMethodParams removes files, streams and
        /// directories. With none left it returns null at once and leaves ZipParams untouched, so
        /// an Auto setting stays Auto. Otherwise it follows the same single-value versus dictionary
        /// and shortest-wins rules as JsonDataGET.
        /// </summary>
        private static string JsonDataSendStream(NameValueCollection queryParams, RequestParams requestParams)
        {
            string data = null;
            List<string> paramTypes;
            var methodParams = GetRequestMethodParams(requestParams.Method, out paramTypes);
            if (methodParams.Count <= 0)
            {
                return data;
            }
            switch (requestParams.Method.ZipParams)
            {
                case Zip.On:
                    if (methodParams.Count == 1)
                    {
                        data = Serializer.Json.Zip(methodParams.Values.ToArray()[0]);
                    }
                    else
                    {
                        data = Serializer.Json.Zip(methodParams);
                    }
                    break;
                case Zip.Auto:
                    string plainData;
                    string zipData;
                    if (methodParams.Count == 1)
                    {
                        plainData = Json.Serialize(methodParams.Values.ToArray()[0]);
                        zipData = Serializer.Json.Zip(methodParams.Values.ToArray()[0]);
                    }
                    else
                    {
                        plainData = Json.Serialize(methodParams);
                        zipData = Serializer.Json.Zip(methodParams);
                    }
                    if (zipData.Length < plainData.Length)
                    {
                        data = zipData;
                        requestParams.Method.ZipParams = Zip.On;
                    }
                    else
                    {
                        data = plainData;
                        requestParams.Method.ZipParams = Zip.Off;
                    }
                    break;
                case Zip.Off:
                    if (methodParams.Count == 1)
                    {
                        data = Json.Serialize(methodParams.Values.ToArray()[0]);
                    }
                    else
                    {
                        data = Json.Serialize(methodParams);
                    }
                    break;
            }
            return data;
        }

        /// <summary>
        /// Like JsonUrlGET, but it adds format=binary and the inline arguments are a Base64 string
        /// from BinaryDataGET. The zip value is the lowercased enum name, so an On setting is sent
        /// as "on".
        /// </summary>
        private static string BinaryUrlGET(ConnectionParams connParams, RequestParams requestParams)
        {
            try
            {
                NameValueCollection queryParams = new NameValueCollection();

                if (requestParams.Debug)
                {
                    queryParams.Add(RequestParamsNames.DEBUG, "on");
                }

                if (!string.IsNullOrEmpty(requestParams.SessionID))
                {
                    queryParams.Add(RequestParamsNames.SESSION, requestParams.SessionID);
                }

                queryParams.Add(RequestParamsNames.FORMAT, DataFormat.Binary.ToString().ToLower());

                if (!string.IsNullOrEmpty(requestParams.Method.AssemblyQualifiedName))
                {
                    queryParams.Add(RequestParamsNames.CLASS, requestParams.Method.AssemblyQualifiedName);
                }

                string methodName = GetMethodName(requestParams);

                if (requestParams.Method.Params.Count > 0)
                {
                    var data = BinaryDataGET(queryParams, requestParams);
                    methodName += string.Format("({0})", data);
                }

                queryParams.Add(RequestParamsNames.METHOD, methodName);

                if ((requestParams.Method.Params.Count > 0) && (requestParams.Method.ZipParams == Zip.On))
                {
                    queryParams.Add(RequestParamsNames.ZIP, requestParams.Method.ZipParams.ToString().ToLower());
                }

                return CreateUrl(connParams, requestParams, queryParams);
            }
            catch (Exception exception)
            {
                throw new Exception("Ошибка при формировании строки запроса.", exception);
            }
        }
        /// <summary>
        /// The parameter values are always passed as an object array, even a single one, so the
        /// names are dropped and the server sees only their enumeration order. On Auto the shorter
        /// Base64 form wins, with ties going to plain, and ZipParams is rewritten to the choice.
        /// </summary>
        private static string BinaryDataGET(NameValueCollection queryParams, RequestParams requestParams)
        {
            string data = null;
            if (requestParams.Method.Params.Count > 0)
            {
                var dataArray = requestParams.Method.Params.Values.ToArray();
                switch (requestParams.Method.ZipParams)
                {
                    case Zip.On:
                        data = Binary.ZipToBase64String(dataArray);
                        break;
                    case Zip.Auto:
                        var plainData = Binary.SerializeToBase64String(dataArray);
                        var zipData = Binary.ZipToBase64String(dataArray);
                        if (zipData.Length < plainData.Length)
                        {
                            data = zipData;
                            requestParams.Method.ZipParams = Zip.On;
                        }
                        else
                        {
                            data = plainData;
                            requestParams.Method.ZipParams = Zip.Off;
                        }
                        break;
                    case Zip.Off:
                        data = Binary.SerializeToBase64String(dataArray);
                        break;
                }
            }
            return data;
        }

        /// <summary>
        /// The binary POST query carries only session, debug, format and zip. RequestBinaryPOST
        /// calls BinaryDataPOST first, so an Auto setting is already settled when the zip check
        /// below runs.
        /// </summary>
        private static string BinaryUrlPOST(ConnectionParams connParams, RequestParams requestParams)
        {
            try
            {
                NameValueCollection queryParams = new NameValueCollection();

                if (requestParams.Debug)
                {
                    queryParams.Add(RequestParamsNames.DEBUG, "on");
                }

                if (!string.IsNullOrEmpty(requestParams.SessionID))
                {
                    queryParams.Add(RequestParamsNames.SESSION, requestParams.SessionID);
                }

                queryParams.Add(RequestParamsNames.FORMAT, DataFormat.Binary.ToString().ToLower());

                if (requestParams.Method.ZipParams == Zip.On)
                {
                    queryParams.Add(RequestParamsNames.ZIP, requestParams.Method.ZipParams.ToString().ToLower());
                }

                return CreateUrl(connParams, requestParams, queryParams);
            }
            catch (Exception exception)
            {
                throw new Exception("Ошибка при формировании строки запроса.", exception);
            }
        }

        /// <summary>
        /// On Auto the serialized method bytes are packed with Compression.Zip.Pack and the smaller
        /// array is kept, equal sizes keeping plain. On uses Binary.Zip on the method directly.
        /// </summary>
        private static byte[] BinaryDataPOST(RequestParams requestParams)
        {
            byte[] data = null;
            switch (requestParams.Method.ZipParams)
            {
                case Zip.On:
                    data = Binary.Zip(requestParams.Method);
                    break;
                case Zip.Auto:
                    byte[] plainData = Binary.Serialize(requestParams.Method);
                    byte[] zipData = Allabex.ASP.Core.Compression.Zip.Pack(plainData);
                    if (zipData.Length < plainData.Length)
                    {
                        data = zipData;
                        requestParams.Method.ZipParams = Zip.On;
                    }
                    else
                    {
                        data = plainData;
                        requestParams.Method.ZipParams = Zip.Off;
                    }
                    break;
                case Zip.Off:
                    data = Binary.Serialize(requestParams.Method);
                    break;
            }
            return data;
        }

        /// <summary>
        /// Built like BinaryUrlGET over the non-file parameters, except that no debug flag is
        /// added.
        /// </summary>
        private static string BinaryUrlSendStream(ConnectionParams connParams, RequestParams requestParams)
        {
            try
            {
                NameValueCollection queryParams = new NameValueCollection();
                if (!string.IsNullOrEmpty(requestParams.SessionID))
                {
                    queryParams.Add(RequestParamsNames.SESSION, requestParams.SessionID);
                }
                queryParams.Add(RequestParamsNames.FORMAT, DataFormat.Binary.ToString().ToLower());
                if (!string.IsNullOrEmpty(requestParams.Method.AssemblyQualifiedName))
                {
                    queryParams.Add(RequestParamsNames.CLASS, requestParams.Method.AssemblyQualifiedName);
                }
                string methodName = GetMethodName(requestParams);
                if (requestParams.Method.Params.Count > 0)
                {
                    var data = BinaryDataSendStream(queryParams, requestParams);
                    methodName += string.Format("({0})", data);
                }
                queryParams.Add(RequestParamsNames.METHOD, methodName);
                if ((requestParams.Method.Params.Count > 0) && (requestParams.Method.ZipParams == Zip.On))
                {
                    queryParams.Add(RequestParamsNames.ZIP, requestParams.Method.ZipParams.ToString().ToLower());
                }
                return CreateUrl(connParams, requestParams, queryParams);
            }
            catch (Exception exception)
            {
                throw new Exception("Ошибка при формировании строки запроса.", exception);
            }
        }

        /// <summary>
        /// Mirrors JsonDataSendStream with Base64 binary output: it returns null and leaves
        /// ZipParams unchanged when only file-like parameters exist, and otherwise serializes the
        /// remaining values as an array.
        /// </summary>
        private static string BinaryDataSendStream(NameValueCollection queryParams, RequestParams requestParams)
        {
            string data = null;
            List<string> paramTypes;
            var methodParams = GetRequestMethodParams(requestParams.Method, out paramTypes);
            if (methodParams.Count <= 0)
            {
                return data;
            }
            var dataArray = methodParams.Values.ToArray();
            switch (requestParams.Method.ZipParams)
            {
                case Zip.On:
                    data = Binary.ZipToBase64String(dataArray);
                    break;
                case Zip.Auto:
                    string plainData;
                    string zipData;
                    plainData = Binary.SerializeToBase64String(dataArray);
                    zipData = Binary.ZipToBase64String(dataArray);
                    if (zipData.Length < plainData.Length)
                    {
                        data = zipData;
                        requestParams.Method.ZipParams = Zip.On;
                    }
                    else
                    {
                        data = plainData;
                        requestParams.Method.ZipParams = Zip.Off;
                    }
                    break;
                case Zip.Off:
                    data = Binary.SerializeToBase64String(dataArray);
                    break;
            }
            return data;
        }

        private static string CreateUrl(ConnectionParams connParams, RequestParams requestParams, NameValueCollection queryParams)
        {
            string query = "";
            string queryParamValue;
            foreach (string queryParamName in queryParams.Keys)
            {
                queryParamValue = queryParams[queryParamName];
                query += string.Format("{0}={1}&", queryParamName, HttpUtility.UrlEncode(queryParamValue, Encoding.UTF8));
            }

            var uri = connParams.ToString();
            if (!uri.EndsWith(RequestParamsNames.ENDPOINT))
            {
                uri = uri.TrimEnd(new char[] { '/' }) + "/" + RequestParamsNames.ENDPOINT;
            }
            if (!string.IsNullOrEmpty(requestParams.AppName))
            {
                uri += "/" + requestParams.AppName;
                if (!string.IsNullOrEmpty(requestParams.AppVersion))
                {
                    uri += AppHostingConstants.APPNAMEVERSION_DELIMITER + requestParams.AppVersion;
                }
            }

            var result = string.Format("{0}?{1}", uri, query.TrimEnd(new char[] { '&' }));
            return result.TrimEnd(new char[] { '?' });
        }

        /// <summary>
        /// CheckInternalBusy tests only this instance's own flag, because in async mode Execute
        /// runs inside the worker, where the worker's IsBusy is already true and CheckBusy would
        /// reject the call.
        /// </summary>
        public TResult Execute()
        {
            CheckInternalBusy();
            // The previous exchange is dropped and its response closed before a new one starts, so
            // its connection is released.
            fHttpRequest = null;
            if (fHttpResponse != null)
            {
                fHttpResponse.Close();
                fHttpResponse = null;
            }

            IsBusy = true;
            try
            {
                // Validation comes before the counter, so rejected parameters are not counted and
                // surface through the catch below as a RequestException.
                CheckRequestParams(RequestParams);
                IncRequestsCount();
                Json json = null;
                switch (RequestParams.Format)
                {
                    case DataFormat.Json:
                        json = JsonRequest(ConnectionParams, RequestParams);
                        break;
                    case DataFormat.Binary:
                        json = BinaryRequest(ConnectionParams, RequestParams);
                        break;
                }
                // The busy flag is cleared before the body is converted; the conversion below may
                // still read the response stream.
                IsBusy = false;
                // A VoidResult request returns a fresh instance without looking at the response
                // body.
                if (ResultType.Equals(typeof(VoidResult)))
                {
                    return (TResult)(object)new VoidResult();
                }

                if (json != null)
                {
                    if (ResultType.Equals(typeof(Json)))
                    {
                        return (TResult)(object)json;
                    }
                    // The raw stream is returned unread and not disposed; the caller owns it, and
                    // reading it raises ReceiveProgress through ReportReceiveProgress.
                    if (ResultType.Equals(typeof(Stream)))
                    {
                        return (TResult)(object)json.RawStream;
                    }
                    if (ResultType.Equals(typeof(Image)))
                    {
                        // The using closes the response stream as soon as its bytes have been
                        // copied for the image.
                        using (json.RawStream)
                        {
                            // the image reads its stream for as long as it lives, so it gets a copy of the response
                            return (TResult)(object)Image.FromStream(new MemoryStream(json.RawStream.ToByteArray()));
                        }
                    }
                    if (ResultType.Equals(typeof(Icon)))
                    {
                        using (json.RawStream)
                        {
                            // The Icon reads directly from the response stream inside the using,
                            // without copying it first.
                            return (TResult)(object)new Icon(json.RawStream);
                        }
                    }
                    // Like Image, the Bitmap gets a copy of the bytes, so closing the response
                    // stream does not affect it.
                    if (ResultType.Equals(typeof(Bitmap)))
                    {
                        using (json.RawStream)
                        {
                            return (TResult)(object)new Bitmap(new MemoryStream(json.RawStream.ToByteArray()));
                        }
                    }
                    // Binary results are deserialized straight from the raw stream; JSON results
                    // are converted by Json.As. CheckRequestParams has already rejected any other
                    // format.
                    DataFormat format = RequestParams.Format;
                    switch (format)
                    {
                        case DataFormat.Binary:
                            using (json.RawStream)
                            {
                                return Binary.Deserialize<TResult>(json.RawStream);
                            }
                        case DataFormat.Json:
                            return json.As<TResult>();
                        default:
                            return default(TResult);
                    }
                }
                return (TResult)(object)null;
            }
            catch (Exception exception)
            {
                // Every failure, including one in converting the result, leaves as a
                // RequestException. The message names the connection for connection errors and the
                // request parameters otherwise, with RequestParams.ErrorMessage put in front when
                // it is set. The busy flag is cleared first so the instance can be used again.
                string message = "";
                if (exception.IsConnectionException())
                {
                    message = string.Format("Нет соединения с сервером приложений: \"{0}\".", ConnectionParams);
                }
                else
                {
                    message = string.Format("Ошибка при обращении к серверу приложений: \"{0}\".", RequestParams);
                }
                if (!string.IsNullOrEmpty(RequestParams.ErrorMessage))
                {
                    message = RequestParams.ErrorMessage + Environment.NewLine + message;
                }
                IsBusy = false;
                throw new RequestException(message, exception);
            }
        }

        /// <summary>
        /// CheckBusy tests both flags, so a second ExecuteAsync while the worker runs throws. Each
        /// remove before add keeps exactly one subscription per handler, since delegates with the
        /// same target and method compare equal, even if an earlier run left some attached.
        /// </summary>
        public void ExecuteAsync()
        {
            CheckBusy();
            bgWorker.DoWork -= new DoWorkEventHandler(request_DoWork);
            bgWorker.DoWork += new DoWorkEventHandler(request_DoWork);
            bgWorker.ProgressChanged -= new ProgressChangedEventHandler(request_ProgressChanged);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(request_ProgressChanged);
            bgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(request_WorkCompleted);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(request_WorkCompleted);
            bgWorker.RunWorkerAsync();
        }
        /// <summary>
        /// The handler detaches itself at once; ProgressChanged and RunWorkerCompleted are detached
        /// later in request_WorkCompleted.
        /// </summary>
        private void request_DoWork(object sender, DoWorkEventArgs e)
        {
            bgWorker.DoWork -= new DoWorkEventHandler(request_DoWork);
            TResult result = default(TResult);
            RequestException error = null;
            // Errors are caught and stored in e.Result, because reading
            // RunWorkerCompletedEventArgs.Result after DoWork has thrown raises an exception, and
            // request_WorkCompleted relies on that read.
            try
            {
                result = Execute();
            }
            catch (RequestException requestException)
            {
                error = requestException;
            }
            catch (Exception exception)
            {
                error = new RequestException(exception);
            }
            e.Result = new RequestResult<TResult>(result, error);
        }

        // a Stream result may be read after the worker has finished, so the check is made on each report
        private void ReportReceiveProgress(int percent)
        {
            if (bgWorker.IsBusy)
            {
                // Through the worker, the report reaches request_ProgressChanged, which unpacks
                // the args and calls OnReceiveProgress.
                bgWorker.ReportProgress(percent, new ResponseProgressEventArgs(this, percent));
            }
            else
            {
                OnReceiveProgress(new ResponseProgressEventArgs(this, percent));
            }
        }

        /// <summary>
        /// Send and receive progress share the worker's single ProgressChanged event, so the
        /// direction is told apart by the runtime type of UserState.
        /// </summary>
        private void request_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is RequestProgressEventArgs)
            {
                OnSendProgress((RequestProgressEventArgs)e.UserState);
            }
            else if (e.UserState is ResponseProgressEventArgs)
            {
                OnReceiveProgress((ResponseProgressEventArgs)e.UserState);
            }
        }

        /// <summary>
        /// Detaches the remaining worker handlers so the next ExecuteAsync subscribes them afresh.
        /// The result, error and the worker's Cancelled flag are passed to the Completed args.
        /// </summary>
        private void request_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bgWorker.ProgressChanged -= new ProgressChangedEventHandler(request_ProgressChanged);
            bgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(request_WorkCompleted);
            RequestResult<TResult> requestResult = (RequestResult<TResult>)e.Result;
            RequestCompletedEventArgs<TResult> args = new RequestCompletedEventArgs<TResult>(this, requestResult.Result, requestResult.Error, e.Cancelled);
            OnCompleted(args);
        }

        /// <summary>
        /// Any exception from Abort is swallowed. Aborting makes a pending GetResponse or stream
        /// write fail with a WebException, which Execute reports as a RequestException; clearing
        /// IsBusy also calls CancelAsync on a running worker.
        /// </summary>
        public void AbortRequest()
        {
            if (fHttpRequest != null)
            {
                try
                {
                    fHttpRequest.Abort();
                }
                catch
                {
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Uploads take priority over HttpMethod. An HttpMethod other than GET or POST leaves
        /// response null, but CheckRequestParams has already rejected such values.
        /// </summary>
        private Json JsonRequest(ConnectionParams connParams, RequestParams requestParams)
        {
            HttpWebResponse response = null;
            if (UploadingFiles.Count > 0)
            {
                response = JsonSendStream(connParams, requestParams);
            }
            else
            {
                switch (requestParams.HttpMethod)
                {
                    case "GET":
                        response = RequestJsonGET(connParams, requestParams);
                        break;
                    case "POST":
                        response = RequestJsonPOST(connParams, requestParams);
                        break;
                }
            }
            // GetResponse throws on its own for 4xx and 5xx statuses; with redirects turned off,
            // 3xx responses arrive here and are raised as the same protocol-error WebException,
            // carrying the response.
            if ((int)response.StatusCode >= 300) throw new WebException(response.StatusDescription, null, WebExceptionStatus.ProtocolError, response);
            // The response is stored before Sended is raised and before the body is read, so the
            // next Execute or Dispose can close it.
            fHttpResponse = response;
            OnSended(EventArgs.Empty);
            return ResultJsonRequest(response);
        }

        /// <summary>
        /// A GET URL longer than 8192 characters is sent as POST instead; for example, a
        /// 9000-character URL switches. The switch sets HttpMethod on the stored parameters, so
        /// every later call on this instance goes straight to POST.
        /// </summary>
        private HttpWebResponse RequestJsonGET(ConnectionParams connParams, RequestParams requestParams)
        {
            var url = JsonUrlGET(connParams, requestParams);

            if (url.Length <= 8192)
            {
                HttpWebRequest request = CreateRequest(url, connParams, requestParams);
                try
                {
                    return (HttpWebResponse)request.GetResponse();
                }
                catch (Exception exception)
                {
                    throw new Exception(string.Format("Ошибка при выполнении запроса \"{0}\".", url), exception);
                }
            }

            requestParams.HttpMethod = "POST";
            // JsonUrlGET has already turned Auto into On or Off, so the POST body is built with
            // that settled choice.
            return RequestJsonPOST(connParams, requestParams);
        }

        /// <summary>
        /// The body is built before the URL so that JsonUrlPOST reads a settled ZipParams.
        /// Preparation errors and send errors are wrapped separately, and only the send errors name
        /// the URL.
        /// </summary>
        private HttpWebResponse RequestJsonPOST(ConnectionParams connParams, RequestParams requestParams)
        {
            byte[] data = null;
            try
            {
                data = JsonDataPOST(requestParams);
            }
            catch (Exception exception)
            {
                throw new Exception("Ошибка при подготовке данных для выполнения запроса.", exception);
            }
            string url = JsonUrlPOST(connParams, requestParams);
            HttpWebRequest request = CreateRequest(url, connParams, requestParams);
            try
            {
                // JsonDataPOST returns null only when ZipParams matches none of its cases; the
                // request is then sent with no body.
                if (data != null)
                {
                    request.ContentLength = data.Length;

                    using (var progressStream = new RequestProgressStream(request))
                    {
                        // While the worker runs, progress goes through ReportProgress so that
                        // subscribers get it from ProgressChanged; otherwise SendProgress is
                        // raised on the current thread.
                        if (bgWorker.IsBusy)
                        {
                            progressStream.WriteProgress += (s, e) =>
                            {
                                bgWorker.ReportProgress(e.Percent,
                                    new RequestProgressEventArgs(this, e.Percent));
                            };
                        }
                        else
                        {
                            progressStream.WriteProgress += (s, e) =>
                            {
                                OnSendProgress(new RequestProgressEventArgs(this, e.Percent));
                            };
                        }

                        // Disposing the progress stream at the end of the using closes the request
                        // body before GetResponse is called.
                        progressStream.Write(data, 0, data.Length);
                    }
                }

                return (HttpWebResponse)request.GetResponse();
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Ошибка при выполнении запроса \"{0}\".", url), exception);
            }
        }

        /// <summary>
        /// Write buffering is turned off, so the body goes out as it is written and ContentLength
        /// must equal the bytes actually sent. It is computed ahead as the footer plus each file's
        /// header and Length. For example, files of 1000 and 500 bytes with 150- and 160-byte
        /// headers and a 30-byte footer give 1840.
        /// </summary>
        private HttpWebResponse JsonSendStream(ConnectionParams connParams, RequestParams requestParams)
        {
            string url = JsonUrlSendStream(connParams, requestParams);
            HttpWebRequest request = CreateRequest(url, connParams, requestParams);
            request.Method = "POST";
            request.AllowWriteStreamBuffering = false;

            // The boundary is "-" characters followed by the current clock ticks in hex; header
            // and footer must use the same value.
            string boundary = string.Format("---------------------{0}", DateTime.Now.Ticks.ToString("x"));
            byte[] footer = FileFooter(boundary);
            long contentLength = footer.Length;
            foreach (UploadingFile file in UploadingFiles)
            {
                // Headers are built once here for the length and again while writing; the same
                // file and boundary give the same bytes both times.
                byte[] header = FileHeader(file, boundary);
                contentLength += file.Length + header.Length;
            }
            request.ContentType = string.Format("{0}; {1}={2}", "multipart/form-data", HttpHeader.BOUNDARY, boundary);
            request.ContentLength = contentLength;

            try
            {
                using (var progressStream = new RequestProgressStream(request))
                {
                    if (bgWorker.IsBusy)
                    {
                        progressStream.WriteProgress += (s, e) =>
                        {
                            bgWorker.ReportProgress(e.Percent,
                                new RequestProgressEventArgs(this, e.Percent));
                        };
                    }
                    else
                    {
                        progressStream.WriteProgress += (s, e) =>
                        {
                            OnSendProgress(new RequestProgressEventArgs(this, e.Percent));
                        };
                    }

                    foreach (UploadingFile file in UploadingFiles)
                    {
                        byte[] header = FileHeader(file, boundary);
                        progressStream.Write(header, 0, header.Length);
                        // A non-seekable stream is copied with no length limit, so it is read to
                        // its end; its Length must still match what it yields, or the declared
                        // ContentLength will be wrong.
                        StreamExtensions.CopyTo(file.Stream, progressStream, file.Stream.CanSeek ? file.Length : long.MaxValue);
                    }

                    progressStream.Write(footer, 0, footer.Length);
                }

                return (HttpWebResponse)request.GetResponse();
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Ошибка при выполнении запроса \"{0}\".", url), exception);
            }
        }

        /// <summary>
        /// A VoidResult reads nothing and returns null. A content type starting with
        /// application/json, compared in lower case, is read in full into a string now, with
        /// progress reported during the read. Any other content type is wrapped unread, and its
        /// progress goes through ReportReceiveProgress because it may be read after the worker
        /// ends.
        /// </summary>
        private Json ResultJsonRequest(HttpWebResponse response)
        {
            try
            {
                if (!ResultType.Equals(typeof(VoidResult)))
                {
                    var progressStream = new ResponseProgressStream(response);
                    string contentType = GetResponseContentType(response);
                    if (contentType.StartsWith("application/json"))
                    {
                        if (bgWorker.IsBusy)
                        {
                            progressStream.ReadProgress += (s, e) =>
                            {
                                bgWorker.ReportProgress(e.Percent,
                                    new ResponseProgressEventArgs(this, e.Percent));
                            };
                        }
                        else
                        {
                            progressStream.ReadProgress += (s, e) =>
                            {
                                OnReceiveProgress(new ResponseProgressEventArgs(this, e.Percent));
                            };
                        }
                        string jsonString = progressStream.ReadString(true);
                        return new Json(jsonString);
                    }
                    else
                    {
                        progressStream.ReadProgress += (s, e) => ReportReceiveProgress(e.Percent);
                        return new Json(progressStream);
                    }
                }
                return null;
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Ошибка при обработке результата выполнения запроса \"{0}\".", response.ResponseUri), exception);
            }
        }

        /// <summary>
        /// Same flow as JsonRequest, with the binary builders; a binary GET has no length fallback
        /// to POST.
        /// </summary>
        private Json BinaryRequest(ConnectionParams connParams, RequestParams requestParams)
        {
            HttpWebResponse response = null;
            if (UploadingFiles.Count > 0)
            {
                response = BinarySendStream(connParams, requestParams);
            }
            else
            {
                switch (requestParams.HttpMethod)
                {
                    case "GET":
                        response = RequestBinaryGET(connParams, requestParams);
                        break;
                    case "POST":
                        response = RequestBinaryPOST(connParams, requestParams);
                        break;
                }
            }
            if ((int)response.StatusCode >= 300) throw new WebException(response.StatusDescription, null, WebExceptionStatus.ProtocolError, response);
            fHttpResponse = response;
            OnSended(EventArgs.Empty);
            return ResultBinaryRequest(response);
        }

        /// <summary>
        /// The URL is sent as it is, however long; only the JSON GET switches to POST.
        /// </summary>
        private HttpWebResponse RequestBinaryGET(ConnectionParams connParams, RequestParams requestParams)
        {
            var url = BinaryUrlGET(connParams, requestParams);
            HttpWebRequest request = CreateRequest(url, connParams, requestParams);
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Ошибка при выполнении запроса \"{0}\".", url), exception);
            }
        }

        /// <summary>
        /// As in RequestJsonPOST, the body is built first so the URL sees a settled ZipParams, and
        /// a null body sends the request without content.
        /// </summary>
        private HttpWebResponse RequestBinaryPOST(ConnectionParams connParams, RequestParams requestParams)
        {
            byte[] data = null;
            string url;
            try
            {
                data = BinaryDataPOST(requestParams);
            }
            catch (Exception exception)
            {
                throw new Exception("Ошибка при подготовке данных для выполнения запроса.", exception);
            }
            url = BinaryUrlPOST(connParams, requestParams);
            HttpWebRequest request = CreateRequest(url, connParams, requestParams);
            try
            {
                if (data != null)
                {
                    request.ContentLength = data.Length;

                    using (var progressStream = new RequestProgressStream(request))
                    {
                        if (bgWorker.IsBusy)
                        {
                            progressStream.WriteProgress += (s, e) =>
                            {
                                bgWorker.ReportProgress(e.Percent,
                                    new RequestProgressEventArgs(this, e.Percent));
                            };
                        }
                        else
                        {
                            progressStream.WriteProgress += (s, e) =>
                            {
                                OnSendProgress(new RequestProgressEventArgs(this, e.Percent));
                            };
                        }

                        progressStream.Write(data, 0, data.Length);
                    }
                }
                return (HttpWebResponse)request.GetResponse();
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Ошибка при выполнении запроса \"{0}\".", url), exception);
            }
        }

        /// <summary>
        /// Unlike JsonSendStream, write buffering keeps its default and the body goes straight to
        /// the request stream, so no SendProgress is raised for binary uploads. ContentLength is
        /// still computed ahead in the same way.
        /// </summary>
        private HttpWebResponse BinarySendStream(ConnectionParams connParams, RequestParams requestParams)
        {
            string url = BinaryUrlSendStream(connParams, requestParams);
            HttpWebRequest request = CreateRequest(url, connParams, requestParams);
            request.Method = "POST";
            string boundary = string.Format("---------------------{0}", DateTime.Now.Ticks.ToString("x"));
            byte[] footer = FileFooter(boundary);
            long contentLength = footer.Length;
            foreach (UploadingFile file in UploadingFiles)
            {
                byte[] header = FileHeader(file, boundary);
                contentLength += file.Length + header.Length;
            }
            request.ContentType = string.Format("{0}; {1}={2}", "multipart/form-data", HttpHeader.BOUNDARY, boundary);
            request.ContentLength = contentLength;

            try
            {
                using (Stream requestStream = request.GetRequestStream())
                {
                    foreach (UploadingFile file in UploadingFiles)
                    {
                        byte[] header = FileHeader(file, boundary);
                        requestStream.Write(header, 0, header.Length);
                        StreamExtensions.CopyTo(file.Stream, requestStream, file.Stream.CanSeek ? file.Length : long.MaxValue);
                    }
                    requestStream.Write(footer, 0, footer.Length);
                }

                return (HttpWebResponse)request.GetResponse();
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Ошибка при выполнении запроса \"{0}\".", url), exception);
            }
        }

        /// <summary>
        /// Every binary response is wrapped unread, whatever its content type and even for
        /// VoidResult. Receive progress therefore goes through ReportReceiveProgress, which also
        /// works once the worker has stopped.
        /// </summary>
        private Json ResultBinaryRequest(HttpWebResponse response)
        {
            try
            {
                ResponseProgressStream progressStream = new ResponseProgressStream(response);
                progressStream.ReadProgress += (s, e) => ReportReceiveProgress(e.Percent);
                return new Json(progressStream);
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Ошибка при обработке результата выполнения запроса \"{0}\"", response.ResponseUri), exception);
            }
        }

        /// <summary>
        /// Timeout is given in seconds and converted to milliseconds, so 30 becomes 30000. Every
        /// request shares the Cookies container, and GZip responses are decompressed when
        /// ZipResponse is set. The request is stored in fHttpRequest so that AbortRequest can reach
        /// it.
        /// </summary>
        private HttpWebRequest CreateRequest(string url, ConnectionParams connParams, RequestParams requestParams)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = requestParams.HttpMethod;
                request.UseDefaultCredentials = true;
                request.Timeout = connParams.Timeout * 1000;
                request.CookieContainer = Cookies;
                request.UserAgent = UserAgent.DotNET.Name;
                request.AllowAutoRedirect = false; // Mono treats the handler's 306 as a bad redirect and drops its ServiceError
                if (requestParams.ZipResponse)
                {
                    request.AutomaticDecompression = DecompressionMethods.GZip;
                }
                // JSON bodies get an application/json content type, binary bodies get none, and
                // the multipart senders overwrite ContentType and Method after this returns.
                if (requestParams.HttpMethod == "POST")
                {
                    if (requestParams.Method.Params.Count > 0)
                    {
                        switch (requestParams.Format)
                        {
                            case DataFormat.Json:
                                request.ContentType = "application/json";
                                break;
                            case DataFormat.Binary:
                                break;
                        }
                    }
                }
                SetProxy(request, connParams);
                fHttpRequest = request;
                return request;
            }
            catch (Exception exception)
            {
                throw new Exception("Ошибка при создании запроса.", exception);
            }
        }

        /// <summary>
        /// With UseProxy off the request keeps its default proxy. The UseDefaultWebProxy branch
        /// replaces the process-wide WebRequest.DefaultWebProxy, which reaches every later request
        /// in the process that sets no proxy of its own. Explicit credentials are used only when
        /// both user name and password are non-empty; otherwise the default network credentials are
        /// used.
        /// </summary>
        private static void SetProxy(HttpWebRequest request, ConnectionParams connParams)
        {
            if (connParams.UseProxy)
            {
                if (connParams.Proxy.UseDefaultWebProxy)
                {
                    WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                    if (!string.IsNullOrEmpty(connParams.Proxy.Address.UserName) && !string.IsNullOrEmpty(connParams.Proxy.Address.Password))
                    {
                        WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(connParams.Proxy.Address.UserName, connParams.Proxy.Address.Password);
                    }
                    else
                    {
                        WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                }
                else
                {
                    // An explicit proxy is set on this request only, built from the proxy
                    // settings' string form with the bypass-local option.
                    request.Proxy = new WebProxy(connParams.Proxy.ToString(), connParams.Proxy.BypassProxyOnLocal);

                    string userName = connParams.Proxy.Address.UserName;
                    string password = connParams.Proxy.Address.Password;
                    if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                    {
                        request.Proxy.Credentials = new NetworkCredential(userName, password);
                    }
                    else
                    {
                        request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                }
            }
        }

        /// <summary>
        /// The header is encoded as UTF-8, and ContentLength is summed from these byte arrays, so
        /// non-ASCII file names are counted in bytes rather than characters. Name and FileName are
        /// inserted as they are, between quotes.
        /// </summary>
        private byte[] FileHeader(UploadingFile file, string boundary)
        {
            // multipart lines end in CRLF on every platform; each part starts with one (before the first it is the preamble)
            string header = "\r\n" + string.Format("--{0}", boundary) + "\r\n" +
                string.Format("{0}: {1}; name=\"{2}\"; filename=\"{3}\"", HttpHeader.CONTENT_DISPOSITION, HttpHeader.FORM_DATA, file.Name, file.FileName) + "\r\n" +
                string.Format("{0}: {1}", HttpHeader.CONTENT_TYPE, file.ContentType) + "\r\n" +
                string.Format("{0}: {1}", HttpHeader.CONTENT_TRANSFER_ENCODING, HttpHeader.BINARY) + "\r\n" + "\r\n";
            return Encoding.UTF8.GetBytes(header);
        }

        /// <summary>
        /// ASCII is enough for the footer because the boundary holds only dashes and hex digits;
        /// the closing delimiter ends with "--".
        /// </summary>
        private byte[] FileFooter(string boundary)
        {
            string footer = "\r\n" + string.Format("--{0}--", boundary) + "\r\n";
            return Encoding.ASCII.GetBytes(footer);
        }

        /// <summary>
        /// Lowercasing makes the application/json prefix test case-insensitive; a missing header
        /// gives "", which sends the response down the raw-stream path.
        /// </summary>
        private string GetResponseContentType(HttpWebResponse response)
        {
            if (response.ContentType != null)
            {
                return response.ContentType.ToLower();
            }
            return "";
        }

        /// <summary>
        /// Both Format and HttpMethod must be known values and Method.Name must be non-empty. The
        /// specific errors thrown inside are caught and wrapped once more, so the outer message
        /// names the whole parameter set and the inner one gives the reason.
        /// </summary>
        private static void CheckRequestParams(RequestParams requestParams)
        {
            try
            {
                switch (requestParams.Format)
                {
                    case DataFormat.Json:
                    case DataFormat.Binary:
                        switch (requestParams.HttpMethod)
                        {
                            case "GET":
                            case "POST":
                                if (string.IsNullOrEmpty(requestParams.Method.Name))
                                {
                                    throw new ArgumentException("Не указан вызываемый метод.", "ServiceRequestParams.MethodName");
                                }
                                return;
                            default:
                                throw new Exception(string.Format("Неизвестный Http метод: {0}", requestParams.HttpMethod));
                        }
                    default:
                        throw new Exception(string.Format("Неизвестный формат передаваемых данных: {0}", requestParams.Format));
                }
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Некорректные параметры запроса к серверу приложений: {0}", requestParams), exception);
            }
        }

        /// <summary>
        /// When arguments exist, any "(…)" suffix is cut off so the builders can add freshly
        /// serialized ones; for example, "Sum(1,2)" becomes "Sum". Without arguments the name is
        /// sent as it is, and a name that starts with "(" is never trimmed because the test is &gt;
        /// 0.
        /// </summary>
        private static string GetMethodName(RequestParams requestParams)
        {
            string methodName = requestParams.Method.Name;
            if (requestParams.Method.Params.Count > 0)
            {
                int bracketPos = methodName.IndexOf('(');
                if (bracketPos > 0)
                {
                    methodName = methodName.Substring(0, bracketPos);
                }
            }
            return methodName;
        }

        private static void IncRequestsCount()
        {
            // Interlocked keeps the shared counter exact when many instances, or their workers,
            // execute at once.
            Interlocked.Increment(ref requestCount);
        }

        /// <summary>
        /// Used by the public entry points and by the HttpRequest and HttpResponse getters, where a
        /// running worker must also count as busy.
        /// </summary>
        private void CheckBusy()
        {
            if (IsBusy)
            {
                throw new Exception("Компонент занят. Идет выполнение запроса.");
            }
        }

        /// <summary>
        /// Used only by Execute, which must ignore the worker's flag because it runs inside that
        /// worker.
        /// </summary>
        private void CheckInternalBusy()
        {
            if (fIsBusy)
            {
                throw new Exception("Компонент занят. Идет выполнение запроса.");
            }
        }

        /// <summary>
        /// A single file, stream or FileInfo parameter becomes one part named after its parameter
        /// key. Directory parameters become parts named "file0", "file1" and so on, with the index
        /// restarting for each directory parameter, so two directory parameters both produce a
        /// "file0". UploadingFile objects found in the parameters are reused, and their Name is
        /// changed in place.
        /// </summary>
        private void ExtractUploadingFiles(RequestParams requestParams)
        {
            Dictionary<string, object> filesUploadParams = FilterFilesUploadParams(requestParams.Method);

            UploadingFile file;
            DirectoryInfo dirInfo;
            int fileIndex;
            foreach (KeyValuePair<string, object> pair in filesUploadParams)
            {
                file = null;
                if (pair.Value.IsTypeOf<UploadingFile>())
                {
                    file = (UploadingFile)pair.Value;
                    file.Name = pair.Key;
                    UploadingFiles.Add(file);
                }
                else if (pair.Value.IsTypeOf<Stream>())
                {
                    // A raw stream is wrapped with null as its second constructor argument.
                    file = new UploadingFile((Stream)pair.Value, null);
                    file.Name = pair.Key;
                    UploadingFiles.Add(file);
                }
                else if (pair.Value.IsTypeOf<FileInfo>())
                {
                    file = new UploadingFile((FileInfo)pair.Value);
                    file.Name = pair.Key;
                    UploadingFiles.Add(file);
                }
                else if (pair.Value.IsTypeOf<DirectoryInfo>())
                {
                    dirInfo = (DirectoryInfo)pair.Value;
                    fileIndex = 0;
                    // GetFiles lists only the directory's top-level files; subdirectories are not
                    // included.
                    foreach (FileInfo fileInfo in dirInfo.GetFiles())
                    {
                        file = new UploadingFile(fileInfo);
                        file.Name = "file" + fileIndex;
                        UploadingFiles.Add(file);
                        fileIndex++;
                    }
                }
                else if (pair.Value.IsTypeOf<UploadingDirectory>())
                {
                    fileIndex = 0;
                    foreach (UploadingFile fileInfo in ((UploadingDirectory)pair.Value).Files)
                    {
                        file = fileInfo;
                        file.Name = "file" + fileIndex;
                        UploadingFiles.Add(file);
                        fileIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the parameters that FilterFilesUploadParams leaves out, so each parameter goes
        /// either inline in the URL or into the multipart body, never both.
        /// </summary>
        private static Dictionary<string, object> GetRequestMethodParams(ExecutionMethod requestMethod, out List<string> paramTypes)
        {
            Dictionary<string, object> paramsData = new Dictionary<string, object>();
            paramTypes = new List<string>();

            foreach (KeyValuePair<string, object> pair in requestMethod.Params)
            {
                if (!pair.Value.IsTypeOf<UploadingFile>()
                        && !pair.Value.IsTypeOf<UploadingDirectory>()
                        && !pair.Value.IsTypeOf<Stream>()
                        && !pair.Value.IsTypeOf<FileInfo>()
                        && !pair.Value.IsTypeOf<DirectoryInfo>())
                {
                    paramsData.Add(pair.Key, pair.Value);
                }
            }
            return paramsData;
        }

        /// <summary>
        /// The five file-like types tested here must stay the same as those in
        /// GetRequestMethodParams and ExtractUploadingFiles, or a parameter could be dropped or
        /// sent twice.
        /// </summary>
        private static Dictionary<string, object> FilterFilesUploadParams(ExecutionMethod requestMethod)
        {
            Dictionary<string, object> filesUploadParams = new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> pair in requestMethod.Params)
            {
                if (pair.Value.IsTypeOf<UploadingFile>()
                    || pair.Value.IsTypeOf<UploadingDirectory>()
                    || pair.Value.IsTypeOf<Stream>()
                    || pair.Value.IsTypeOf<FileInfo>()
                    || pair.Value.IsTypeOf<DirectoryInfo>())
                {
                    filesUploadParams.Add(pair.Key, pair.Value);
                }
            }
            return filesUploadParams;
        }

        /// <summary>
        /// Takes the same monitor as the event accessors. The disposed flag makes repeated calls do
        /// nothing, and managed objects are touched only when disposing is true. The handlers are
        /// cleared before the abort, so the completion of an aborted async run reaches no
        /// subscriber.
        /// </summary>
        protected virtual void Dispose(bool disposing, bool immediately)
        {
            lock (this)
            {
                if (disposed)
                {
                    return;
                }
                if (disposing)
                {
                    // Освобождаем управляемые ресурсы
                    Service = null;
                    sendedHandler = null;
                    sendProgressHandler = null;
                    receiveProgressHandler = null;
                    completedHandler = null;
                    AbortRequest();
                    if (bgWorker != null)
                    {
                        bgWorker.Dispose();
                    }
                    if (fHttpResponse != null)
                    {
                        fHttpResponse.Close();
                    }
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Suppressing finalization after a full dispose keeps the finalizer from running the
        /// cleanup a second time.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true, false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes disposing false, so it touches no managed objects, which may
        /// already have been finalized, and only marks the instance disposed.
        /// </summary>
        ~Request()
        {
            Dispose(false, false);
        }
    }
}
