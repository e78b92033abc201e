using System;
using System.Collections.Generic;

namespace Allabex.ASP
{
    /// <summary>
    /// Описание метода, вызываемого на сервере: имя, класс и именованные параметры.
    /// Передаётся в теле запроса через BinaryFormatter и в формате Json.
    /// </summary>
    [Serializable]
    public class ExecutionMethod
    {
        public ExecutionMethod()
        {
            Params = new Dictionary<string, object>();
        }

        /// <summary>
        /// Имя метода.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Полное имя типа, метод которого вызывается; пусто - тип определяет сервер.
        /// </summary>
        public string AssemblyQualifiedName { get; set; }

        /// <summary>
        /// Режим сжатия параметров метода.
        /// </summary>
        public Zip ZipParams { get; set; }

        /// <summary>
        /// Параметры метода в порядке добавления.
        /// </summary>
        public Dictionary<string, object> Params { get; private set; }

        /// <summary>
        /// Добавляет параметр метода.
        /// </summary>
        public void AddParam(string name, object value)
        {
            Params.Add(name, value);
        }
    }
}
