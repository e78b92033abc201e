/*
 * Checks a connection string by opening and closing a SQL Server connection. It returns true on
 * success; a SqlException is logged and rethrown, so callers never receive false.
 */
namespace Allabex.DwhCore.Services {
    using System.Data;
    using System.Data.SqlClient;
    using Allabex.DwhCore.Logging;

    public class AuthorizationService {
        public static bool Authorize(string connectionString) {
            try {
                using (IDbConnection cn = new SqlConnection(connectionString)) {
                    cn.Open();
                    cn.Close();

                    return true;
                }
            }
            catch (SqlException ex) {
                Loggers.Main.ErrorFormat("Ошибка авторизации в системе - {0}", ex);
                throw;
            }
        }
    }
}
