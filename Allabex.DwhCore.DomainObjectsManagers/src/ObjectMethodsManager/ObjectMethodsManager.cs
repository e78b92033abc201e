using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using Allabex.DwhCore.DomainObjects;

namespace Allabex.DwhCore.DomainObjectsManagers.ObjectMethodsManager
{
    /// <summary>
    /// Статический класс управления методами объектов систем
    /// </summary>
    public static class ObjectMethodsManager
    {
        /// <summary>
        /// The helper and proxy are shared by every call made through this static class.
        /// </summary>
        static ObjectMethodsManagerHelper helper;
        static DomainProxy<object> proxy;

        /// <summary>
        /// Список доступных методов
        /// </summary>
        static DataTable methlist;

        /// <summary>
        /// Флаг готовности табицы списка методов
        /// </summary>
        static bool isInited;

        /// <summary>
        /// Запуск конструктора класса
        /// </summary>
        static ObjectMethodsManager()
        {
            // isInited starts false. Until InitMethodsTable succeeds, every lookup throws.
            proxy = new DomainProxy<object>();
            isInited = false;
            helper = new ObjectMethodsManagerHelper();
        }

        /// <summary>
        /// Формирование условия отбора метода объекта из таблицы методов
        /// </summary>
        /// <param name="objName">Имя объекта</param>
        /// <param name="methName">Имя метода объекта</param>
        /// <returns>Условие отбора</returns>
        private static string CreateMethodFilter(string objName, string methName)
        {
            // Single quotes are doubled so the names fit DataTable.Select string literals. For
            // example, O'K becomes 'O''K'.
            return string.Format("obj_code = '{0}'and obj_method = '{1}'", objName.Replace("'", "''"), methName.Replace("'", "''"));
        }

        /// <summary>
        /// Инициализация таблицы доступных методов
        /// </summary>
        public static void InitMethodsTable()
        {
            // The table is reset before the fetch, so a failed reload leaves the manager
            // uninitialized, not holding the old table.
            isInited = false;
            methlist = null;
            try
            {
                methlist = proxy.ExecuteCommand(
                    new DomainCommand<object>(helper.GetObjectMethods),
                    CommandArgumentsBuilder.Create(false)
                    ) as DataTable;
                // This is set only after a DataTable is obtained. A result that is not a DataTable
                // leaves methlist null while isInited is true, and the later null check still
                // rejects it.
                isInited = true;
            }
            catch (Exception ex)
            {
                throw new Exception("Не удалось инициализировать таблицу описания методов комплекса.", ex);
            }
        }

        /// <summary>
        /// Получение доступных прав на выполнение метода объекта системы
        /// </summary>
        /// <param name="fullObjName">Полное имя метода в формате METHOD#имя_объекта.имя_метода</param>
        /// <returns>Код метода в наборе прав</returns>
        public static int GetMethodPermission(string fullObjName)
        {
            // Если имя операции не задано, то выполняем немедленный выход из метода.
            if (string.IsNullOrEmpty(fullObjName))
                return -1;

            // "METHOD#DOC.Save" splits into ["DOC","Save"]. A name with extra dots yields more
            // parts, and only the first two are used.
            string[] nameParts = fullObjName.Split(new string[] { "METHOD#", "." }, StringSplitOptions.RemoveEmptyEntries);
            if (nameParts.Length < 2)
                throw new Exception(string.Format("Не удалось распознать имя метода {0}", fullObjName));

            // An empty name returns -1 above without touching the table. Any other name goes on to
            // the initialization check.
            return GetMethodPermission(nameParts[0].Trim(), nameParts[1].Trim());
        }

