using System;
using System.Text.RegularExpressions;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Условие поиска объектов кэша по атрибуту описания.
    /// Операции: "==" - значение атрибута равно value;
    /// "LIKE" - строка атрибута подходит под шаблон value, как в SQL: % - любая последовательность
    /// символов, _ - один символ, регистр не учитывается; шаблон null не подходит ни к чему.
    /// </summary>
    public class ObjectSearchCriteria
    {
        private readonly string attribute;
        private readonly string operation;
        private readonly object value;

        public ObjectSearchCriteria(string attribute, string operation, object value)
        {
            if (operation != "==" && operation != "LIKE")
                throw new ArgumentException(string.Format("Неизвестная операция поиска в кэше: {0}", operation), "operation");
            this.attribute = attribute;
            this.operation = operation;
            this.value = value;
        }

        /// <summary>
        /// Выполняется ли условие для описания объекта
        /// </summary>
        internal bool IsMatch(ObjectDescription description)
        {
            object attributeValue;
            if (!description.Attributes.TryGetValue(attribute, out attributeValue))
                return false;
            if (operation == "==")
                return Equals(attributeValue, value);
            if (value == null || attributeValue == null)
                return false;
            string pattern = "^" + Regex.Escape(value.ToString()).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(attributeValue.ToString(), pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
