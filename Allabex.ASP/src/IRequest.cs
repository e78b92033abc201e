using System;

using Allabex.ASP.Serialization;

namespace Allabex.ASP
{
    /// <summary>
    /// Инкапсулирует данные запроса, связанного с выполняемым методом. 
    /// </summary>
    public interface IRequest
    {     
        /// <summary>
        /// Тип результата выполнения метода.
        /// </summary>
        Type ResultType
        {
            get;           
        }

        /// <summary>
        /// Уникальный идентификатор запроса. 
        /// </summary>
        string ID
        {
            get;
        }

        /// <summary>
        /// Url, по которому отправлен запрос. 
        /// </summary>
        string Url
        {
            get;
        }

        /// <summary>
        /// True while a request is running.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Выполняет запрос асинхронно. Результат выполнения
        /// возвращается обработчику, определённому в свойстве OnCompleted.
        /// </summary>
        void ExecuteAsync();

        /// <summary>
        /// Прекращает выполнение запроса.
        /// </summary>
        void AbortRequest();
    }
}
