/*
 * Describes one executed SQL command for a query event. Server, database, user and application are
 * not stored separately but read from its SQL Server connection string. The constructor parses the
 * string once into a builder, and each overridden property reads from that builder when asked.
 */
namespace Allabex.DwhCore.Data
{
    #region Using

    using System.Data.SqlClient;

    #endregion

    /// <summary>
    /// Аргументы события "выполнение запроса".
    /// </summary>
    public class SqlQueryEventArgs : BaseQueryEventArgs
    {
        #region Private fields

        /// <summary>
        /// Строитель подключения.
        /// </summary>
        private readonly SqlConnectionStringBuilder m_cstrBuilder;

        #endregion

        #region Constructors

        /// <summary>
        /// Инициализирует экземпляр класса <see cref="SqlQueryEventArgs"/>.
        /// </summary>
        /// <param name="title">Название.</param>
        /// <param name="connectionString">Строка подключения.</param>
        /// <param name="commandText">Текст команды.</param>
        public SqlQueryEventArgs(string title, string connectionString, string commandText)
            : base(title, connectionString, commandText)
        {
            // Parsing happens here, after the base constructor has already run, so a malformed
            // connection string throws from this constructor. Keywords the string omits come back
            // from the builder as empty strings.
            m_cstrBuilder = new SqlConnectionStringBuilder(connectionString);
        }

        #endregion

        #region Override members

        /// <summary>
        /// Приложение.
        /// </summary>
        public override string AppName
        {
            get { return m_cstrBuilder.ApplicationName; }
        }

        /// <summary>
        /// Пользователь.
        /// </summary>
        public override string UserName
        {
            // Only an explicit User ID keyword fills this, so a connection using integrated
            // security yields an empty string here.
            get { return m_cstrBuilder.UserID; }
        }

        /// <summary>
        /// Сервер.
        /// </summary>
        public override string Server
        {
            get { return m_cstrBuilder.DataSource; }
        }

        /// <summary>
        /// База данных.
        /// </summary>
        public override string DataBase
        {
            get { return m_cstrBuilder.InitialCatalog; }
        }

        #endregion
    }
}
