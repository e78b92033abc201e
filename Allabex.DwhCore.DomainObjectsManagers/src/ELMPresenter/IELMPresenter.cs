using System;
using System.Data;
using Allabex.DwhCore.DomainObjects;

namespace Allabex.DwhCore.DomainObjectsManagers.ELMPresenter
{
	/// <summary>
	/// Describes the event-log view: set the filters, call GetFirstEvents, then page with
	/// GetNextEvents.
	/// </summary>
	public interface IELMPresenter
	{
		/// <summary>
		/// Количество записей на 1 странице
		/// </summary>
		int RecInPage { get; }

		/// <summary>
		/// Всего доступно страниц для просмотра
		/// </summary>
		int PagesAvailable { get; }

		/// <summary>
		///  Обновляет список доступных категорий событий
		/// </summary>
		void RefreshCategories();

		/// <summary>
		/// Получает результаты выборки первой страницы по указанным параметрам
		/// </summary>
		/// <param name="recInPage">Количество записей на странице</param>
		void GetFirstEvents(int recInPage);

		/// <summary>
		/// Получает из ресурса следующую страницу записей
		/// </summary>
		/// <param name="PageNo">Номер страницы</param>
		/// <exception cref="ApplicationException"></exception>
		void GetNextEvents(int PageNo);

		/// <summary>
		/// Чтобы не давать слишком широких полномочий - два одинаовых метода, без параметров - для очистки всех событий.
		/// </summary>
		/// <returns>Код выполнения очистки (0 - успешно)</returns>
		Object CleanEvents();

		/// <summary>
		/// Очистка событий только за указанный период.
		/// </summary>
		/// <param name="pbegin">Дата и время начала периода</param>
		/// <param name="pend">Дата и время конца периода</param>
		/// <returns>Код выполнения очистки (0 - успешно)</returns>
		Object CleanEvents(DateTime pbegin, DateTime pend);

		/// <summary>
		/// Начало интересующего периода
		/// </summary>
		DateTime Periodstart { get; set; }

		/// <summary>
		///  Конец интересующего периода
		/// </summary>
		DateTime Periodend { get; set; }

		/// <summary>
		/// Тип интересующих событий
		/// </summary>
		byte? Eventtype { get; set; }

		/// <summary>
		/// Категория интересующих событий
		/// </summary>
		String Category { get; set; }

		/// <summary>
		/// Имя компьютера-источника событий
		/// </summary>
		String Pcname { get; set; }

		/// <summary>
		/// Имя пользователя-инициатора событий
		/// </summary>
		String Username { get; set; }

		/// <summary>
		/// Содержимое интересующих сообщений
		/// </summary>
		String Message { get; set; }

		/// <summary>
		/// Тип(код) объекта, вызвавшего событие
		/// </summary>
		String Obj { get; set; }

		/// <summary>
		/// Тип(код) действия, вызвавшего событие
		/// </summary>
		String Action { get; set; }

		/// <summary>
		/// Сортировка по возрастанию
		/// </summary>
		bool SortAsc { get; set; }

		/// <summary>
		/// Заголовок для сортировки в сервисе
		/// </summary>
		String SortColumn { get; set; }

		/// <summary>
		/// Набор записей на странице
		/// </summary>
		DataTable Events { get; }
	}
}
