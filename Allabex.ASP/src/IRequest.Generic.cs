using System;

namespace Allabex.ASP
{
    /// <summary>
    /// Инкапсулирует данные запроса, связанного с выполняемым методом. 
    /// </summary>
    public interface IRequest<TResult> : IRequest
    {
        /// <summary>
        /// Возникает для информирования подписчика события об отправляемом объёме данных   
        /// запроса.
        /// </summary>
        event EventHandler<RequestProgressEventArgs> SendProgress;

        /// <summary>
        /// Возникает для информирования подписчика события о принимаемом объёме данных   
        /// ответа.
        /// </summary>
        event EventHandler<ResponseProgressEventArgs> ReceiveProgress;

        /// <summary>
        /// Для определения обработчика события завершения выполнения запроса
        /// и передачи результата пользователю.
        /// </summary>
        event EventHandler<RequestCompletedEventArgs<TResult>> Completed;

        /// <summary>
        /// Runs the request synchronously and returns its typed result.
        /// </summary>
        TResult Execute();
    }
}
