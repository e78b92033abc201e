using System;
using System.Diagnostics;
using System.Reflection;

namespace Allabex.ASP.Core.Runtime
{
    /// <summary>
    /// Сведения о процессе и сборке ядра. Inside ASP.NET there is no entry assembly, so the
    /// executable is then the host process' file.
    /// </summary>
    public static class AppHostInfo
    {
        /// <summary>
        /// Путь к исполняемому файлу приложения.
        /// </summary>
        public static string ExecutableFile
        {
            get
            {
                var entry = Assembly.GetEntryAssembly();
                if (entry != null)
                    return entry.Location;
                try
                {
                    return Process.GetCurrentProcess().MainModule.FileName;
                }
                catch
                {
                    return AppDomain.CurrentDomain.FriendlyName;
                }
            }
        }

        /// <summary>
        /// Полное имя сборки ядра.
        /// </summary>
        public static string AssemblyQualifiedName
        {
            get { return typeof(AppHostInfo).Assembly.FullName; }
        }

        /// <summary>
        /// Сведения о версии файла сборки ядра.
        /// </summary>
        public static FileVersionInfo FileVersion
        {
            get { return FileVersionInfo.GetVersionInfo(typeof(AppHostInfo).Assembly.Location); }
        }
    }
}
