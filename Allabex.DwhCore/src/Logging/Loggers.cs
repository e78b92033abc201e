/*
 * Builds one shared NLog configuration in code and hands out wrappers around named NLog loggers.
 * CreateDefaultLogger names the default logger after the entry assembly, prunes old .txt files in
 * the Logs folder and registers a daily file target. Each CreateLogger call adds a file target, an
 * optional console target and a rule for one logger name to that same configuration, then
 * reassigns it to LogManager. The console choice is a static flag that must be set before the
 * CreateLogger call it should affect.
 */
namespace Allabex.DwhCore.Logging
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using Allabex.DwhCore.Utils;

    using NLog;
    using NLog.Config;
    using NLog.Targets;

    #endregion

    /// <summary>
    /// Фабрика логгеров.
    /// </summary>
    public static class Loggers
    {

        #region static Methods

        /// <summary>
        /// Mirrors NLog's level names so callers need not reference NLog. CreateLogger maps each
        /// member to the NLog level of the same name, and Off, like any value outside the enum,
        /// disables the rule's output.
        /// </summary>
        public enum LogLevel
        {
            Debug,
            Error,
            Fatal,
            Info,
            Off,
            Trace,
            Warn
        }
        /// <summary>
        /// Создает простейший файловый логгер с минимальным уровнем Info
        /// </summary>
        public static void CreateDefaultLogger(bool addConsoleTarget)
        {
            // The flag is static and never reset, so it also adds console output to every later
            // CreateLogger call, not only to the default logger.
            m_addConsoleTarget = addConsoleTarget;
            CreateDefaultLogger(LogLevel.Info);
        }
        public static void CreateDefaultLogger()
        {
            CreateDefaultLogger(LogLevel.Info);
        }

        /// <summary>
        /// Создает простейший файловый логгер
        /// </summary>
        public static void CreateDefaultLogger(LogLevel minLevel)
        {
            // When there is no entry assembly, the default name keeps its initial value, and
            // GetLogger() later uses that same name.
            var assembly = System.Reflection.Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                m_defaultLoggerName = assembly.GetName().Name;
            }
            // Pruning runs before the new target exists and keeps at most MAX_LOG_FILES - 1 older
            // .txt files, which leaves room for today's file.
            PrepareLogsDirectory(Loggers.LogDirectory);
            // NLog renders the date layout at write time, so a new file named log, then yyyyMMdd,
            // then .txt is started each day. This path passes no archive settings, so these daily
            // files are never split by size.
            string fileName = Loggers.LogFilePattern + LOG_FILE_FORMAT;
            CreateLogger(m_defaultLoggerName, fileName, minLevel);
        }

        public static void CreateLogger(string name, string fileName, LogLevel minLevel)
        {
            // Zero archive files turns size-based archiving off, and the size argument is then
            // ignored.
            CreateLogger(name, fileName, minLevel, 0L, 0);
        }

        public static void CreateLogger(string name, string fileName, LogLevel minLevel, int maxArchiveFiles)
        {
            CreateLogger(name, fileName, minLevel, ARCHIVE_ABOVE_SIZE, maxArchiveFiles);
        }

        public static void CreateLogger(string name, string fileName, LogLevel minLevel, long archiveAboveSize, int maxArchiveFiles)
        {
            if (m_configuration == null)
            {
                m_configuration = new LoggingConfiguration();
            }
            string targetName = name + ".FileTarget";
            // A second call for the same name changes nothing, even with a different file or
            // level, because the first target and rule stay in place.
            if (m_configuration.FindTargetByName(targetName) != null)
            {
                return;
            }
            var target = new FileTarget
                             {
                                 Name = targetName,
                                 FileName = fileName,
                                 Header =
                                     "==================================================${newline}${longdate} LogConfiguration${newline}",
                                 Layout =
                                     "--------------------------------------------------${newline}${longdate} ${level} [thread:${threadid}] ${message}  ${exception:format=ToString}${newline}"
                             };
            if (maxArchiveFiles > 0)
            {
                target.ArchiveAboveSize = archiveAboveSize;
                target.ArchiveNumbering = ArchiveNumberingMode.Sequence;
                int index = fileName.LastIndexOf('.');
                // The archive number goes before the extension: Logs\app.txt becomes
                // Logs\app.{#}.txt, giving numbered files such as app.1.txt. A name without a dot
                // gets .{#} appended instead.
                target.ArchiveFileName = index < 0 ? fileName + ".{#}" : fileName.Insert(index, ".{#}");
                target.MaxArchiveFiles = maxArchiveFiles;
            }
            m_configuration.AddTarget(target.Name, target);

            NLog.LogLevel logLevel;
            switch (minLevel)
            {
                case LogLevel.Debug:
                    logLevel = NLog.LogLevel.Debug;
                    break;
                case LogLevel.Error:
                    logLevel = NLog.LogLevel.Error;
                    break;
                case LogLevel.Fatal:
                    logLevel = NLog.LogLevel.Fatal;
                    break;
                case LogLevel.Info:
                    logLevel = NLog.LogLevel.Info;
                    break;
                case LogLevel.Trace:
                    logLevel = NLog.LogLevel.Trace;
                    break;
                case LogLevel.Warn:
                    logLevel = NLog.LogLevel.Warn;
                    break;
                default:
                    logLevel = NLog.LogLevel.Off;
                    break;
            }

            // The logger name serves as the rule's name pattern. Messages at logLevel and above go
            // to the file target.
            var rule = new LoggingRule(name, logLevel, target);
            m_configuration.LoggingRules.Add(rule);

            if (m_addConsoleTarget)
            {
                targetName = name + ".ConsoleTarget";
                if (m_configuration.FindTargetByName(targetName) != null)
                {
                    return;
                }
                var conTarget = new ConsoleTarget()
                {
                    Name = targetName,
                    Header =
                        "==================================================${newline}${longdate} LogConfiguration${newline}",
                    Layout =
                        "--------------------------------------------------${newline}${longdate} ${level} [thread:${threadid}] ${message}  ${exception:format=ToString}${newline}"
                };
                m_configuration.AddTarget(conTarget.Name, conTarget);
                rule = new LoggingRule(name, logLevel, conTarget);
                m_configuration.LoggingRules.Add(rule);
            }

            // Reassigning the configuration on each call is what makes NLog apply the targets and
            // rules added so far, including to loggers obtained earlier.
            LogManager.Configuration = m_configuration;
        }

        /// <summary>
        /// Подготовка папки для логов
        /// </summary>
        /// <param name="path">Путь к папке</param>
        public static void PrepareLogsDirectory(string path)
        {
            PrepareLogsDirectory(path, "*.txt", MAX_LOG_FILES);
        }

        /// <summary>
        /// Подготовка папки для логов
        /// </summary>
        /// <param name="path">Путь к папке</param>
        public static void PrepareLogsDirectory(string path, string pattern, int maxLogFiles)
        {
            // Every failure, such as a missing folder or denied access, is swallowed, so preparing
            // the folder cannot throw to the caller.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                List<FileInfo> files =
                    new List<FileInfo>(
                        dir.GetFiles(pattern));

                if (maxLogFiles <= 0)
                {
                    // A non-positive limit is raised to 1, which deletes every matching file.
                    maxLogFiles = 1;
                }
                if (files.Count < maxLogFiles)
                {
                    return;
                }
                else
                {
                    // Files are ordered by last access time, oldest first, so the least recently
                    // used files are deleted first.
                    files.Sort((x, y) => x.LastAccessTime.CompareTo(y.LastAccessTime));

                    var fails = 0;
                    // Deletion continues until the count is one below the limit. With 12 files and
                    // a limit of 10, three are removed and nine remain.
                    while (files.Count >= maxLogFiles)
                    {
                        try
                        {
                            File.Delete(files[0].FullName);
                        }
                        catch (Exception)
                        {
                            // A file that cannot be deleted is still dropped from the list so the
                            // loop moves on. After the third failure the loop stops and the
                            // remaining files stay.
                            fails++;
                            if (fails == 3)
                                break;
                        }
                        files.RemoveAt(0);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion static Methods

        public static NLogWrapper GetLogger()
        {
            return GetLogger(m_defaultLoggerName);
        }
        public static NLogWrapper GetLogger(string name)
        {
            // Each call builds a new wrapper around whatever NLog returns for the name; a name
            // that no rule matches writes nothing.
            return new NLogWrapper(LogManager.GetLogger(name));
        }

        #region Public Properties

        /// <summary>
        /// Логгер по умолчанию.
        /// </summary>
        public static ILogger Main
        {
            get
            {
                // Main creates a new wrapper on every access rather than returning a cached
                // instance.
                return GetLogger();
            }
        }

        public static string LogDirectory
        {
            get
            {
                return Path.Combine(PathHelper.ApplicationPath, LOG_FOLDER);
            }
        }
        public static string LogFilePattern
        {
            get
            {
                // This is a path prefix without an extension; CreateDefaultLogger appends the date
                // layout and .txt to it.
                return Path.Combine(LogDirectory, LOG_FILE);
            }
        }

        public const long ARCHIVE_ABOVE_SIZE = 1 * 1024 * 1024;//1 Mb

        public const int MAX_LOG_FILES = 10;
        private const string LOG_FOLDER = "Logs";
        private const string LOG_FILE = "log";
        private const string LOG_FILE_FORMAT = "${date:format=yyyyMMdd}.txt";
        #endregion //Public Properties

        /// <summary>
        /// CreateDefaultLogger replaces this with the entry assembly name; GetLogger() and Main
        /// read it.
        /// </summary>
        private static string m_defaultLoggerName = "Allabex.Default";
        #region Private Fields
        /// <summary>
        /// Создавать поток консоли
        /// </summary>
        private static bool m_addConsoleTarget;

        /// <summary>
        /// Конфигурация логгеров.
        /// </summary>
        private static LoggingConfiguration m_configuration;
        #endregion //Private Fields

    }
}
