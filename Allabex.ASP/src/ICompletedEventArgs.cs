/*
 * Generic completion arguments: a typed result, a RequestException error and a cancellation flag,
 * each of them settable.
 */
using System;

namespace Allabex.ASP
{
    /// <summary>
    /// Интерфейс аргументов события OnCompleted. 
    /// </summary>
    public interface ICompletedEventArgs<TResult>      
    {
        #region Public

        TResult Result { get; set; }
        RequestException Error { get; set; }
        Boolean Cancelled { get; set; }

        #endregion
    }
}
