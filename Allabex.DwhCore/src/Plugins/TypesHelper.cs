/*
 * Loads an assembly from a file path, finds a type in it by name, creates an instance with its
 * parameterless constructor and calls a named method on it through reflection, returning whatever
 * that method returns. The two entry points follow the same path. One accepts any type. The other
 * requires the type to be a SoapHttpClientProtocol proxy and points it at a given URL before the
 * call. Empty names fail with ArgumentException before anything is loaded, and a type that cannot
 * be found or created raises NullReferenceException naming the type and assembly.
 */
using System;
using System.Reflection;
using System.Web.Services.Protocols;

namespace Allabex.DwhCore.Plugins
{
    /// <summary>
    /// Хелпер для работы с плагинами.
    /// </summary>
    public class TypesHelper
    {
        /// <summary>
        /// Выполняет метод через веб-сервис
        /// </summary>
        /// <param name="assemblyName"> Сборка.</param>
        /// <param name="typeName"> Тип.</param>
        /// <param name="methodName"> Метод.</param>
        /// <param name="serviceURL">Адрес сервиса</param>
        /// <param name="args"> Аргументы.</param>
        /// <returns></returns>
        public static object ExecuteServiceMethod(string assemblyName, string typeName, string methodName, string serviceURL, object[] args)
        {
            // Each name is checked before any assembly is loaded, so a missing argument is
            // reported by its parameter name instead of surfacing later as a load or binding
            // failure.
            if (string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentException("Не задано имя сборки.", "assemblyName");
            }
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentException("Не задано имя типа.", "typeName");
            }
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("Не задано имя метода.", "methodName");
            }
            if (string.IsNullOrEmpty(serviceURL))
            {
                throw new ArgumentException("Не задан URL веб-сервиса", "serviceURL");
            }
            // LoadFrom treats assemblyName as a file path, not as an assembly display name.
            Assembly assembly = Assembly.LoadFrom(assemblyName);
            if (assembly == null)
            {
                throw new NullReferenceException(string.Format("Не удалось загрузить сборку [{0}]", assemblyName));
            }
            // GetType needs the namespace-qualified type name and returns null rather than
            // throwing when the type is absent, which is what the check below relies on.
            Type type = assembly.GetType(typeName);
            if (type == null)
            {
                throw new NullReferenceException(string.Format("Не удалось получить тип [{0}] в сборке [{1}]", typeName, assemblyName));
            }
            // The as-cast turns any type that is not a SOAP client proxy into null, so such a type
            // gets the same "could not create" error as a failed construction.
            SoapHttpClientProtocol instance = Activator.CreateInstance(type) as SoapHttpClientProtocol;
            if (instance == null)
            {
                throw new NullReferenceException(string.Format("Не удалось создать объект типа [{0}] сборки [{1}]",typeName , assemblyName));
            }
            // The URL is set on the instance before the call so the request goes to serviceURL
            // instead of any address the proxy holds by default.
            instance.Url = serviceURL;

            // The method is resolved by name and by the runtime types of args. A wrong name or
            // argument list fails here with MissingMethodException, and an exception thrown inside
            // the method arrives wrapped in TargetInvocationException.
            return type.InvokeMember(methodName, BindingFlags.InvokeMethod, null, instance, args);
        }
        /// <summary>
        /// Выполняет метод.
        /// </summary>
        /// <param name="assemblyName"> Сборка.</param>
        /// <param name="typeName"> Тип.</param>
        /// <param name="methodName"> Метод.</param>
        /// <param name="args"> Аргументы.</param>
        /// <returns></returns>
        public static object ExecuteMethod(string assemblyName, string typeName, string methodName, object[] args)
        {
            if (string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentException("Не задано имя сборки.", "assemblyName");
            }
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentException("Не задано имя типа.", "typeName");
            }
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("Не задано имя метода.", "methodName");
            }
            Assembly assembly = Assembly.LoadFrom(assemblyName);
            if (assembly == null)
            {
                throw new NullReferenceException(string.Format("Не удалось загрузить сборку [{0}]", assemblyName));
            }
            Type type = assembly.GetType(typeName);
            if (type == null)
            {
                throw new NullReferenceException(string.Format("Не удалось получить тип [{0}] в сборке [{1}]", typeName, assemblyName));
            }
            // Activator.CreateInstance(Type) needs a public parameterless constructor and throws
            // MissingMethodException when there is none.
            object instance = Activator.CreateInstance(type);
            if (instance == null)
            {
                throw new NullReferenceException(string.Format("Не удалось создать объект типа [{0}] сборки [{1}]", typeName, assemblyName));
            }

            // Unlike ExecuteServiceMethod, no base type is required and no URL is set; the
            // instance is used exactly as constructed.
            return type.InvokeMember( methodName, BindingFlags.InvokeMethod, null, instance, args);
        }
    }
}
