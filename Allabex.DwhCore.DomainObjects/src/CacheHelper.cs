/*
 * Looks up GUIDs for a link value through the scalar SQL functions dbo.GetClassificatorGUID and
 * dbo.GetDataSourceGUID. Each argument-based method takes Arguments[0] as text and delegates to
 * its ByLink counterpart. Both ByLink methods share ExecuteLinkQuery for the parameterised call.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Allabex.DwhCore.Data;

namespace Allabex.DwhCore.DomainObjects
{
    public class CacheHelper
    {
        /// <summary>
        /// Arguments[0] must be non-null, because ToString is called on it directly.
        /// </summary>
        public string GetClassificatorGuid(CommandArguments arguments)
        {
            string link = arguments.Arguments[0].ToString();

            return GetClassificatorGuidByLink(arguments, link);
        }

        /// <summary>
        /// Returns the single scalar from row 0, column 0. A SQL NULL result comes back as an empty
        /// string, since DBNull.ToString() returns String.Empty.
        /// </summary>
        public string GetClassificatorGuidByLink(CommandArguments arguments, string link)
        {
            const string query = "select dbo.GetClassificatorGUID (@link)";
            DataSet dataSet = ExecuteLinkQuery(arguments, query, link);
            return dataSet.Tables[0].Rows[0][0].ToString();
        }

        public string GetDataSourceGuid(CommandArguments arguments)
        {
            string link = arguments.Arguments[0].ToString();

            return GetDataSourceGuidByLink(arguments, link);
        }

        /// <summary>
        /// Same shape as GetClassificatorGuidByLink, but calls dbo.GetDataSourceGUID. A NULL result
        /// likewise becomes an empty string.
        /// </summary>
        public string GetDataSourceGuidByLink(CommandArguments arguments, string link)
        {
            const string query = "select dbo.GetDataSourceGUID (@link)";
            DataSet dataSet = ExecuteLinkQuery(arguments, query, link);
            return dataSet.Tables[0].Rows[0][0].ToString();
        }

        private static DataSet ExecuteLinkQuery(CommandArguments arguments, string query, string link)
        {
            using (SqlConnection connection = new SqlConnection(arguments.ConnectionString))
            using (SqlCommand command = new SqlCommand(query, connection))
            {
                command.CommandTimeout = arguments.CommandTimeout;
                command.Parameters.AddWithValue("@link", (object)link ?? DBNull.Value);
                DataSet dataSet = new DataSet();
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(dataSet);
                }
                return dataSet;
            }
        }
    }
}
