/*
 * Caches a Json object under its own string value as the key. It then attempts to open the
 * DevMSSQL connection, ignoring any failure, and returns the key.
 */
namespace Fest.Asp {
    using System;
    using Allabex.DwhCore.Logging;

    public class AppService : Allabex.ASP.Services.BaseService {
        public override string CacheInsert(Allabex.ASP.Json json) {
            try {
                string guid = json.AsString;
                this.Cache.Insert(guid, json);

                try {
                    string connectionString = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["DevMSSQL"].ConnectionString;
                    using (System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(connectionString))
                        cn.Open();
                }
                catch {}
                
                return guid;
            }
            catch (Exception ex) {
                // Only cache failures reach here, because the connection attempt swallows its own
                // errors.
                throw new Exception("Ошибка при добавлении объекта в кэш.", ex);
            }
        }
    }
}
