using System;

namespace Allabex.ASP.Core.Configuration
{
    /// <summary>
    /// Свойство узла на которое ссылается строка filter в настройках видимости данного свойства.
    /// В случае если свойство указанное в filter равняется ShowOn данное свойство видимо
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DynamicPropertyFilterAttribute : Attribute
    {
        /// <summary>
        /// propName names the controlling property, and value is the value that property must hold
        /// for the marked property to be shown.
        /// </summary>
        public DynamicPropertyFilterAttribute(string propName, string value)
        {
            this.PropertyName = propName;
            this.ShowOn = value;
        }
        public string PropertyName
        {
            get;
            private set;
        }
        public string ShowOn
        {
            get;
            private set;
        }
    }
}
