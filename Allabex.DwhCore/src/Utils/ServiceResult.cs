using System;

namespace Allabex.DwhCore.Utils
{
    /// <summary>
    /// Результат выполнения операции сервиса
    /// </summary>
    [Serializable]
    public class ServiceResult
    {
        public bool error;
        public Exception e;
        public object result;
    }
}
