/*
 * Loads assemblies by display name or by file path, finds a type in them, and builds it with its
 * parameterless constructor through Activator. It can also call a public method on an instance by
 * name. ExecuteMethod either builds a fresh instance through CreateTypeInstance or uses the one
 * passed in, then looks up the method. Load, lookup and construction failures are logged through
 * Loggers.Main and rethrown unchanged.
 */
using System;
using System.IO;
using System.Reflection;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.Utils
{
    public class ReflectionHelper
    {
        /// <summary>
        /// Вызов метода из произвольной сборки используя рефлексию
        /// </summary>
        /// <param name="assemblyString">Строка загрузки сборки</param>
        /// <param name="typeName">Тип</param>
        /// <param name="methodName">Метод</param>
        /// <param name="types">Типы параметров</param>
        /// <param name="parameters">Параметры</param>
        /// <returns>Значение, возвращаемое вызываемым методом</returns>
        public static object ExecuteMethod(string assemblyString, string typeName, string methodName, Type[] types, object[] parameters)
        {
            // A new instance is built on every call, so no state carries over between calls.
            object instance = CreateTypeInstance(assemblyString, typeName);
            MethodInfo method;
            try
            {
                // Without types, GetMethod throws AmbiguousMatchException when the name is
                // overloaded; that exception is logged and rethrown. With types, only the method
                // with exactly that parameter list matches.
                method = (types == null) ? instance.GetType().GetMethod(methodName) : instance.GetType().GetMethod(methodName, types);
            }
            catch (Exception e)
            {
                Loggers.Main.Error("Ошибка при получении информации о методе " + methodName, e);
                throw;
            }
            // A method that is not found gives null, the same as a method that returns null.
            // Exceptions thrown by the target come wrapped in TargetInvocationException and are
            // not logged here.
            return method == null ? null : method.Invoke(instance, parameters);
        }

        /// <summary>
        /// Вызов метода из произвольной сборки используя рефлексию
        /// </summary>
        /// <param name="instance">Экземпляр класса</param>
        /// <param name="methodName">Метод</param>
        /// <param name="types">Типы параметров</param>
        /// <param name="parameters">Параметры</param>
        /// <returns>Значение, возвращаемое вызываемым методом</returns>
        public static object ExecuteMethod(object instance, string methodName, Type[] types, object[] parameters)
        {
            MethodInfo method;
            try
            {
                // A null instance fails here inside the try, so it is logged as a method lookup
                // error before it is rethrown.
                method = (types == null) ? instance.GetType().GetMethod(methodName) : instance.GetType().GetMethod(methodName, types);
            }
            catch (Exception e)
            {
                Loggers.Main.Error("Ошибка при получении информации о методе " + methodName, e);
                throw;
            }
            return method == null ? null : method.Invoke(instance, parameters);
        }

        /// <summary>
        /// Создание экземпляра типа из произвольной сборки
        /// </summary>
        /// <param name="assemblyString">Строка загрузки сборки. Формат: 'ИмяСборки, Version=ВерсияСборки, Culture=Культурасборки, PublicKeyToken=МаркерКлючаОткрытогоДоступа'</param>
        /// <param name="typeName">Имя типа в виде: Пространство имен.ИмяКласса</param>
        /// <returns>Экземпляр типа</returns>
        public static object CreateTypeInstance(string assemblyString, string typeName)
        {
            Type type = GetAssemblyType(assemblyString, typeName);
            try
            {
                // GetAssemblyType can return null for an unknown type name. CreateInstance then
                // throws ArgumentNullException, which is logged as a construction error.
                return Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                Loggers.Main.Error("Ошибка при конструировании типа " + typeName, e);
                throw;
            }
        }

        public static object CreateTypeInstanceFromCurrent(string assemblyFileName, string typeName)
        {
            // Path.Combine returns assemblyFileName unchanged when it is already an absolute path,
            // so the base directory applies only to relative names.
            var fullAssemblyName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyFileName);
            return CreateTypeInstanceFrom(fullAssemblyName, typeName);
        }


        public static object CreateTypeInstanceFrom(string assemblyFullFileName, string typeName)
        {
            Type type = GetAssemblyTypeFrom(assemblyFullFileName, typeName);
            try
            {
                return Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                Loggers.Main.Error("Ошибка при конструировании типа " + typeName, e);
                throw;
            }
        }

        /// <summary>
        /// Получить сборку
        /// В случае неудачи производится попытка загрузки
        /// </summary>
        /// <param name="assemblyName">Имя сборки</param>
        /// <returns>сборка</returns>
        public static Assembly GetAssembly(string assemblyName)
        {
            // An assembly already loaded whose simple name matches exactly, with case counting, is
            // reused before any load is tried.
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly asm in asms)
            {
                if (asm.GetName().Name == assemblyName)
                {
                    return asm;
                }
            }
            // Only a simple name is passed here, so the load relies on normal probing from the
            // application's folders.
            return Assembly.Load(new AssemblyName(assemblyName));
        }

        private static Type GetAssemblyType(string assemblyString, string typeName)
        {
            Assembly ass;
            try
            {
                ass = Assembly.Load(assemblyString);
            }
            catch (Exception e)
            {
                Loggers.Main.ErrorFormat("Ошибка при загрузке сборки [{0}] {1}", assemblyString, e);
                throw;
            }
            try
            {
                // Assembly.GetType(string) returns null rather than throwing when the type is
                // missing, so null can reach the caller.
                return ass.GetType(typeName);
            }
            catch (Exception e)
            {
                Loggers.Main.Error("Ошибка при получении типа " + typeName, e);
                throw;
            }
        }

        private static Type GetAssemblyTypeFrom(string assemblyFile, string typeName)
        {
            Assembly ass;
            try
            {
                ass = Assembly.LoadFrom(assemblyFile);
            }
            catch (Exception e)
            {
                Loggers.Main.ErrorFormat("Ошибка при загрузке сборки [{0}] {1}", assemblyFile, e);
                throw;
            }
            try
            {
                // The lookup ignores case and does not throw. The null check below turns a missing
                // type into TypeLoadException, which this method's own catch logs and rethrows.
                var t = ass.GetType(typeName, false, true);
                if (t == null)
                {
                    throw new TypeLoadException(string.Format("Не удалось получить тип объекта [{0}]", typeName));
                }
                return t;
            }
            catch (Exception e)
            {
                Loggers.Main.Error("Ошибка при получении типа " + typeName, e);
                throw;
            }
        }

    }
}
