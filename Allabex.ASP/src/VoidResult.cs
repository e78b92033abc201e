namespace Allabex.ASP
{
    /// <summary>
    /// Объект void для передачи пустых результатов 
    /// синхронного выполнения методов.
    /// </summary>
    public class VoidResult
    {
        /// <summary>
        /// Stands in for a result when a method returns void, so callers always receive an object.
        /// </summary>
        public VoidResult() { }
    }
}
