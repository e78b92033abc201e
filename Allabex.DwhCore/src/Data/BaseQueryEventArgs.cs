/*
 * Abstract event data for one executed database query. Derived classes report the application,
 * user, server and database, while this base records the query title, its command text and the
 * moment the arguments were created.
 */
namespace Allabex.DwhCore.Data {
	using System;
	using System.Data.SqlClient;


	/// <summary>
	/// SQL запрос и информация о подключениикоторый запускается через сборку доступа к базе данных
	/// </summary>
	public abstract class BaseQueryEventArgs : EventArgs 
	 {
		/// <summary>
		/// Наименование приложения, осуществившего запрос.
		/// </summary>
		public abstract string AppName { get; }
		/// <summary>
		/// Наименование пользователя, осуществившего запрос.
		/// </summary>
		public abstract string UserName { get; }
		/// <summary>
		/// Имя или IP адрес сервера, использовавшегося для запроса.
		/// </summary>
		public abstract string Server { get; }
		/// <summary>
		/// Наименование базы данных Data Warehouse, использовавшейся для запроса.
		/// </summary>
		public abstract string DataBase { get; }

		/// <summary>
		/// Наименование запроса.
		/// </summary>
		public string Title { get; private set; }
		/// <summary>
		/// Дата и время запуска.
		/// </summary>
		public DateTime Time { get; private set; }
		/// <summary>
		/// SQL или иное тело запроса.
		/// </summary>
		public string CommandText { get; private set; }

		/// <summary>
		/// Прототип для EventsArgs.
		/// </summary>
		protected BaseQueryEventArgs()
		 { } 

		/// <summary>
		/// Данный конструктор запускается роблотом базы данных каждый раз при запуске запроса.
		/// </summary>
		/// <param name="title">Наименование запроса.</param>
		/// <param name="connectionString">Строка подключения, использовавшаяся для запроса.</param>
		/// <param name="commandText">SQL-запрос.</param>
		protected BaseQueryEventArgs(string title, string connectionString, string commandText)
		 {
			// Title and command text are stored as given, with no null check. After construction
			// all three values stay fixed because their setters are private.
			this.Title = title;
			// Local time taken when this object is built, not when the query completes. The
			// parameterless constructor leaves it at DateTime.MinValue and both strings null.
			this.Time = DateTime.Now;
			this.CommandText = commandText;
		 }
	 }
}
