/*
 * Holds process-wide SQL Server connection settings in static fields and builds a connection
 * string from them on each read of Instance. Callers set server, database, timeout and either
 * integrated security or a user name and password first. Instance reads the values current at that
 * moment, so later changes affect only later reads.
 */
using Allabex.ApplicationUpdate;
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Allabex.DwhCore.Data
{
    public static class ConnectionStrings
    {

        static bool m_isNTLM = false;
        static string m_userName = String.Empty;
        static string m_password = String.Empty;
        static string m_appName = Application.ProductName;
        static string m_serverName = String.Empty;
        static string m_databaseName = String.Empty;
        /// <summary>
        /// Kept as text and parsed only when Instance is built.
        /// </summary>
        static string m_connectionTimeout = "0";
        static UserTypeEnum m_userType = UserTypeEnum.NONE;


        public static bool IsNTLM
        {
            get { return m_isNTLM; }
            set { m_isNTLM = value; }
        }

        public static string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }

        public static UserTypeEnum UserType
        {
            get { return m_userType; }
            set { m_userType= value; }
        }

        public static string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        public static string AppName
        {
            get { return m_appName; }
            set { m_appName = value; }
        }

        public static string ServerName
        {
            get { return m_serverName; }
            set { m_serverName = value; }
        }

        public static string DatabaseName
        {
            get { return m_databaseName; }
            set { m_databaseName = value; }
        }

        /// <summary>
        /// Not used when building the connection string.
        /// </summary>
        public static UpdateSourceType DataSourceType { get; set; }

        /// <summary>
        /// Write-only; the value shows up only through Instance.
        /// </summary>
        public static string ConnectionTimeout
        {
            set { m_connectionTimeout = value; }
        }

        public static string Instance
        {
            get
            {
                SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();

                connectionString.ApplicationName = m_appName;
                try
                {
                    // Text that doesn't parse, such as "abc", falls into the catch and becomes 0.
                    // So does a negative number like "-5", because the ConnectTimeout setter
                    // rejects it. In SqlClient, 0 means wait without limit.
                    connectionString.ConnectTimeout = Int32.Parse(m_connectionTimeout);
                }
                catch
                {
                    connectionString.ConnectTimeout = 0;
                }
                connectionString.DataSource = m_serverName;
                connectionString.InitialCatalog = m_databaseName;
                // With integrated security on, the user name and password are left out of the
                // string.
                if (m_isNTLM)
                {
                    connectionString.IntegratedSecurity = m_isNTLM;
                }
                else
                {
                    connectionString.UserID = m_userName;
                    connectionString.Password = m_password;
                }
                return connectionString.ConnectionString;
            }
        }

    }
}
