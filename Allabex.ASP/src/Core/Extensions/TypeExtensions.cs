using System;

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Проверки типа объекта
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Является ли объект экземпляром типа <typeparamref name="T"/> (или производного); null - нет
        /// </summary>
        public static bool IsTypeOf<T>( this Object obj )
        {
            return obj is T;
        }

        /// <summary>
        /// Совпадает ли тип с <typeparamref name="T"/> или является производным от него
        /// </summary>
        public static bool IsTypeOf<T>( this Type type )
        {
            return type != null && typeof( T ).IsAssignableFrom( type );
        }
    }
}
