using System;
using System.Collections.Generic;
using System.Data;
using Allabex.DwhCore.DomainObjects;

namespace Allabex.DwhCore.DomainObjectsManagers.ELMPresenter
{
	/// <summary>
	/// Pages, filters and clears the event log through service calls, with caching always off.
	/// </summary>
	public class ELMPresenter : IELMPresenter
	{
		private CommandArguments args;

		private int recCount;

		public DataTable Categories;

		private readonly List<Object> pars = new List<Object>();

		private readonly ELMHelper helper = new ELMHelper();
		private readonly DomainProxy<DataSet> proxy = new DomainProxy<DataSet>();
		private readonly DomainProxy<Object> oproxy = new DomainProxy<Object>();

		public ELMPresenter()
		{
		    RecInPage = 0;
			Events = new DataTable();
		}

		public int RecInPage { get; private set; }

		/// <summary>
		/// Всего доступно страниц для просмотра при текущих параметрах
		/// </summary>
		public int PagesAvailable
		{
			get
			{
				if (RecInPage < 1)
					throw new ApplicationException("Не задано количество элементов на странице. Подсчет страниц не возможен.");

				// Example: 101 records at 20 per page gives ceil(5.05) = 6 pages; zero records
				// still reports 1 page.
				var pages = (int)Math.Ceiling((double)recCount / RecInPage);
			    if (pages <= 0) return 1;
                return pages;
			}
		}

		/// <summary>
		/// Обновить список категорий
		/// </summary>
		/// <exception cref="ApplicationException"></exception>
		public void RefreshCategories()
		{
			CommandArguments commandArguments = CommandArgumentsBuilder.Create(false);
			DataSet catalogs = proxy.ExecuteCommand(helper.SelectCatalogs, commandArguments);
			if (catalogs != null && catalogs.Tables.Count > 0)
				Categories = catalogs.Tables[0];
		}

		/// <summary>
		///  Выполняет выборку первой страницы записей
		/// </summary>
		/// <param name="recInPage">Количество элементов на странице</param>
		public void GetFirstEvents(int recInPage)
		{
			// The order is positional for the server: first-call flag, page, page size, period,
			// filters, sort column, then sort direction as 0 for ascending and 1 for descending.
			pars.Clear();
			pars.Add(1);
			pars.Add(1);
			pars.Add(recInPage);
			pars.Add(Periodstart.ToString());
			pars.Add(Periodend.ToString());
			pars.Add(Eventtype);
			pars.Add(Category);
			pars.Add(Pcname);
			pars.Add(Username);
			pars.Add(Message);
			pars.Add(Obj);
			pars.Add(Action);
			pars.Add(String.IsNullOrEmpty(SortColumn) ? null : SortColumn);
			pars.Add(SortAsc ? 0 : 1);

			args = CommandArgumentsBuilder.Create(pars.ToArray(), false);

			ExecuteQuery();

			// Set only after the query succeeds, so a failed first query leaves the previous page
			// size.
			RecInPage = recInPage;
		}

		/// <summary>
		/// Отправляет запрос к методу и обрабатывает полученные данные
		/// </summary>
		private void ExecuteQuery()
		{
			Events.BeginLoadData();
			try
			{
				// When the count comes back as 0, the method returns with Events empty; the count
				// is left as it was when no count table is returned.
				Events.Clear();
				var result = proxy.ExecuteCommand(helper.SelectEvents, args);
					
				if (result.Tables.Count > 1)
				{
					Int32.TryParse(result.Tables[1].Rows[0][0].ToString(), out recCount);
				}
				if (recCount == 0)
				{
					return;
				}
				Events = result.Tables[0].Copy();
				// Captions are applied only when there are at least ten columns; then the message
				// column is moved to the end.
				if (Events.Columns.Count > 9)
				{
					Events.Columns[0].Caption = "№ п.п.";
					Events.Columns[1].Caption = "С.Ид.";
					Events.Columns[2].Caption = "Тип";
					Events.Columns[3].Caption = "Время";
					Events.Columns[4].Caption = "Пользователь";
					Events.Columns[5].Caption = "Компьютер";
					Events.Columns[6].Caption = "Сообщение";
					Events.Columns[7].Caption = "Категория";
					Events.Columns[8].Caption = "Объект";
					Events.Columns[9].Caption = "Действие";
					Events.Columns[6].SetOrdinal(9);
				}
			}
			catch (Exception e)
			{
				throw new ApplicationException("Не удалось получить данные", e);
			}
			finally
			{
				Events.EndLoadData();
			}
		}

		/// <summary>
		/// Получает из ресурса следующую страницу записей
		/// </summary>
		/// <param name="PageNo">Номер страницы</param>
		/// <exception cref="ApplicationException"></exception>
		public void GetNextEvents(int PageNo)
		{
			if (args == null)
				throw new ApplicationException("Основные параметры запроса не заданы. Метод может волнятся только после GetFirstEvents()");
			((object[])args.Arguments)[0] = 0;
			((object[])args.Arguments)[1] = PageNo; 
			ExecuteQuery();
		}

		/// <summary>
		/// Dates are sent as strings in the current culture's format.
		/// </summary>
		public Object CleanEvents(DateTime pbegin, DateTime pend)
		{
			try
			{
				CommandArguments commandArguments = CommandArgumentsBuilder.Create(new object[]{ pbegin.ToString(), pend.ToString() }, false);
				return oproxy.ExecuteCommand(helper.Clear, commandArguments);
			}
			catch (Exception e)
			{
				throw new ApplicationException("Не удалось произвести очистку журнала событий)", e);
			}
		}

		public Object CleanEvents()
		{
			try
			{
				// No period (both dates null) asks the server to clear the whole log.
				CommandArguments commandArguments = CommandArgumentsBuilder.Create(new object[]{ null, null }, false);
				return oproxy.ExecuteCommand(helper.Clear, commandArguments);
			}
			catch (Exception e)
			{
				throw new ApplicationException("Не удалось произвести полную очистку журнала событий)", e);
			}
		}

		/// <summary>
		/// Начало интересующего периода
		/// </summary>
		public DateTime Periodstart { get; set; }
		/// <summary>
		///  Конец интересующего периода
		/// </summary>
		public DateTime Periodend { get; set; }
		/// <summary>
		/// Тип интересующих событий
		/// </summary>
		public byte? Eventtype { get; set; }
		/// <summary>
		/// Категория интересующих событий
		/// </summary>
		public String Category { get; set; }
		/// <summary>
		/// Имя компьютера-источника событий
		/// </summary>
		public String Pcname { get; set; }
		/// <summary>
		/// Имя пользователя-инициатора событий
		/// </summary>
		public String Username { get; set; }
		/// <summary>
		/// Содержимое интересующих сообщений
		/// </summary>
		public String Message { get; set; }
		/// <summary>
		/// Тип(код) объекта, вызвавшего событие
		/// </summary>
		public String Obj { get; set; }
		/// <summary>
		/// Тип(код) действия, вызвавшего событие
		/// </summary>
		public String Action { get; set; }
		/// <summary>
		/// Сортировка по возрастанию
		/// </summary>
		public bool SortAsc { get; set; }
		/// <summary>
		/// Заголовок для сортировки в сервисе
		/// </summary>
		public String SortColumn { get; set; }

		/// <summary>
		/// Набор записей на странице
		/// </summary>
		public DataTable Events { get; private set; }
	}
}
