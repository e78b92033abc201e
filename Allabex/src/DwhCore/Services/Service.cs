/*
 * Exposes SOAP web methods that check a connection string, run a named command method by
 * reflection, and store a report binary through a stored procedure. Execute decompresses and
 * deserializes the packed argument array and checks its inputs. It then loads the assembly and
 * type, creates an instance through its public parameterless constructor, and calls the method
 * with a CommandArguments built from the request. Any failure in that chain is caught and returned
 * inside a serialized ServiceResult rather than thrown. The exception is a failure to unpack the
 * arguments, which escapes to the caller.
 */
namespace Allabex.DwhCore.Services {
    using System;
    using System.Reflection;
    using System.Web.Services;

    using Allabex.DwhCore.Utils;
    using Allabex.DwhCore.DomainObjects;
    using Allabex.DwhCore.Logging;

    using System.Data;
    using System.Data.SqlClient;


    [WebService(Namespace = "http://allabex.ru/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Service : System.Web.Services.WebService {
        [WebMethod]
        public bool Authorize(string connectionString) {
            return AuthorizationService.Authorize(connectionString);
        }

        [WebMethod]
        public byte [] Execute(string fullAssemblyName, string typeName, string methodName,
                               string connectionString, int commandTimeout, string code,
                               bool doCompression, object  cargs) {
            object[] arguments = null;

			// cargs is expected to be a compressed, serialized object[]. An unpacking failure is
			// thrown to the caller instead of being packed into ServiceResult, because it happens
			// before the main try block.
			if (cargs != null) {
                try {
                    byte[] buffer = KSZipHandler.Decompress(cargs as byte[]);

                    arguments = (ObjectSerializer.Deserialize(buffer, typeof(object [])) as object []);
                }
				catch (Exception ex) {
					throw new Exception("Не удалось разархивировать полученные данные.", ex);
				}
			}
			
			object result  = null;
			bool   isError = false;
			Exception exception = null;
			
			try {
				if (String.IsNullOrEmpty(fullAssemblyName)) {
					Loggers.Main.Error("Некорректное имя сборки.");
					throw new Exception("Некорректно имя сборки.");
				}

				if (String.IsNullOrEmpty(typeName)) {
					Loggers.Main.Error("Некорректное имя типа.");
					throw new Exception("Некорректно имя типа.");
				}

				if (String.IsNullOrEmpty(methodName)) {
					Loggers.Main.Error("Некорректное имя метода.");
					throw new Exception("Некорректно имя метода.");
				}

				if (String.IsNullOrEmpty(connectionString)) {
					Loggers.Main.Error("Не задана строка соединения.");
					throw new Exception("Не задана строка соединения.");
				}

				CommandArguments ca = new CommandArguments();
					
				ca.ConnectionString = connectionString;
				ca.CommandTimeout   = commandTimeout;
				ca.Arguments        = arguments;
				// A null code becomes an empty string, so the command always receives a non-null
				// Code.
				ca.Code             = code ?? "";

				Assembly assembly = null;
				try {
					assembly = Assembly.Load(fullAssemblyName);
				}
				catch (Exception ex) {
					Loggers.Main.ErrorFormat("Ошибка при загрузке сборки [{0}] {1}", fullAssemblyName, ex);
					throw;
				}
				
				Type commandType = null;
				try {
					commandType = assembly.GetType(typeName);
				}
				catch (Exception ex) {
					Loggers.Main.Error("Ошибка при получении типа " + typeName, ex);
					throw;
				}

				// выполняются только методы команд: с единственным параметром CommandArguments
				if (commandType == null || commandType.GetMethod(methodName, new [] {typeof(CommandArguments)}) == null) {
					Loggers.Main.Error("Не найден метод команды " + typeName + "." + methodName);
					throw new Exception("Не найден метод команды " + typeName + "." + methodName);
				}

				object inst = null; 
				try {
					inst = Activator.CreateInstance(commandType);
				}
				catch (Exception ex) {
					Loggers.Main.Error("Ошибка при конструировании типа " + typeName, ex);
					throw;
				}

				MethodInfo method = null;
				try {
					method = commandType.GetMethod(methodName);
				}
				catch (Exception ex) {
					Loggers.Main.Error("Ошибка при получении информации о методе " + methodName, ex);
					throw;
				}

				try {
					// Invoke wraps exceptions thrown inside the command in a
					// TargetInvocationException. They are logged here and rethrown to the outer
					// catch.
					result = method.Invoke(inst, new object [] {ca});
				}
				catch (Exception ex) {
					Loggers.Main.Error("Ошибка при выполнении метода " + methodName, ex);
					throw;
                }
			}
			catch (Exception ex) { 
				exception = ex;
				isError   = true;
			}
			
			ServiceResult serviceResult = new ServiceResult();
			
			serviceResult.e      = exception;
			serviceResult.error = isError;
			serviceResult.result = result;
			
			// The envelope is serialized on success and on failure alike. Compression is applied
			// only when the caller asks for it, so the client must know whether to decompress the
			// reply.
			byte [] bytes = ObjectSerializer.Serialize(serviceResult).ToArray();
			
			if (doCompression) {
				bytes = KSZipHandler.Compress(bytes);
			}
			
			return bytes;
		}
		
		[WebMethod]
		public bool SaveTemplate(string connstr, string verid, string repname, byte[] img) {
			bool result = true;

			using (IDbConnection cn = new SqlConnection(connstr)) {
				SqlCommand cmd = new SqlCommand("LOAD_BIN_REPORT", (SqlConnection)cn);
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.Add("@nVerId", SqlDbType.Int);
					cmd.Parameters.Add("@cReportName", SqlDbType.VarChar, 200);
					// The VarBinary size is taken from the image length, so the whole array is
					// sent.
					cmd.Parameters.Add("@vData", SqlDbType.VarBinary, img.Length);

					cmd.Parameters["@nVerId"].Value      = Int32.Parse(verid);
					cmd.Parameters["@cReportName"].Value = repname;
					cmd.Parameters["@vData"].Value       = img;
					cmd.UpdatedRowSource = UpdateRowSource.None;

				try {
					cn.Open();
					cmd.ExecuteNonQuery();
					result = true;
					cn.Close();

				} catch (Exception ex) {
					Loggers.Main.Error("Ошибка при сохранении отчета Excel ", ex);
					return false;
				}
			}
			return result;
		}
    }
}
