/*
 * Runs one HTTP request through a fixed pipeline that either hands it to a hosted application or
 * calls a method chosen by name on a .NET type and writes that method's result back.
 * ProcessRequestInternal reads flags, client type, compression, HTTP verb, data format and path
 * info from the request into the per-thread ExecutionContext. It then resolves the target type,
 * its argument list and the matching MethodInfo, and invokes it. Each step records
 * Context.CurrentStep, and exceptions are stored with Context.RegisterError instead of being
 * thrown. The two entry points check Context.Error afterwards and either write an error reply or
 * serialize the result. Output can be gzip-compressed, split into byte ranges, or streamed in
 * ResponseBufferSize chunks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Web.SessionState;
using Allabex.ASP.Core;
using Allabex.ASP.Core.Compression;
using Allabex.ASP.Core.Extensions;
using Allabex.ASP.Core.Runtime;
using Allabex.ASP.Hosting;
using Allabex.ASP.IO;
using Allabex.ASP.Logging;
using Allabex.ASP.Mime;
using Allabex.ASP.Serialization;
using Allabex.ASP.Server.Internal;

namespace Allabex.ASP.Server
{
	public abstract class AppServiceHandler : IHttpHandler, IAsyncRequestHandler, IAsyncResult
	{

		#region Поля

		/// <summary>
		/// Chunk size in bytes for every streamed copy to the response, in both
		/// SendStreamToResponse and SendRangeToResponse.
		/// </summary>
		protected int ResponseBufferSize = 4096;
		/// <summary>
		/// Size threshold for compression. A JSON text, zipped binary payload or seekable stream
		/// shorter than 5120 is sent uncompressed even when the client accepts gzip.
		/// </summary>
		protected int MinZipDataLength = 5120;

		/// <summary>
		/// Static registry shared by every handler instance and every request. RegisterModule fills
		/// it, and ConstructExecuteMethodType consults it through FindModuleByAlias when a type
		/// name cannot be resolved directly.
		/// </summary>
		private static CodeModuleCollection fCodeModules = new CodeModuleCollection();

		/// <summary>
		/// These four fields back the explicit IAsyncResult members. Only fCompletedSynchronously
		/// and fCompleted are assigned in this class.
		/// </summary>
		private object fAsyncState;
		private WaitHandle fAsyncWaitHandle;
		private bool fCompletedSynchronously;
		private bool fCompleted;

		#endregion


		#region Свойства

		/// <summary>
		/// Returning false makes ASP.NET create a new handler for each request, so the instance
		/// fields such as fCompleted and IsAsync only ever describe one request.
		/// </summary>
		bool IHttpHandler.IsReusable// Other requests can use the same instance
		{
			get { return false; }
		}

		// Async Http Handler reqired public properties:
		object IAsyncResult.AsyncState
		{
			get { return fAsyncState; }
		}
		System.Threading.WaitHandle IAsyncResult.AsyncWaitHandle
		{
			get { return fAsyncWaitHandle; }
		}
		bool IAsyncResult.CompletedSynchronously
		{
			get { return fCompletedSynchronously; }
		}
		bool IAsyncResult.IsCompleted
		{
			get { return fCompleted; }
		}

		public ExecutionContext Context
		{
			// All request state lives in ExecutionContext.Current, which the constructor call at
			// the start of ProcessRequestInternal establishes. Every property below is therefore
			// valid only after that call.
			get { return ExecutionContext.Current; }
		}

		public RequestContext RequestContext
		{
			get { return Context.RequestContext; }
		}

		public ResponseContext ResponseContext
		{
			get { return Context.ResponseContext; }
		}

		/// <summary>
		/// Set by the entry point before the pipeline runs: true for ProcessRequestAsync and false
		/// for IHttpHandler.ProcessRequest.
		/// </summary>
		public bool IsAsync { get; private set; }


		public HttpContext HttpContext
		{
			get { return Context.HttpContext; }
		}

		public HttpSessionState HttpSession
		{
			get { return HttpContext.Session; }
		}

		public HttpRequest HttpRequest
		{
			get { return HttpContext.Request; }
		}

		public HttpResponse HttpResponse
		{
			get { return HttpContext.Response; }
		}

		public HttpApplicationState HttpApplication
		{
			get { return HttpContext.Application; }
		}

		public System.Web.Caching.Cache Cache
		{
			get { return HttpContext.Cache; }
		}

		public HttpServerUtility Server
		{
			get { return HttpContext.Server; }
		}

		public HttpFileCollection HttpFiles
		{
			get { return HttpRequest.Files; }
		}

		public NameValueCollection HttpForm
		{
			get { return HttpRequest.Form; }
		}


		/// <summary>
		/// Exposes the static module list, so modules registered here are visible to all subclasses
		/// and requests.
		/// </summary>
		public static CodeModuleCollection RegisteredModules
		{
			get { return fCodeModules; }
		}

		#endregion


		#region Методы

		/// <summary>
		/// Subclasses build the session for the request. A null result is allowed and later makes
		/// CheckExecuteMethodSecurity decide whether the call may run.
		/// </summary>
		protected abstract ServerSession AllocRegisteredSession(HttpRequest request);

		protected abstract void CheckSession(ServerSession session);

		/// <summary>
		/// Pipeline order matters: data format, zip flag and HTTP verb must be known before the
		/// method info is extracted, and the type must be resolved before FindExecuteMethod can
		/// search it. No exception escapes this method, because the catch stores it in the context
		/// for the caller to report.
		/// </summary>
		private void ProcessRequestInternal(HttpContext httpContext)
		{
			// 1) определяем контекст запроса для текущего исполняемого потока,
			//    тем самым связывая контекст с контекстом системы хостинга:
			new ExecutionContext(httpContext);

			// CurrentStep is updated before each stage so that OnProcessRequestError can put the
			// failing stage name into the response status description.
			Context.CurrentStep = ProcessRequestStep.BeginProcessRequest;

			try
			{
				// 2) проверяем наличие зарезервированных параметров запроса:
				Context.CurrentStep = ProcessRequestStep.ExtractTestDebug;
				ExtractTestDebug(Context.HttpRequest);

				// 3) опредялем тип клиента, представленного пользовательским агентом:
				Context.CurrentStep = ProcessRequestStep.ExtractClientType;
				ExtractClientType(Context.HttpRequest);

				// 4) определяем режим обработки данных запроса/ответа: сжатые данные или не обработанные:
				Context.CurrentStep = ProcessRequestStep.ExtractZip;
				ExtractZip(Context.HttpRequest);

				// 5) определяем протокол http - GET или POST:
				Context.CurrentStep = ProcessRequestStep.ExtractHttpMethod;
				ExtractHttpMethod(Context.HttpRequest);

				// 6) определяем формат входных данных, если их нет, будет взят формат данных по умолчанию:
				// обработка запроса без указания формата в строке параметров идентична DataFormat.Json
				Context.CurrentStep = ProcessRequestStep.ExtractDataFormat;
				ExtractDataFormat(Context.HttpRequest);

				// 7) извлекаем информацию о приложении, которое запускает сборку Application.Server для загрузки
				// сборок из своей рабочей директории
				Context.CurrentStep = ProcessRequestStep.ExtractAppInfo;
				// A non-empty first path segment after the handler path switches the request to
				// hosted-application mode, and the method-call pipeline below is skipped.
				bool isAppRequest = ExtractAppInfo(Context.HttpRequest);

				if (isAppRequest)
				{
					// 8a) запускаем сборку роутера на новом AppDomain
					Context.CurrentStep = ProcessRequestStep.RunApp;
					RunApp(httpContext);
				}

				else
				{
					// 8b) простой режим выполнения своих "страшних секретов":

					// 9)  проверяем запрос
					Context.CurrentStep = ProcessRequestStep.CheckExecuteRequest;
					// A false result means a reply has already been written (the HTML description
					// page). fCompleted then stays false and no method result is sent.
					if (CheckRequest(Context.HttpRequest))
					{
						// 10) читаем данные запроса
						Context.CurrentStep = ProcessRequestStep.AllocRegisteredSession;
						Context.Session = AllocRegisteredSession(Context.HttpRequest);

						Context.CurrentStep = ProcessRequestStep.CheckSession;
						CheckSession(Context.Session);

						// 11) определяем тип выполняемого метода и его параметры
						Context.CurrentStep = ProcessRequestStep.ExtractQueryParams;
						ExtractQueryParams(Context.HttpRequest);

						Context.CurrentStep = ProcessRequestStep.ExtractExecutionMethod;
						ExtractRequestMethodInfo(Context.HttpRequest, Context.RequestContext.DataFormat, Context.MethodParamsZip);

						Context.CurrentStep = ProcessRequestStep.ConstructExecuteType;
						ConstructExecuteMethodType(Context.ExecutionMethod);

						Context.CurrentStep = ProcessRequestStep.DefineExecuteMethodParams;
						DefineExecuteMethodParams(Context.ExecutionMethod);

						// 12) поиск метода
						Context.CurrentStep = ProcessRequestStep.FindExecuteMethod;
						FindExecuteMethod(Context.ExecutionMethod.Name, Context.MethodType,
											Context.MethodParams,
											Context.MethodParamsTypes);

						// 13) проверка возможности выполнения метода
						Context.CurrentStep = ProcessRequestStep.CheckExecuteMethodSecurity;
						Context.HasMethodExecuteRights = CheckExecuteMethodSecurity(Context.MethodInfo);

						// The call is refused only when there is no session and the security check
						// fails. With a session present, execution goes ahead regardless of
						// HasMethodExecuteRights.
						if (Context.Session == null && !Context.HasMethodExecuteRights)
							throw new Exception(string.Format("Выполнение метода \"{0}\" класса \"{1}\" заблокировано.",
																Context.MethodInfo,
																Context.MethodType.AssemblyQualifiedName));

						// 14) выполняем метод
						Context.CurrentStep = ProcessRequestStep.Execute;
						ExecuteMethod(Context.MethodTypeInstance,
							Context.MethodInfo,
							Context.MethodParams);

						// Only this path marks the handler completed, which is what makes the
						// entry points call SendExecuteResult. Application runs and the
						// description page leave it false.
						fCompleted = true;
					}
				}
			}

			catch (Exception ex)
			{
				// The error is kept, not rethrown, and the entry points pass it to
				// OnProcessRequestError.
				Context.RegisterError(ex);
			}
		}

		protected virtual string GetRequestContentType(HttpRequest request)
		{
			// Keeps only the media type before any parameters. For example, "Application/JSON;
			// charset=utf-8" becomes "application/json".
			string[] contentType = request.ContentType.Split(';');

			if (contentType.Length >= 1)
				return contentType[0].ToLower();

			throw new Exception(string.Format("Неизвестный тип содержимого (Content-Type: {0}) во входящем запросе.",
				request.ContentType));
		}

		protected virtual void ExtractTestDebug(HttpRequest request)
		{
			string debugQueryParam = (request.QueryString[RequestParamsNames.DEBUG] ?? "").ToLower();

			// The flag turns on for the values on, yes, 1 or true in any letter case, or when the
			// parameter name appears in RequestContext.NullQueryParams.
			Context.Debug = debugQueryParam == "on" || debugQueryParam == "yes" || debugQueryParam == "1" || debugQueryParam == "true" ||
				RequestContext.NullQueryParams.Contains(RequestParamsNames.DEBUG, StringComparer.InvariantCultureIgnoreCase);

			string testQueryParam = (request.QueryString[RequestParamsNames.TEST] ?? "").ToLower();

			Context.Test = testQueryParam == "on" || testQueryParam == "yes" || testQueryParam == "1" || testQueryParam == "true" ||
				RequestContext.NullQueryParams.Contains(RequestParamsNames.TEST, StringComparer.InvariantCultureIgnoreCase);
		}

		protected virtual void ExtractClientType(HttpRequest request)
		{
			// An exact, case-insensitive match of the whole User-Agent string against the two
			// known agent names picks a non-web client. Any other agent counts as Web, which
			// changes CheckRequest and stream compression behaviour.
			if (request.UserAgent.Equals(UserAgent.DotNET.Name, StringComparison.InvariantCultureIgnoreCase))
				Context.ClientType = UserAgent.DotNET.Type;

			else if (request.UserAgent.Equals(UserAgent.Java.Name, StringComparison.InvariantCultureIgnoreCase))
				Context.ClientType = UserAgent.Java.Type;

			else
				Context.ClientType = ClientPlatformType.Web;
		}

		protected virtual void ExtractZip(HttpRequest request)
		{
			// определяем, были ли данные запроса клиентом запакованы и нужно ли упаковывать данные ответа
			string methodParamsZip = (request.QueryString[RequestParamsNames.ZIP] ?? "").ToLower();
			// This flag describes the incoming method parameters: true means they arrive
			// compressed and must be unzipped during extraction.
			Context.MethodParamsZip = methodParamsZip == "on" || methodParamsZip == "yes" || methodParamsZip == "1" ||
									methodParamsZip == "true" ||
										RequestContext.NullQueryParams.Contains(RequestParamsNames.ZIP,
																				StringComparer.InvariantCultureIgnoreCase);

			// Response compression is decided separately from the Accept-Encoding header.
			string methodResultZip = (request.Headers["Accept-Encoding"] ?? "").ToLower();
			if (string.IsNullOrEmpty(methodResultZip) == false)
			{
				var encodings = methodResultZip.Split(',');
				// Tokens are compared without trimming. In "gzip, deflate" the first token
				// matches, but in "deflate, gzip" the second token is " gzip" and does not. When
				// the header is absent, ResponseContext.Zip is left at its prior value.
				ResponseContext.Zip = encodings.Any(s => s == "gzip");
			}
		}

		protected virtual void ExtractHttpMethod(HttpRequest request)
		{
			string[] supportedHttpMethod = { "GET", "POST" };

			// Only GET and POST pass, in any letter case. Context.HttpMethod keeps the request's
			// own spelling, and later code compares it with "GET" and "POST" exactly.
			if (supportedHttpMethod.Contains(request.HttpMethod, StringComparer.InvariantCultureIgnoreCase))
				Context.HttpMethod = request.HttpMethod;

			else
				throw new Exception(string.Format("Указанный Http метод - {0}, не обрабатывается.",
					request.HttpMethod));
		}

		protected virtual void ExtractDataFormat(HttpRequest request)
		{
			// An absent or empty format parameter falls back to Json. Any other value must name a
			// DataFormat member, ignoring case.
			string dataFormat = request.QueryString[RequestParamsNames.FORMAT] ?? "";

			try
			{
				if (string.IsNullOrEmpty(dataFormat) == false)
					RequestContext.DataFormat = (DataFormat)Enum.Parse(typeof(DataFormat), dataFormat, true);

				else
					RequestContext.DataFormat = DataFormat.Json;
			}

			catch (Exception ex)
			{
				string message = "Ошибка при извлечении формата входных данных." + Environment.NewLine +
					string.Format("Указанный формат \"{0}\" не распознан.", dataFormat);

				throw new Exception(message, ex);
			}
		}

		protected virtual bool CheckRequest(HttpRequest request)
		{
			// A request with no query parameters at all is treated as a request for the help page
			// when it comes from a browser, and as an error for the .NET and Java clients.
			if (request.QueryString.Count == 0)
			{
				// если в запросе нулевое количество параметров, веб-клиенту отдаётся страница с описанием
				if (Context.ClientType == ClientPlatformType.Web)
				{
					HttpResponse.Write(AppServerPage.GenerateHtml());
					return false;
				}

				else
					throw new Exception("Отсутствуют параметры запроса.");
			}

			return true;
		}

		protected virtual bool ExtractAppInfo(HttpRequest request)
		{
			bool appInfo = false;

			if (string.IsNullOrEmpty(request.PathInfo) == false)
			{
				// Empty segments are dropped, so "/App/" and "App" yield the same first segment.
				string[] path = request.PathInfo.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				if (path.Length >= 1)
				{
					string appName = path[0];
					// The split uses the last delimiter. A delimiter at position 0 (delimiterPos
					// == 0) leaves the whole segment as the name and no version.
					int delimiterPos = appName.LastIndexOf(AppHostingConstants.APPNAMEVERSION_DELIMITER);
					if (delimiterPos > 0)
					{
						Context.AppName = appName.Substring(0, delimiterPos);
						Context.AppVersion = appName.Substring(delimiterPos + 1);
					}

					else
						Context.AppName = appName;

					appInfo = true;
				}
			}

			return appInfo;
		}

		/// <summary>
		/// Запускает/возобновляет запрашиваемое приложение в новом исполняемом потоке.
		/// </summary>
		protected virtual void RunApp(HttpContext httpContext)
		{
			string appName = Context.AppName;
			string appVersion = Context.AppVersion;

			// An existing application is started or resumed through AppManager and receives a copy
			// of the HTTP request. A missing application produces an error naming the requested
			// version, if one was given.
			if (AppManager.AppExists(appName, appVersion))
			{
				try
				{
					AppHost appHost = AppManager.RunApp(appName, appVersion);

					// HttpRequestProcessor хранит в себе данные http запроса
					// для передачи на сторону запускаемого приложения.

					var appRequest = new HttpRequestProcessor(httpContext);
					// From here the hosted application produces the response, so this handler
					// writes nothing more for the request.
					appHost.ProcessRequest(appRequest);
				}

				catch (Exception ex)
				{
					string message = string.Format("Ошибка при запуске приложения \"{0}\"", appName);

					// добавляем в сообщение информацию об используемой версии загружаемоего приложения
					if (string.IsNullOrEmpty(appVersion) == false)
						message += string.Format(" версии {{{0}}}", appVersion);

					// Any failure while starting or forwarding is wrapped with a hint naming the
					// server assembly's manifest module, so the message identifies which assembly
					// file the server is running.
					message += ". " + string.Format("Вероятная причина: расхождение версий сборки " +
						"\"{0}\" сервера и запускаемого приложения.",
						typeof(AppHost).Assembly.ManifestModule.Name);

					throw new Exception(message, ex);
				}
			}

			else
			{
				string message = string.Format("Приложение \"{0}\"", appName);

				// добавляем в сообщение информацию об используемой версии запрашиваемого приложения
				if (string.IsNullOrEmpty(appVersion) == false)
					message += string.Format(" версии {{{0}}}", appVersion);

				message += " не найдено.";

				throw new Exception(message);
			}
		}

		protected virtual void ExtractQueryParams(HttpRequest request)
		{
			try
			{
				var formItems = new Dictionary<string, string>();

				// Keys can be null for query items without "=", and these are skipped. Keys in a
				// NameValueCollection are unique, so Add never meets a duplicate here.
				foreach (string key in request.QueryString.Keys)
				{
					if (string.IsNullOrEmpty(key) == false)
						formItems.Add(key, request.QueryString[key]);
				}

				// Reserved control parameters are removed so that only real arguments remain in
				// QueryParams.
				formItems.Remove(RequestParamsNames.SESSION);
				formItems.Remove(RequestParamsNames.FORMAT);
				formItems.Remove(RequestParamsNames.ZIP);
				formItems.Remove(RequestParamsNames.DEBUG);
				formItems.Remove(RequestParamsNames.TEST);

				// On GET, the class and method names travel in the query string and are removed
				// too. On POST they stay, because the target comes from the body.
				if (Context.HttpMethod == "GET")
				{
					formItems.Remove(RequestParamsNames.CLASS);
					formItems.Remove(RequestParamsNames.METHOD);
				}

				var paramsCollection = new NameValueCollection();

				foreach (var item in formItems)
					paramsCollection.Add(item.Key, item.Value);

				RequestContext.QueryParams = paramsCollection;
			}

			catch (Exception ex)
			{
				throw new Exception("Ошибка при извлечении параметров запроса.", ex);
			}
		}

		protected virtual void ExtractRequestMethodInfo(HttpRequest request, DataFormat dataFormat, bool methodParamsZip)
		{
			try
			{
				var requestMethod = new ExecutionMethod();

				switch (Context.HttpMethod)
				{
					#region GET

					case "GET":
						// With GET, all information about the target comes from the query string.
						requestMethod = ExtractGetRequestMethodInfo(request, dataFormat, methodParamsZip);
						break;

					#endregion


					#region POST

					case "POST":
						// случай когда запрос - загрузка файла, форма содержит файлы
						if (Context.HttpFiles.Count > 0)
						{
							// извлекаем данные из QueryParams, так как всегда простые типы (string)
							requestMethod = ExtractGetRequestMethodInfo(request, dataFormat, methodParamsZip);
							if (Context.HttpFiles.Count == 1)
								requestMethod.Params.Add("HttpPostedFile", Context.HttpFiles[0]);

							else // Context.HttpFiles.Count > 1
								requestMethod.Params.Add("HttpFileCollection", Context.HttpFiles);
						}

						// обработка остальных запросов POST
						// случай когда данные запроса представлены в виде последовательности байтов
						else if (request.ContentLength > 0)
						{
							// Without files, a non-empty body holds a serialized ExecutionMethod
							// in the chosen format, unzipped first when MethodParamsZip is set. A
							// POST with neither files nor body keeps the empty ExecutionMethod
							// created above.
							switch (dataFormat)
							{
								case DataFormat.Json:
									if (methodParamsZip)
										requestMethod = Serializer.Json.Unzip<ExecutionMethod>(request.InputStream);

									else
										requestMethod = Serializer.Json.Deserialize<ExecutionMethod>(request.InputStream);

									// отрезаем параметры метода из Name
									int bracketPos = requestMethod.Name.IndexOf('(');
									// A JSON name such as "Save({...})" is cut back to "Save". A
									// bracket at position 0 leaves the name untouched.
									if (bracketPos > 0)
										requestMethod.Name = requestMethod.Name.Substring(0, bracketPos);

									// перестраиваем параметры метода
									var args = new Dictionary<string, object>(requestMethod.Params);
									// The JSON arguments are collapsed into one entry named "Json"
									// that holds the ToJson result of the original dictionary. The
									// target method therefore receives a single argument instead
									// of one per key.
									requestMethod.Params.Clear();
									requestMethod.Params.Add("Json", args.ToJson());
									break;

								case DataFormat.Binary:
									if (methodParamsZip)
										requestMethod = Serializer.Binary.Unzip<ExecutionMethod>(request.InputStream);

									else
										requestMethod = Serializer.Binary.Deserialize<ExecutionMethod>(request.InputStream);

									break;
							}
						}

						break;

					#endregion
				}

				// Stored even when it is empty, and the following steps read
				// Context.ExecutionMethod.
				Context.ExecutionMethod = requestMethod;
			}

			catch (Exception ex)
			{
				throw new Exception("Ошибка при извлечении параметров метода.", ex);
			}
		}

		private ExecutionMethod ExtractGetRequestMethodInfo(HttpRequest request, DataFormat dataFormat, bool methodParamsZip)
		{
			var requestMethod = new ExecutionMethod();

			requestMethod.AssemblyQualifiedName = request.QueryString[RequestParamsNames.CLASS] ?? "";
			// The method text comes from the METHOD parameter. Failing that, it is the first
			// null-valued query item containing both brackets, and otherwise the first null-valued
			// item.
			var methodNameParams = request.QueryString[RequestParamsNames.METHOD] ??
				RequestContext.NullQueryParams.FirstOrDefault(str => str.Contains('(') && str.Contains(')')) ??
				RequestContext.NullQueryParams[0];

			string methodParams = null;

			int paramStartPos = methodNameParams.IndexOf('(');
			int paramEndPos = methodNameParams.LastIndexOf(')');

			// Example: "Sum(abc)" gives paramStartPos 3 and paramEndPos 7. The Name becomes "Sum"
			// and the parameter text becomes "abc". Without both brackets the whole text is the
			// name and no arguments are parsed.
			if (paramStartPos > 0 && paramEndPos > 0)
			{
				methodParams = methodNameParams.Substring(paramStartPos + 1, paramEndPos - (paramStartPos + 1));
				requestMethod.Name = methodNameParams.Substring(0, paramStartPos);
			}

			else
				requestMethod.Name = methodNameParams;

			if (string.IsNullOrEmpty(methodParams) == false)
			{
				IDictionary args = new Dictionary<string, object>();

				switch (dataFormat)
				{
					// JSON arguments are kept as one Json object under the key "Json", matching
					// the single-Json-parameter overloads that FindExecuteMethod looks for.
					case DataFormat.Json:
						Json jsonParam;

						if (methodParamsZip)
							jsonParam = Serializer.Json.Unzip<Json>(methodParams);

						else
							jsonParam = Serializer.Json.Deserialize<Json>(methodParams);

						args.Add("Json", jsonParam);
						break;

					case DataFormat.Binary:
						object[] methodParamsObjects;

						// The binary form is a Base64 string holding an object array, decompressed
						// first when the zip flag is on.
						if (methodParamsZip)
							methodParamsObjects = Serializer.Binary.UnzipBase64String<object[]>(methodParams);

						else
							methodParamsObjects = Serializer.Binary.DeserializeBase64String<object[]>(methodParams);

						// Positional names Param1, Param2 and so on keep the array order, and that
						// order later becomes the argument order for the invocation.
						for (int j = 0; j < methodParamsObjects.Length; j++)
							args.Add(string.Format("Param{0}", j + 1), methodParamsObjects[j]);

						break;
				}

				requestMethod.Params.AddRange(args);
			}

			return requestMethod;
		}

		protected virtual void ConstructExecuteMethodType(ExecutionMethod requestMethod)
		{
			try
			{
				Type methodType;
				object methodTypeInstance = null;

				string assemblyQualifiedName = requestMethod.AssemblyQualifiedName;
				// Without a class name, a dotted method name such as "Reports.Build" is split at
				// the last dot. "Reports" is tried as a type in this handler's assembly, and then
				// as a registered module alias. The name is shortened to "Build" only once one of
				// these succeeds.
				if (string.IsNullOrEmpty(assemblyQualifiedName))
				{
					if (requestMethod.Name.Contains('.'))
					{
						string module = requestMethod.Name.Substring(0, requestMethod.Name.LastIndexOf('.'));

						assemblyQualifiedName = module + ", " + GetType().Assembly.FullName;
						methodType = Type.GetType(assemblyQualifiedName, false, false);

						if (methodType != null)
						{
							requestMethod.Name = requestMethod.Name.Substring(requestMethod.Name.LastIndexOf('.') + 1);

							var ctor = methodType.GetConstructor(Type.EmptyTypes);
							// Only a public parameterless constructor is used. Without one, the
							// instance stays null, which suits only static methods at invocation.
							if (ctor != null) methodTypeInstance = ctor.Invoke(null);
						}

						else
						{
							CodeModule codeModule = FindModuleByAlias(module);
							if (codeModule != null)
							{
								requestMethod.Name = requestMethod.Name.Substring(requestMethod.Name.LastIndexOf('.') + 1);

								methodType = codeModule.Load();
								var ctor = methodType.GetConstructor(Type.EmptyTypes);
								if (ctor != null) methodTypeInstance = ctor.Invoke(null);
							}

							else
								throw new Exception(string.Format("Тип \"{0}\" не найден.", module));
						}
					}

					else
					{
						// A plain name with no class and no dot targets a method on this handler
						// instance itself.
						methodType = GetType();
						methodTypeInstance = this;
					}
				}

				else
				{
					// A given class name is tried in three ways. It is first resolved as written.
					// If that fails and it has no comma, it is resolved again with this handler's
					// assembly appended, and finally it is looked up as a module alias.
					methodType = Type.GetType(assemblyQualifiedName, false, false);

					if (methodType != null)
					{
						var ctor = methodType.GetConstructor(Type.EmptyTypes);
						if (ctor != null) methodTypeInstance = ctor.Invoke(null);
					}

					else
					{
						// A name with a comma already names an assembly, so it is not retried
						// against this handler's assembly or the alias list.
						if (assemblyQualifiedName.Contains(','))
							throw new Exception(string.Format("Тип \"{0}\" не найден.", assemblyQualifiedName));

						assemblyQualifiedName = assemblyQualifiedName + ", " + GetType().Assembly.FullName;
						methodType = Type.GetType(assemblyQualifiedName, false, false);

						if (methodType != null)
						{
							var ctor = methodType.GetConstructor(Type.EmptyTypes);
							if (ctor != null) methodTypeInstance = ctor.Invoke(null);
						}

						else
						{
							// The alias lookup uses the original class text, not the string with
							// the assembly appended.
							CodeModule codeModule = FindModuleByAlias(requestMethod.AssemblyQualifiedName);
							if (codeModule != null)
							{
								methodType = codeModule.Load();
								var ctor = methodType.GetConstructor(Type.EmptyTypes);
								if (ctor != null) methodTypeInstance = ctor.Invoke(null);
							}

							else
								throw new Exception(string.Format("Тип \"{0}\" не найден.", requestMethod.AssemblyQualifiedName));
						}
					}
				}

				Context.MethodType = methodType;
				Context.MethodTypeInstance = methodTypeInstance;
			}

			catch (Exception ex)
			{
				throw new Exception("Ошибка при определении типа вызываемого метода.", ex);
			}
		}

		protected virtual void DefineExecuteMethodParams(ExecutionMethod requestMethod)
		{
			try
			{
				var paramTypes = new List<Type>();
				object[] methodParams = null;

				if (requestMethod.Params.Count > 0)
				{
					// Argument order follows the order of the Params values, and every null
					// argument gets a null entry in the type list. With no arguments, MethodParams
					// stays null while the type array is empty.
					methodParams = requestMethod.Params.Values.ToArray();

					foreach (var param in methodParams)
					{
						if (param == null)
							paramTypes.Add(null);

						else
							paramTypes.Add(param.GetType());
					}
				}

				Context.MethodParamsTypes = paramTypes.ToArray();
				Context.MethodParams = methodParams;
			}

			catch (Exception ex)
			{
				throw new Exception("Ошибка при определении параметров исполняемого метода.", ex);
			}

			try
			{
				// The request's byte-range header is parsed here, and CopyStreamToResponse later
				// uses the result when the method returns a seekable stream.
				RequestContext.Range = RequestRange.Parse(HttpRequest);
			}

			catch (Exception ex)
			{
				throw new Exception("Ошибка при определении запрашиваемого диапазона данных.", ex);
			}
		}

		/// <summary>
		/// Only public methods are searched, instance and static. Overloads are narrowed first by
		/// name, then by argument count, and then by a format-specific rule.
		/// </summary>
		protected void FindExecuteMethod(string methodName, Type methodType, object[] methodParams,
			Type[] methodParamsTypes)
		{
			MethodInfo mi = null;

			try
			{
				// найдём все методы, имена которых совпадают с methodName, для всех этих методов:
				List<MethodInfo> methodsInfo = methodType
					.GetMethods().Where(method => method.Name == methodName).ToList();

				// если нашли один - используем его,
				// если несколько - отфильтруем найденное по параметрам
				if (methodsInfo.Count == 1)
					mi = methodsInfo.Single();

				else if (methodsInfo.Count > 1)
				{
					if (methodParams != null)
					{
						// Example: with Save(), Save(Json) and Save(Json, int) and one argument,
						// only Save(Json) survives the count filter.
						methodsInfo = methodsInfo.Where(method => method.GetParameters().Length == methodParams.Length)
							.ToList();

						// если нашли - используем его,
						// если несколько - найдём, исходя из информации о параметрах:
						if (methodsInfo.Count == 1)
							mi = methodsInfo.Single();

						else if (methodsInfo.Count > 1)
							switch (RequestContext.DataFormat)
							{
								case DataFormat.Json:
									// In Json mode the surviving overload must take exactly one
									// parameter that can receive a Json value. If more than one
									// fits, SingleOrDefault throws and the error is wrapped below.
									mi = methodsInfo.SingleOrDefault(method => method.GetParameters().Length == 1 &&
																		method.GetParameters()[0].ParameterType
																			.IsAssignableFrom(typeof(Json)));
									break;

								case DataFormat.Binary:
									// A null argument has no type for GetMethod to match.
									// Resolution then works only for a single argument whose
									// single-parameter overload is unique, and otherwise fails.
									if (methodParamsTypes.Any(t => t == null))
									{
										if (methodParams.Length == 1)
										{
											methodsInfo = methodsInfo.Where(method => method.GetParameters().Length == 1).ToList();
											if (methodsInfo.Count == 1)
												mi = methodsInfo.Single();
										}

										else
											throw new Exception("Невозможно однозначно определить исполняемый метод.");
									}

									else
										mi = methodType.GetMethod(methodName, methodParamsTypes);

									break;
							}
					}

					else
					{
						// With no arguments, the unique parameterless overload is chosen if there
						// is one.
						mi = methodsInfo.SingleOrDefault(method => method.GetParameters().Length == 0);
					}
				}
			}

			catch (Exception ex)
			{
				string message = string.Format("Ошибка поиска метода \"{0}\" класса \"{1}\".",
					methodName, methodType.AssemblyQualifiedName);

				throw new Exception(message, ex);
			}

			// A null here covers every failed match: no method with that name, no overload with
			// the right count, or an ambiguous Json or Binary filter.
			if (mi != null)
				Context.MethodInfo = mi;

			else
			{
				string message = string.Format("Метод \"{0}\" класса \"{1}\" не найден.",
					methodName, methodType.AssemblyQualifiedName);

				throw new Exception(message);
			}
		}

		protected virtual bool CheckExecuteMethodSecurity(MethodInfo methodInfo)
		{
			// The default allows every method. Subclasses can return false, which blocks the call
			// when no session was allocated.
			return true;
		}

		protected virtual void ExecuteMethod(object methodTypeInstance, MethodInfo methodInfo, object[] methodParams)
		{
			// A module implementing IBean is initialized lazily on its first call. Initialization
			// failures are reported separately from failures of the call itself.
			if (methodTypeInstance is IBean)
			{
				try
				{
					var bean = (IBean)methodTypeInstance;
					if (bean.Initialized == false)
						bean.Initialize();
				}

				catch (Exception ex)
				{
					string message = string.Format("Ошибка при инициализации модуля \"{0}\".",
						methodTypeInstance.GetType().AssemblyQualifiedName);

					throw new Exception(message, ex);
				}
			}

			try
			{
				// The invocation result, possibly null, is kept for SendExecuteResult. Exceptions
				// from the method arrive wrapped by reflection and are wrapped again with the
				// method and type names.
				Context.MethodResult = methodInfo.Invoke(methodTypeInstance, methodParams);
			}

			catch (Exception ex)
			{
				string message = string.Format("Ошибка выполнения метода \"{0}\" класса \"{1}\".",
					methodInfo, (methodTypeInstance?.GetType() ?? methodInfo.DeclaringType).AssemblyQualifiedName);

				throw new Exception(message, ex);
			}
		}

		protected virtual void SendExecuteResult(object methodResult)
		{
			try
			{
				// Nothing is written when the client has gone or the method returns void. Stream
				// results are streamed, and anything else is serialized by the request's data
				// format.
				if (HttpResponse.IsClientConnected && !Context.MethodInfo.ReturnType.Equals(typeof(void)))
				{
					if (methodResult.IsTypeOf<Stream>())
					{
						var stream = (Stream)methodResult;

						// https://tools.ietf.org/html/rfc2616#section-14.5
						// https://tools.ietf.org/html/rfc2616#section-3.12
						if (stream.CanSeek)
							HttpResponse.AppendHeader("Accept-Ranges", "bytes");
						
						switch (RequestContext.DataFormat)
						{
							case DataFormat.Json:
								SendJsonStreamToResponse(stream);
								break;

							case DataFormat.Binary:
								SendBinaryStreamToResponse(stream);
								break;
						}
					}

					else
					{
						switch (RequestContext.DataFormat)
						{
							case DataFormat.Json:
								WriteJsonToResponse(methodResult);
								break;

							case DataFormat.Binary:
								SerializeObjectToResponse(methodResult);
								break;
						}
					}
				}
			}

			catch (Exception ex)
			{
				string message = string.Format("Ошибка при обработке и отправке результатов выполнения метода " +
					"\"{0}\" класса \"{1}\".",
					Context.MethodInfo, Context.MethodType.AssemblyQualifiedName);

				throw new Exception(message, ex);
			}

			finally
			{
				// The result is disposed after sending, so a returned stream or other IDisposable
				// is released by this handler even when sending fails.
				if (methodResult is IDisposable)
					((IDisposable)methodResult).Dispose();
			}
		}

		protected virtual void WritePlainText(string text)
		{
			HttpResponse.ContentType = "text/plain";
			HttpResponse.Write(text);
		}

		protected virtual void WriteHtmlText(string text)
		{
			HttpResponse.ContentType = "text/html";
			HttpResponse.Write(text);
		}

		protected void WriteJsonToResponse(object methodResult)
		{
			// A Json result that carries a raw stream is sent as a stream instead of as text.
			if (methodResult.IsTypeOf<Json>())
			{
				Stream jstream = ((Json)methodResult).RawStream;
				if (jstream != null)
				{
					SendJsonStreamToResponse(jstream);
					return;
				}
			}

			string jdata;
			// An Exception result is wrapped in a ServiceError before serialization, so clients
			// receive the error object form.
			if (methodResult.IsTypeOf<Json>())
				jdata = ((Json)methodResult).RawString;

			else if (methodResult.IsTypeOf<Exception>())
				jdata = Serializer.Json.Serialize(new ServiceError((Exception)methodResult));

			else
				jdata = Serializer.Json.Serialize(methodResult);

			if (Context.ResponseContext.Zip)
			{
				// если строка не пуста и меньше 12 символов, ApacheBench и возможно
				// некоторые другие скрипты определяли запрос как закрытый, поэтому
				// при неконтролируемом переключении между Zip/No Zip режимами
				// сервер может отдать ответ асинхронному запросу в виде сжатых данных.
				// проверку нужно проводить до обработки запроса, но ApacheBench определяет
				// размер запрашиваемого скрипта равным 202 символам, а закрывает сокет
				// ссылаясь длину запрошенных данных равной 46 байт, что приводит к закрытию сокета:) 
				if (jdata.Length >= MinZipDataLength)
				{
					byte[] compressedData = Core.Compression.Zip.Pack(jdata);
					if (HttpResponse.IsClientConnected)
					{
						// при длине ответа меньше MinZipDataLength генерируется исключение
						// бравозабавы из Allabex.ASP.Core.Compression.Zip.cs
						if (compressedData.Length >= MinZipDataLength)
						{
							HttpResponse.ContentType = "application/json";
							HttpResponse.AppendHeader("Content-Encoding", "gzip");

							HttpResponse.OutputStream.WriteData(compressedData);
						}

						else
						{
							WriteJsonTextToResponse(jdata);
						}
					}
				}

				else
				{
					WriteJsonTextToResponse(jdata);
				}
			}

			else
				WriteJsonTextToResponse(jdata);
		}

		private void WriteJsonTextToResponse(string text)
		{
			HttpResponse.ContentType = "application/json";
			HttpResponse.Write(text);
		}

		protected void SendJsonStreamToResponse(Stream stream)
		{
			// в поток уже запакован в случае создания объекта типа MimeStream(file, saveas = false)
			if (stream is GZipStream)
			{
				// An already-gzipped stream is copied as is, and the gzip headers are added only
				// when NeedZip holds for it.
				if (NeedZip(stream))
				{
					HttpResponse.ContentType = "application/x-gzip";
					HttpResponse.AppendHeader("Content-Encoding", "gzip");
				}

				CopyStreamToResponse(stream);
				return;
			}

			// The content type comes from the file extension of a FileStream or MimeStream, with
			// octet-stream as the fallback. A MimeStream marked SaveAsFile and a DownloadStream
			// are sent as attachments with a URL-encoded file name.
			if (stream is FileStream)
			{
				var path = ((FileStream)stream).Name;
				HttpResponse.ContentType = MimeTypes.FindByFileExt(path);

				if (string.IsNullOrEmpty(HttpResponse.ContentType))
					HttpResponse.ContentType = "application/octet-stream";
			}

			else if (stream is MimeStream)
			{
				var mime = (MimeStream)stream;
				if (mime.SaveAsFile)
				{
					HttpResponse.ContentType = "application/octet-stream";
					HttpResponse.AppendHeader("Content-Disposition",
						string.Format("attachment; filename=\"{0}\"", HttpUtility.UrlPathEncode(mime.Name)));
				}

				else
				{
					HttpResponse.ContentType = MimeTypes.FindByFileExt(mime.Name);

					if (string.IsNullOrEmpty(HttpResponse.ContentType))
						HttpResponse.ContentType = "application/octet-stream";
				}
			}

			else if (stream is DownloadStream)
			{
				var download = (DownloadStream)stream;
				HttpResponse.ContentType = "application/octet-stream";
				HttpResponse.AppendHeader("Content-Disposition",
					string.Format("attachment; filename=\"{0}\"", HttpUtility.UrlPathEncode(download.Name)));
			}

			else
				HttpResponse.ContentType = "application/octet-stream";

			// Streams are compressed on the fly only for the .NET and Java clients. Browser
			// clients always get the raw bytes, which keeps range requests possible.
			if (Context.ClientType != ClientPlatformType.Web &&
				NeedZip(stream))
			{
				HttpResponse.ContentType = "application/x-gzip";
				HttpResponse.AppendHeader("Content-Encoding", "gzip");

				ZipStreamToResponse(stream);
			}

			else
				CopyStreamToResponse(stream);
		}

		protected void SerializeObjectToResponse(object methodResult)
		{
			HttpResponse.ContentType = "application/octet-stream";

			if (Context.ResponseContext.Zip)
			{
				// The object is zipped first. If the zipped form is below MinZipDataLength, it is
				// serialized a second time uncompressed and sent without a Content-Encoding
				// header.
				byte[] zipData = Serializer.Binary.Zip(methodResult);
				if (HttpResponse.IsClientConnected)
				{
					if (zipData.Length >= MinZipDataLength)
					{
						HttpResponse.AppendHeader("Content-Encoding", "gzip");
						HttpResponse.OutputStream.WriteData(zipData);
					}

					else
					{
						zipData = Serializer.Binary.Serialize(methodResult);
						HttpResponse.OutputStream.WriteData(zipData);
					}
				}
			}

			else
			{
				byte[] data = Serializer.Binary.Serialize(methodResult);
				HttpResponse.OutputStream.WriteData(data);
			}
		}

		protected void SendBinaryStreamToResponse(Stream stream)
		{
			// Binary streams are compressed for any client type when NeedZip holds, and an
			// existing GZipStream is passed through without recompressing.
			if (NeedZip(stream))
			{
				HttpResponse.ContentType = "application/x-gzip";
				HttpResponse.AppendHeader("Content-Encoding", "gzip");

				if (stream is GZipStream)
					CopyStreamToResponse(stream);

				else
					ZipStreamToResponse(stream);
			}

			else
			{
				HttpResponse.ContentType = "application/octet-stream";
				CopyStreamToResponse(stream);
			}
		}

		private bool NeedZip(Stream stream)
		{
			// All three conditions must hold. For example, a seekable 4000-byte stream is never
			// compressed, because 4000 < 5120, and neither is any non-seekable stream.
			return Context.ResponseContext.Zip && stream.CanSeek && stream.Length >= MinZipDataLength;
		}

		private void CopyStreamToResponse(Stream stream)
		{
			// https://tools.ietf.org/html/rfc2616#section-14.35
			if (RequestContext.Range != null && stream.CanSeek)
			{
				// A range prepared earlier in the context is reused. Otherwise
				// ResponseRange.Create decides whether the requested range applies to this stream,
				// and if it does not, the full stream is sent.
				if (ResponseContext.Range == null)
				{
					if (ResponseRange.Create(Context, stream))
						SendRangeToResponse(stream);

					else
						SendStreamToResponse(stream);
				}

				else
					SendRangeToResponse(stream);
			}

			else
				SendStreamToResponse(stream);
		}

		private void SendStreamToResponse(Stream stream)
		{
			// Content-Length is set only when the stream reports a length, and otherwise the body
			// is sent without it.
			if (stream.HasLength())
				HttpResponse.AppendHeader("Content-Length", stream.Length.ToString());

			byte[] buffer = new byte[ResponseBufferSize];
			int count = 0;

			// Copying stops at end of stream or when the client disconnects. Each chunk is
			// flushed, so large streams are never buffered whole.
			while (HttpResponse.IsClientConnected && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				HttpResponse.OutputStream.Write(buffer, 0, count);
				HttpResponse.Flush();
			}
		}

		private void ZipStreamToResponse(Stream stream)
		{
			if (HttpResponse.IsClientConnected)
			{
				// The whole source is read into memory before compression, and an empty stream
				// writes nothing.
				byte[] data = stream.ToByteArray();

				if (data.Length > 0)
				{
					// leaveOpen is true so that disposing the GZipStream writes the gzip trailer
					// without closing the response stream.
					using (var zip = new GZipStream(HttpResponse.OutputStream, CompressionMode.Compress, true))
					{
						zip.Write(data, 0, data.Length);
					}
				}
			}
		}

		private void SendRangeToResponse(Stream stream)
		{
			// https://tools.ietf.org/html/rfc2616#section-10.2.7

			HttpResponse.StatusCode = 206;
			HttpResponse.AppendHeader("Content-Length", ResponseContext.Range.ContentLength.ToString());
			// The original content type is kept here because the multipart case replaces the
			// response type, and each part header must still name the real type.
			string contentType = HttpResponse.ContentType;

			if (ResponseContext.Range.IsMultipart)
			{
				HttpResponse.AppendHeader("ETag", $"\"{ResponseContext.Range.EntityTag}\"");
				HttpResponse.ContentType = "multipart/byteranges; boundary=" + ResponseRange.Boundary;
			}

			else
			{
				// A single range gets one Content-Range header. For example, bytes 0-499 of a
				// 10000-byte entity gives "bytes 0-499/10000".
				string contentRange = $"bytes {ResponseContext.Range.StartRangeBytes[0]}-{ResponseContext.Range.EndRangeBytes[0]}/{ResponseContext.Range.Length}";
				HttpResponse.AppendHeader("Content-Range", contentRange);
			}

			if (ResponseContext.Range.LastWriteTimeUtc != null &&
				ResponseContext.Range.LastWriteTimeUtc.Value > DateTime.MinValue)
			{
				HttpResponse.AppendHeader("Last-Modified", ResponseContext.Range.LastWriteTimeUtc.Value.ToString("r"));
			}

			for (int i = 0; i < ResponseContext.Range.StartRangeBytes.Length; i++)
			{
				stream.Seek(ResponseContext.Range.StartRangeBytes[i], SeekOrigin.Begin);

				// Range ends are inclusive, so start 0 and end 499 mean 500 bytes to send.
				var leftOver = (int) (ResponseContext.Range.EndRangeBytes[i] - ResponseContext.Range.StartRangeBytes[i] + 1);

				if (ResponseContext.Range.IsMultipart)
				{
					HttpResponse.Output.Write($"--{ResponseRange.Boundary}\r\n");
					HttpResponse.Output.Write($"{HttpHeader.CONTENT_TYPE}: {contentType}\r\n");
					HttpResponse.Output.Write($"{HttpHeader.CONTENT_RANGE}: bytes {ResponseContext.Range.StartRangeBytes[i]}-{ResponseContext.Range.EndRangeBytes[i]}/{ResponseContext.Range.Length}\r\n");
					HttpResponse.Output.Write("\r\n");
				}

				var buffer = new byte[ResponseBufferSize];

				while (HttpResponse.IsClientConnected && leftOver > 0)
				{
					// Each read is capped at the smaller of the buffer size and the bytes
					// remaining. With 500 bytes left and a 4096 buffer, it requests 500.
					int n = stream.Read(buffer, 0, (buffer.Length < leftOver) ? buffer.Length : leftOver);
					leftOver -= n;
					HttpResponse.OutputStream.Write(buffer, 0, n);
					HttpResponse.Flush();
				}

				if (ResponseContext.Range.IsMultipart)
					HttpResponse.Output.Write("\r\n");
			}

			// The closing boundary ends the multipart body after the last part.
			if (ResponseContext.Range.IsMultipart)
				HttpResponse.Output.Write($"--{ResponseRange.Boundary}--\r\n");
		}

		protected virtual void OnProcessRequestError(Exception error)
		{
			try
			{
				Logger.LogError(error);

				// подробности ошибки (test, debug) видны только там, где сайт не скрывает ошибки (customErrors)
				if (Context.Test && !HttpContext.IsCustomErrorEnabled)
				{
					var message = "Ошибка!" + Environment.NewLine + Environment.NewLine;

					message += "".PadRight(110, '=') + Environment.NewLine;
					message += String.Format("Web-сайт     : \"{0}\"", HostingEnvironment.SiteName) + Environment.NewLine;
					message += String.Format("Приложение   : \"{0}\"", HostingEnvironment.ApplicationVirtualPath) + Environment.NewLine;
					message += String.Format("Расположение : \"{0}\"", HostingEnvironment.ApplicationPhysicalPath) + Environment.NewLine;
					message += String.Format("Сборка ядра  : \"{0}\"", AppHostInfo.AssemblyQualifiedName) + Environment.NewLine;
					message += String.Format("Файл ядра    : \"{0}\", версия - {{{1}}}",
						Path.GetFileName(AppHostInfo.FileVersion.FileName),
						AppHostInfo.FileVersion.FileVersion) + Environment.NewLine;
					message += "".PadRight(110, '=') + Environment.NewLine + Environment.NewLine;

					message += error.ToString().Replace(" ---> ", Environment.NewLine);

					WritePlainText(message);
				}

				else if (HttpResponse.StatusCode >= 200 && HttpResponse.StatusCode <= 206)
				{
					// The error is signalled with status 306 and the pipeline step name as the
					// description, so clients can tell which stage failed.
					const int newStatus = 306;
					string newStatusDescription = Context.CurrentStep.ToString();

					HttpResponse.StatusCode = newStatus;
					HttpResponse.StatusDescription = newStatusDescription;

					var serviceError = new ServiceError(error);
					serviceError.StatusCode = newStatus;
					serviceError.StatusDescription = newStatusDescription;

					// The format is read again from the query string because the error may have
					// occurred before ExtractDataFormat ran. Anything other than "binary" in any
					// letter case means Json.
					string dataFormat = HttpRequest.QueryString[RequestParamsNames.FORMAT] ?? "";
					DataFormat dataFormatType = DataFormat.Json;
					if (dataFormat.Equals(DataFormat.Binary.ToString(), StringComparison.CurrentCultureIgnoreCase))
						dataFormatType = DataFormat.Binary;

					// Unless debug mode is on and custom errors are off, the reply is reduced to
					// the message alone, with no stack trace, source or inner exception.
					if (Context.Debug == false || HttpContext.IsCustomErrorEnabled)
					{
						serviceError.FullMessage = serviceError.Message;
						serviceError.StackTrace = "";
						serviceError.FullString = serviceError.Message;
						serviceError.Source = "";
						serviceError.InnerException = null;
					}

					switch (dataFormatType)
					{
						case DataFormat.Json:
							WriteJsonToResponse(serviceError);
							break;

						case DataFormat.Binary:
							SerializeObjectToResponse(serviceError);
							break;
					}
				}
			}

			catch (Exception ex)
			{
				// A failure while reporting is logged and rethrown to ASP.NET, and the finally
				// block still clears the stored error.
				Logger.LogError(ex);
				throw;
			}

			finally
			{
				Context.ClearError();
			}
		}

		/// <summary>
		/// Регистрирует сборку кода в списке разрешённых для выполнения на сервере.
		/// </summary>
		/// <param name="assemblyQualifiedName"></param>
		/// <param name="alias"></param>
		public static void RegisterModule(string assemblyQualifiedName, string alias)
		{
			// A module is rejected if its name or its alias is already present, and the error
			// message names the clashing entry.
			CodeModule codeModule = FindModuleByName(assemblyQualifiedName);
			if (codeModule != null)
				throw new Exception(string.Format("Модуль '{0}' уже зарегистрирован.", codeModule.AssemblyQualifiedName));

			codeModule = FindModuleByAlias(alias);
			if (codeModule != null)
				throw new Exception(string.Format("Модуль '{0}' уже зарегистрирован.", codeModule.Alias));

			codeModule = new CodeModule(assemblyQualifiedName, alias);

			RegisteredModules.Add(codeModule);
		}

		public static CodeModule FindModuleByName(string assemblyQualifiedName)
		{
			// Matching is by prefix, so a shorter name that begins an existing entry counts as
			// found. SingleOrDefault throws when more than one entry matches.
			return RegisteredModules.SingleOrDefault(m => m.AssemblyQualifiedName.StartsWith(assemblyQualifiedName));
		}

		public static CodeModule FindModuleByAlias(string alias)
		{
			// Aliases compare case-insensitively, so "Reports" and "reports" count as the same
			// module.
			return RegisteredModules.SingleOrDefault(
				m => m.Alias.Equals(alias, StringComparison.InvariantCultureIgnoreCase));
		}

		protected AppServiceHandler() { }

		#endregion


		#region Реализация интерфейса IAsyncRequestHandler

		void IHttpHandler.ProcessRequest(HttpContext httpContext)
		{
			try
			{
				IsAsync = false;
				// Runs the pipeline, then reports the stored error or sends the result. The result
				// is sent only when the pipeline reached the execution step without error.
				ProcessRequestInternal(httpContext);
				fCompletedSynchronously = true;

				if (Context.Error != null)
					OnProcessRequestError(Context.Error);

				else if (((IAsyncResult)this).IsCompleted)
				{
					Context.CurrentStep = ProcessRequestStep.SendExecuteResult;
					SendExecuteResult(Context.MethodResult);
				}
			}
			catch (Exception ex)
			{
				// Exceptions from error reporting or result sending are logged here and then
				// passed on to ASP.NET.
				Logger.LogError(ex);
				throw;
			}
		}

		IAsyncResult IAsyncRequestHandler.ProcessRequestAsync(HttpContext httpContext, AsyncCallback callBack)
		{
			IsAsync = true;
			// The pipeline runs to the end on the calling thread before the callback is invoked.
			// The returned IAsyncResult is this handler, with IsCompleted reflecting whether a
			// method was executed.
			ProcessRequestInternal(httpContext);
			fCompletedSynchronously = false;

			if (Context.Error != null)
				OnProcessRequestError(Context.Error);

			else if (((IAsyncResult)this).IsCompleted)
			{
				Context.CurrentStep = ProcessRequestStep.SendExecuteResult;
				SendExecuteResult(Context.MethodResult);
			}

			// The callback is invoked before returning, after the response has already been
			// written.
			callBack(this);

			return this;
		}

		#endregion
	}
}
