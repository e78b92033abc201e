using System;
using System.Collections.Generic;

namespace Allabex.ASP
{
    /// <summary>
    /// Параметры запроса к серверу приложений.
    /// </summary>
    public class RequestParams : ICloneable
    {
        public RequestParams()
        {
            Method = new ExecutionMethod();
            HttpMethod = "GET";
            Format = DataFormat.Json;
        }

        /// <summary>
        /// Вызываемый метод.
        /// </summary>
        public ExecutionMethod Method { get; set; }

        /// <summary>
        /// Http метод: GET или POST.
        /// </summary>
        public string HttpMethod { get; set; }

        /// <summary>
        /// Формат данных обмена.
        /// </summary>
        public DataFormat Format { get; set; }

        public string SessionID { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        /// <summary>
        /// Идентификатор запроса, заданный вызывающим.
        /// </summary>
        public string RequestID { get; set; }

        /// <summary>
        /// Сообщение, добавляемое к ошибке выполнения запроса.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Режим отладки на сервере.
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// Принимать ответ сжатым (gzip).
        /// </summary>
        public bool ZipResponse { get; set; }

        /// <summary>
        /// Копия параметров со своим экземпляром метода и его параметров.
        /// </summary>
        public object Clone()
        {
            var clone = (RequestParams)MemberwiseClone();
            if (Method != null)
            {
                clone.Method = new ExecutionMethod
                {
                    Name = Method.Name,
                    AssemblyQualifiedName = Method.AssemblyQualifiedName,
                    ZipParams = Method.ZipParams,
                };
                foreach (KeyValuePair<string, object> pair in Method.Params)
                {
                    clone.Method.AddParam(pair.Key, pair.Value);
                }
            }
            return clone;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}, Method: \"{2}{3}\", SessionID: {4}",
                HttpMethod, Format,
                string.IsNullOrEmpty(Method?.AssemblyQualifiedName) ? "" : Method.AssemblyQualifiedName + ": ",
                Method?.Name, SessionID ?? "-");
        }
    }
}