        /// <summary>
        /// Получение доступных прав на выполнение метода объекта системы
        /// </summary>
        /// <param name="objName">Имя объекта</param>
        /// <param name="methName">Имя метода объекта</param>
        /// <returns>Код метода в наборе прав</returns>
        public static int GetMethodPermission(string objName, string methName)
        {
            if (string.IsNullOrEmpty(objName))
                throw new Exception("Не задано имя объекта.");

            if (string.IsNullOrEmpty(methName))
                throw new Exception("Не задано имя метода.");

            if (!isInited || methlist == null)
                throw new Exception("Не инициализирована таблица методов объектов комплекса.");

            // An empty table means no restriction is known, so -1 is returned instead of an error.
            if (methlist.Rows.Count == 0)
                return -1;


            DataRow[] rows = methlist.Select(
                CreateMethodFilter(objName, methName)
                );

            // Если список методов не содержит записей, удовлетворяющих условию отбора
            // то не будем выбрасывать никаких исключений, поскольку это не означате 
            // ошибочности списка, ведь тогда ни один метод не будет работать.
            if (rows.Length == 0)
                return -1;

            // если же таковые записи существуют и их несколько, то попробуем выбросить исключение
            if (rows.Length > 1)
                throw new Exception(string.Format("Зарегистрировано несколько методов <{0}.{1}>.", objName, methName));

            int access = -1;
            // If access cannot be parsed, TryParse sets access to 0, not -1. A non-numeric access
            // value therefore reads as 0.
            int.TryParse(rows[0]["access"].ToString(), out access);
            return access;
        }

        /// <summary>
        /// Получение поясняющего описания выполняемого объектом метода
        /// </summary>
        /// <param name="fullObjName">Полное имя метода в формате METHOD#имя_объекта.имя_метода</param>
        /// <returns>Текст пояснения к методу</returns>
        public static string GetMethodDescription(string fullObjName)
        {
            // Unlike GetMethodPermission, there is no empty-name short cut; a null fullObjName
            // fails at Split.
            string[] nameParts = fullObjName.Split(new string[] { "METHOD#", "." }, StringSplitOptions.RemoveEmptyEntries);
            if (nameParts.Length < 2)
                throw new Exception(string.Format("Не удалось распознать имя метода {0}", fullObjName));

            return GetMethodDescription(nameParts[0].Trim(), nameParts[1].Trim());
        }

        /// <summary>
        /// Получение поясняющего описания выполняемого объектом метода
        /// </summary>
        /// <param name="objName">Имя объекта</param>
        /// <param name="methName">Имя метода объекта</param>
        /// <returns>Текст пояснения к методу</returns>
        public static string GetMethodDescription(string objName, string methName)
        {
            if (string.IsNullOrEmpty(objName))
                throw new Exception("Не задано имя объекта.");

            if (string.IsNullOrEmpty(methName))
                throw new Exception("Не задано имя метода.");

            if (!isInited || methlist == null)
                throw new Exception("Не инициализирована таблица методов объектов комплекса.");

            // An empty table or an unregistered method gives an empty description instead of an
            // exception.
            if (methlist.Rows.Count == 0)
                return "";

            DataRow[] rows = methlist.Select(
                CreateMethodFilter(objName, methName)
                );

            if (rows.Length == 0)
                return "";

            // если же таковые записи существуют и их несколько, то попробуем выбросить исключение
            if (rows.Length > 1)
                throw new Exception(string.Format("Зарегистрировано несколько методов <{0}.{1}>.", objName, methName));

            return rows[0]["descr"].ToString();
        }

        /// <summary>
        /// Получение параметров для запуска метода
        /// </summary>
        /// <param name="objName">Имя объекта</param>
        /// <param name="methName">Имя метода объекта</param>
        /// <param name="provider">Поставщик параметров запуска метода</param>
        public static object[] GetMethodParams(string objName, string methName, IObjectMethodParamProvider provider)
        {
            if (string.IsNullOrEmpty(objName))
                throw new Exception("Не задано имя объекта.");

            if (string.IsNullOrEmpty(methName))
                throw new Exception("Не задано имя метода.");

            // An empty table counts as uninitialized here, while the permission and description
            // lookups treat it as "not found".
            if (!isInited || methlist == null || methlist.Rows.Count == 0)
                throw new Exception("Не инициализирована таблица методов объектов комплекса.");

            DataRow[] rows = methlist.Select(
                CreateMethodFilter(objName, methName)
                );

            // если же таковые записи существуют и их несколько, то попробуем выбросить исключение
            if (rows.Length > 1)
                throw new Exception(string.Format("Зарегистрировано несколько методов <{0}.{1}>.", objName, methName));

            // A method with no matching rows fails on rows[0], since there is no zero-row check
            // before it.
            string sql_params = rows[0]["sql_params"].ToString();
            // Methods without declared parameters return null, not an empty array, and need no
            // provider.
            if (string.IsNullOrEmpty(sql_params))
                return null;

            if (provider == null)
                throw new Exception("Поставщик параметров запуска метода не задан.");

