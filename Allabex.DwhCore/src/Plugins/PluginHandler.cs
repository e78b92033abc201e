/*
 * Loads plugin classes named "TypeName@AssemblyFile" from the application folder and runs them.
 * Execute gets an instance through GetPluginInterface, asks the user to go online if the plugin
 * cannot run offline, builds the argument list from the plugin's PluginArgumentsAttribute through
 * the caller's getter, and passes that list to the plugin's Execute. Every failure to find, load
 * or create the plugin is logged or thrown as an exception; only a "No" from the user makes
 * Execute return null.
 */
namespace Allabex.DwhCore.Plugins
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Configuration;
    using Logging;
    using MessageBox;

    public class PluginHandler
    {
        /// <summary>
        /// Both delegates may be null for logging. argumentValueGetter is required only when the
        /// plugin type has a PluginArgumentsAttribute, and pluginCallBack is handed to the plugin as it is.
        /// </summary>
        public static object Execute(string pluginName, ArgumentValueGetter argumentValueGetter, PluginCallBack pluginCallBack)
        {
            Loggers.Main.InfoFormat("Выполняем плагин {0}, функция получения параметров [{1}], делегат обратного вызова[{2}]",
                                    pluginName,
                                    argumentValueGetter == null ? "" : argumentValueGetter.Method.ToString(),
                                    pluginCallBack == null ? "" : pluginCallBack.Method.ToString());
            IPlugin plugin = GetPluginInterface(pluginName);
            if (plugin == null)
            {
                throw new Exception(string.Format("Не удалось создать объект-плагин с типом [{0}] ", pluginName));
            }
            // The Asterisk icon shows as Information. Only an explicit No cancels; any other
            // result, including closing the dialog, switches the whole application online before
            // the plugin runs.
            if (!plugin.SupportsOffline && CoreSettings.App.IsOffline)
            {
                DialogResult dres = KSMessageBox.Show("Данная операция возможна только при наличии связи с сервером." +
                    "\r\n\t\tУстановить соединение?", "Сообщение", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                if (dres == DialogResult.No) return null;
                CoreSettings.App.IsOffline = false;
            }
            plugin.PluginCallBack = pluginCallBack;
            // Inherited attributes are not included; only the PluginArgumentsAttribute is read.
            object[] attrs = plugin.GetType().GetCustomAttributes(typeof(PluginArgumentsAttribute), false);
            var arguments = new ArrayList();
            if (attrs.Length > 0)
            {
                if (argumentValueGetter == null)
                    throw new Exception("Не определен делегат получения параметров плагина.");
                var pluginArgAttr = (PluginArgumentsAttribute)attrs[0];
                // Spaces are removed before splitting, so "from, to" asks the getter for "from"
                // and then "to", and the values reach the plugin in that order. An empty string
                // asks for one empty name.
                string[] parameterNames = pluginArgAttr.Arguments.Replace(" ", "").Split(',');
                foreach (string parameterName in parameterNames)
                    arguments.Add(argumentValueGetter(parameterName));
            }


            // A plugin without a PluginArgumentsAttribute gets an empty list.
            return plugin.Execute(arguments);
        }

        public static IPlugin GetPluginInterface(string pluginName)
        {
            if (string.IsNullOrEmpty(pluginName))
            {
                Loggers.Main.Error("Не задано имя плагина.");
                throw new Exception("Не определено имя плагина.");
            }
            var nameParts = pluginName.Split('@');
            if (nameParts.Length != 2)
            {
                Loggers.Main.Error(string.Format("Некорректное имя плагина [{0}]", pluginName));
                throw new ArgumentException(string.Format("Некорректное имя плагина [{0}]", pluginName), "pluginName");
            }

            // The file is looked up only under the application base directory; the file part may
            // include a relative subfolder.
            string fileName = AppDomain.CurrentDomain.BaseDirectory + "\\" + nameParts[1];
            if (!File.Exists(fileName))
            {
                Loggers.Main.Error(string.Format("Не найден файл плагинов  [{0}]", fileName));
                throw new FileNotFoundException("Не найден файл плагинов ", fileName);
            }

            Assembly pluginAssembly;
            try
            {
                pluginAssembly = Assembly.LoadFrom(fileName);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error(string.Format("Ошибка при загрузке сборки{0}",fileName), ex);
                throw new Exception(string.Format("Ошибка при загрузке сборки{0}", fileName), ex);
            }

            if (pluginAssembly == null)
            {
                Loggers.Main.Error(string.Format("Не удалось загрузить сборку [{0}]", nameParts[1]));
                throw new NullReferenceException(string.Format("Не удалось загрузить сборку [{0}]", nameParts[1]));
            }

            Type type;
            try
            {
                // GetType needs the full namespace-qualified name and returns null rather than
                // throwing when the type is absent.
                type = pluginAssembly.GetType(nameParts[0]);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error(string.Format("Ошибка при получении типа [{0}]", nameParts[0]));
                throw new Exception(string.Format("Ошибка при получении типа [{0}]", nameParts[0]), ex);
            }

            if (type == null)
            {
                throw new ArgumentNullException(String.Format("{0}",type), string.Format("Не удалось получить тип [{0}] в сборке [{1}]", nameParts[0], nameParts[1]));
            }
            IPlugin res;
            try
            {
                // The type needs a public parameterless constructor. A type that does not
                // implement IPlugin yields null through "as" and leads to the
                // NullReferenceException below.
                res = Activator.CreateInstance(type) as IPlugin;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ошибка при создании типа [{0}]", type), ex);
            }
            if (res == null)
            {
                throw new NullReferenceException(string.Format("Не удалось создать объект типа [{0}] сборки [{1}]",
                                            nameParts[0], nameParts[1]));
            }
            return res;
        }
    }
}
