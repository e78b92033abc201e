/*
 * Untyped completion record with a result object, a RequestException, a cancellation flag and a
 * read-only HasError.
 */
namespace Allabex.ASP
{
    /// <summary>
    /// Результат выполнения запроса.
    /// </summary>
    public interface IRequestCompleted
    {
        object Result { get; set; }
        RequestException Error { get; set; }
        bool HasError { get; }
        bool Cancelled { get; set; }
    }
}
