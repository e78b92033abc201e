/*
 * Builds and creates the application's folder tree and reads version strings from the entry
 * assembly's file version. Nested paths are built by chaining: ApplicationPath gives the per-user
 * local data folder plus company and product, and SqlServerPath, DataBasePath and UserPath each
 * append one setting from CoreSettings.App to the previous one. BuildPath turns the parts into
 * backslash-prefixed segments, and PrepareDirectory creates the folder on every read. Reading
 * UserPath therefore creates every ancestor folder too. BaseVersion and DataBaseVersion split the
 * file version on dots and pick components from it.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Allabex.DwhCore;
using Allabex.DwhCore.Configuration;
using Allabex.DwhCore.Logging;
using Allabex.DwhCore.MessageBox;

namespace Allabex.DwhCore.Utils
{
    /// <summary>
    /// Класс функций для формирования различных путей
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// Each of these names ends with the platform directory separator, so on Windows this gives
        /// "cache\".
        /// </summary>
        private static readonly string CACHE_NAME = string.Format("cache{0}", Path.DirectorySeparatorChar);//закешированный код
        private static readonly string PROFILE_NAME = string.Format("profile{0}", Path.DirectorySeparatorChar);//папка профиля
        private static readonly string BATCH_TASKS = string.Format("batch{0}", Path.DirectorySeparatorChar);//задания на пакетное выполнение отчетов
        private static readonly string TEMP_NAME = string.Format("temp{0}", Path.DirectorySeparatorChar);//временная папка приложения
        private static readonly string TEMPLATE_NAME = string.Format("template{0}", Path.DirectorySeparatorChar);//папка шаблонов
        

        public const string FOLDER_PROFILE_NAME = "profile";
        public const string FOLDER_LOCAL_CACHE_NAME = "Cache";

        public const string COMARG_NOUPDATE = "/noupdate";
        public const string COMARG_PROFILE = "/profile:";

        /// <summary>
        /// Filled by the first read of TempPath and returned unchanged after that.
        /// </summary>
        private static string m_tempPath;

        /// <summary>
        /// Получить путь к временной папке
        /// </summary>
        public static string TempPath
        {
            get
            {
                // The directory is checked or created only on the first read; later reads return
                // the cached string without touching the disk.
                if (string.IsNullOrEmpty(m_tempPath))
                {
                    m_tempPath = Path.GetTempPath();
                    PrepareDirectory(m_tempPath);
                }
                
                return m_tempPath;
            }
        }

        /// <summary>
        /// Получить полное имя временого файла
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static string GetTempFileName(string ext)
        {
            // The loop only tests that no file with the name exists; it does not create the file,
            // so the name is reserved only until some other code creates that file.
            // ChangeExtension swaps the random name's extension, so ext "tmp" gives something like
            // "<random>.tmp"; a null ext leaves no extension.
            string tempName;
            do
            {
                tempName = Path.Combine(TempPath, Path.ChangeExtension(Path.GetRandomFileName(), ext));
            }
            while (File.Exists(tempName));
            return tempName;
        }

        public static string StartupPath
        {
            get
            {
                // When Utils.IsWebMode() returns true there is no desktop entry directory, so an
                // empty string is returned instead.
                if (Utils.IsWebMode()) return "";
                return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location); //current directory
            }
        }

        public static string ApplicationPath
        {
            get
            {
                var sb = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                // BuildPath prefixes each part with a backslash, so the result is
                // "<LocalApplicationData>\<CompanyName>\<ProductName>".
                sb.Append(BuildPath(Application.CompanyName, Application.ProductName));
                var appPath = sb.ToString();
                PrepareDirectory(appPath);
                return appPath;
            }
        }

        public static string SqlServerPath
        {
        
            get
            {
                // Reading this also runs ApplicationPath, so the parent folder is created before
                // this one.
                var sb = new StringBuilder(ApplicationPath);
                sb.Append(BuildPath(CoreSettings.App.Server));
                var appPath = sb.ToString();
                PrepareDirectory(appPath);
                return appPath;
            }
        }

        public static string DataBasePath
        {
            get
            {
                var sb = new StringBuilder(SqlServerPath);
                sb.Append(BuildPath(CoreSettings.App.DataBase));
                var appPath = sb.ToString();
                PrepareDirectory(appPath);
                return appPath;
            }
        }

        public static string UserPath
        {
            get
            {
                var sb = new StringBuilder(DataBasePath);
                sb.Append(BuildPath(CoreSettings.App.UserName));
                var appPath = sb.ToString();
                PrepareDirectory(appPath);
                return appPath;
            }
        }

        /// <summary>
        /// This path is separate from UserPath: it is
        /// "&lt;ApplicationPath&gt;\Cache\&lt;server&gt;\&lt;database&gt;\&lt;user&gt;".
        /// CreateDirectory makes all missing levels in one call.
        /// </summary>
        public static string UserLocalCachePath
        {
            get
            {
                var sb = new StringBuilder(ApplicationPath);
                sb.Append(BuildPath(FOLDER_LOCAL_CACHE_NAME, CoreSettings.App.Server, CoreSettings.App.DataBase, CoreSettings.App.UserName));
                var appPath = sb.ToString();
                PrepareDirectory(appPath);
                return appPath;
            }
        }
        /// <summary>
        /// Stays null until a caller assigns UserWebCachePath; nothing in this class creates that
        /// folder.
        /// </summary>
        private static string webCashPath;

        public static string UserWebCachePath
        {
            get
            {
                return webCashPath;
            }
            set {
                webCashPath = value;
            }
        }
        

        private static string ReplaceInvalidPathChars(string path)
        {
            // If no character is invalid, the input string is returned as is, without any
            // replacements.
            if (path.IndexOfAny(Path.GetInvalidPathChars()) < 0)
            {
                return path;
            }

            string clean = path;
            foreach (var c in Path.GetInvalidPathChars())
            {
                // Every invalid path character becomes '_', so the number of segments stays the
                // same.
                clean = clean.Replace(c, '_');
            }
            return clean;
        }

        private static void PrepareDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception e)
            {
                // The failure is logged with the path and then rethrown, so the property that
                // called this throws as well.
                Loggers.Main.ErrorFormat("Не удалось создать каталог {0}, {1}", path, e);
                throw;
            }
        }

        private static string BuildPath(params string[] pathParts)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var pathPart in pathParts)
            {
                // A backslash inside a part becomes '_', so each part stays a single folder:
                // BuildPath("srv\inst", "db") gives "\srv_inst\db". A null part throws
                // NullReferenceException here.
                sb.AppendFormat("\\{0}", pathPart.Replace("\\", "_"));
            }
            return ReplaceInvalidPathChars(sb.ToString());
        }

        /// <summary>
        /// Базовая, ознаменующая значимое функциональное изменение, версия программы
        /// либо версия, создающая несовместимость по БД.
        /// Пример:
        /// Версия программы: 4.2.345
        /// Базовая версия: 4.2
        /// При обновлении если базовая версия равна, то мы увеличиваем последнюю цифру
        /// </summary>
        public static string BaseVersion
        {
            get
            {
                string[] versionComp = VersionComp;
                if (versionComp == null || versionComp.Length < 2)
                {
                    return null;
                }
                return versionComp[0] + "." + versionComp[1];
            }
        }

        /// <summary>
        /// Версия базы данных
        /// Формат версии: Основная версия.версия для обновления.<b>версия БД</b>
        /// Если это часть базовой версии, то она является последней и продолжает список с обязательным разделением ._.
        /// </summary>
        public static string DataBaseVersion
        {
            get
            {
                string[] versionComp = VersionComp;
                if (versionComp == null || versionComp.Length < 3)
                {
                    return null;
                }
                return versionComp[0] + "." + versionComp[2];
            }
        }

        public static string Version
        {
            get
            {
                // If GetEntryAssembly returns null, GetVersion returns null too, and so do the
                // version properties built on it.
                return GetVersion(Assembly.GetEntryAssembly());
            }
        }

        /// <summary>
        /// Получает версию сборки
        /// </summary>
        /// <param name="assembly">Сборка</param>
        /// <returns>Версия</returns>
        public static string GetVersion(Assembly assembly)
        {
            if (assembly == null)
            {
                return null;
            }
            // Only AssemblyFileVersionAttribute is read, not AssemblyVersion. If the assembly has
            // no such attribute, null is returned.
            object[] versionObjects = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true);
            if (versionObjects == null || versionObjects.Length < 1)
            {
                return null;
            }
            AssemblyFileVersionAttribute attribute = (AssemblyFileVersionAttribute) versionObjects[0];
            return attribute.Version;
        }

        private static string[] VersionComp
        {
            get
            {
                // The version is read and split again on every access; nothing is cached.
                string ver = Version;
                if (ver == null)
                {
                    return null;
                }
                return ver.Split('.');
            }
        }
    }
}
