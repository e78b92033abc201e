#region Using directives

using System;

#endregion

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Null checks written as extension methods, so they can be called on a null reference without
    /// throwing.
    /// </summary>
    public static class ObjectExtensions
    {

        /// <summary>
        /// Проверяет, имеет ли объект значение Null
        /// </summary>
        /// <param name="obj">Объект для проверки</param>
        /// <returns>True - объект равен Null; false - имеет любое другое значение, кроме Null</returns>
        public static bool IsNull(this Object obj)
        {
            return (obj == null);
        }

        /// <summary>
        /// Проверяет, имеет ли объект значение, отличное от Null
        /// </summary>
        /// <param name="obj">Объект для проверки</param>
        /// <returns>True - объект равен отличен от Null; false - равен null</returns>
        public static bool IsNotNull(this Object obj)
        {
            return (obj != null);
        }

        /// <summary>
        /// Проверяет, представляет ли указанный объект DBNull.Value
        /// </summary>
        /// <param name="obj">Проверяемый объект</param>
        /// <returns>True - объект представляет DBNull.Value; иначе - false</returns>
        public static bool IsDBNull(this Object obj)
        {
            // Only DBNull.Value gives true. A C# null gives false.
            return Convert.IsDBNull(obj);
        }
    }
}
