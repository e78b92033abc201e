namespace Allabex.ASP
{
    /// <summary>
    /// Результат фонового выполнения запроса: значение или ошибка.
    /// </summary>
    public class RequestResult<TResult>
    {
        public RequestResult(TResult result, RequestException error)
        {
            Result = result;
            Error = error;
        }

        public TResult Result { get; private set; }

        public RequestException Error { get; private set; }
    }
}