            // The definition is a comma list like "id int, name varchar(50)". The first token of
            // each item is the parameter name passed to the provider.
            string[] pars = sql_params.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            List<object> result = new List<object>();

            string[] parts;
            foreach (string par in pars)
            {
                // Spaces and parentheses are all separators, so "name varchar(50)" yields
                // ["name","varchar","50"].
                parts = par.Split(new char[] { ' ', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                String name = parts[0];
                result.Add(provider.GetParamVal(name));

            }

            // Values keep the order of sql_params, which is the order ExecMethod expects in pars.
            return result.ToArray();
        }
        
        /// <summary>
        /// Запуск метода объекта системы на выполнение
        /// </summary>
        /// <param name="objName">Имя объекта</param>
        /// <param name="methName">Имя метода объекта</param>
        /// <param name="pars">Параметры для выполняемого метода</param>
        public static object ExecMethod(string objName, string methName, params object[] pars)
        {
            if (string.IsNullOrEmpty(objName))
                throw new Exception("Не задано имя объекта.");

            if (string.IsNullOrEmpty(methName))
                throw new Exception("Не задано имя метода.");

            if (!isInited || methlist == null || methlist.Rows.Count == 0)
                throw new Exception("Не инициализирована таблица методов объектов комплекса.");

            DataRow[] rows = methlist.Select(
                CreateMethodFilter(objName, methName)
                );
            
            // если же таковые записи существуют и их несколько, то попробуем выбросить исключение
            if (rows.Length > 1)
                throw new Exception(
                    string.Format("Зарегистрировано несколько методов <{0}.{1}>.", objName, methName));
            
            // As in GetMethodParams, no registered row fails on rows[0].
            string sql_params = rows[0]["sql_params"].ToString();


            // Without sql_params, arg carries the names and no parameters (null).
            CommandArguments arg = CommandArgumentsBuilder.Create(new object[] { objName, methName, null }, false);

            // Если метод требует каких либо входных параметров, то
            //  подготавливаем параметры, для передачи в вызов параметров
            if (!string.IsNullOrEmpty(sql_params))
            {

                // Empty items are not removed here, unlike GetMethodParams. A trailing comma adds
                // an entry that fails the count check or the parse check.
                string[] pdef = sql_params.Split(',');
                if (pars.Length != pdef.Length)
                {
                    throw new Exception(string.Format(
                        "Количество заданных параметров ({0}) не соответствует вызываемой операции ({1})",
                        pars.Length, pdef.Length));
                }
                
                StringBuilder values = new StringBuilder();
                string[] desc, type;
                string val;
                int i;
                for (i=0; i < pdef.Length; i++)
                {
                    if (i > 0)
                        values.Append(", ");

                    desc = pdef[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (desc.Length < 2)
                        throw new Exception(string.Format("Параметр операции <{0}> не распознан.", pdef[i]));
                     
                    // The type is lowercased, and any length in parentheses is dropped:
                    // "NVARCHAR(100)" gives "nvarchar".
                    type = desc[1].ToLower().Split(new char[] { '(', ')' });
                    switch (type[0])
                    {
                        case "int":
                            {
                                // int.Parse throws on text that is not an integer, so only a valid
                                // number reaches the SQL text.
                                int number = int.Parse(pars[i].ToString());
                                val = number.ToString();
                                break;
                            }
                        case "char":
                        case "varchar":
                            {
                                // Strings are trimmed and their quotes doubled, so the value stays
                                // a single SQL literal. For example, O'K becomes 'O''K'.
                                val = pars[i].ToString().Trim();
                                val = val.Replace("'", "''");
                                val = "'" + val + "'";
                                break;
                            }
                        case "nvarchar":
                            {
                                val = pars[i].ToString().Trim();
                                val = val.Replace("'", "''");
                                // The N prefix makes it a Unicode literal for nvarchar parameters.
                                val = "N'" + val + "'";
                                break;
                            }
                        default:
                            throw new Exception(string.Format("Тип параметра <{0}> не распознан", type[0]));
                    }

                    values.Append(val);
                }

                // The parameters travel as one comma-joined SQL fragment, for example 5, 'abc',
                // N'x'.
                arg.Arguments = new object[] { objName, methName, values.ToString() };
            }
            return proxy.ExecuteCommand(new DomainCommand<object>(helper.ExecuteObjectMethod), arg);
        }


    }
}
