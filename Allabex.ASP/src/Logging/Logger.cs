/*
 * Routes each message to NLog, to the Windows event log, or to console and trace output, depending
 * on state. Before Initialize succeeds, every Log call only displays the text. Once Initialized is
 * set, a missing or throwing NLog logger sends the message to the event log under Name, and the
 * message is also displayed. A failing event log write is displayed as an error instead.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.IO;
using Allabex.ASP.Core.Runtime;

#endregion

namespace Allabex.ASP.Logging
{
  public static class Logger
  {
    #region Instance

    private static ILogger logger;

    static Logger()
    {
      // Name defaults to the executable's file name without its extension. Initialize(string) or
      // the setter can replace it before messages reach the event log.
      Name = Path.GetFileNameWithoutExtension(AppHostInfo.ExecutableFile);
    }

    /// <summary>
    /// Source name used for EventLog.
    /// </summary>
    public static string Name { get; set; }

    public static bool Initialized { get; private set; }

    #endregion

    public static void Initialize()
    {
      // Calls after a successful one do nothing. A failed attempt leaves Initialized false, so a
      // later call tries again.
      if (!Initialized)
      {
        try
        {
          logger = NLogLogger.Initialize();
          // Set even when the returned logger is null, which sends later messages to the event log
          // rather than only to the display.
          Initialized = true;
        }
        catch
        {
          Initialized = false;
        }
      }
    }

    public static void Initialize(string name)
    {
      if (!Initialized)
      {
        // The supplied name is ignored once logging is initialized.
        Name = name;
        Initialize();
      }
    }

    /// <summary>
    /// Информация о работе
    /// </summary>
    /// <param name="text">текст</param>
    public static void LogInfo(string text)
    {
      if (text == null)
      {
        return;
      }

      // Trailing line breaks are stripped, so "done\r\n" becomes "done". Null text is dropped
      // without any output.
      text = text.TrimEnd('\r', '\n');

      if (Initialized)
      {
        if (logger != null)
        {
          try
          {
            logger.LogInfo(text);
          }
          catch
          {
            // An NLog failure sends only this message to the event log. The NLog logger is still
            // tried for later calls.
            InfoToEventLog(text);
          }
        }
        else
        {
          InfoToEventLog(text);
        }
      }
      else
      {
        DisplayInfo(text);
      }
    }

    /// <summary>
    /// Предупреждение или Event
    /// </summary>
    /// <param name="text">текст</param>
    public static void LogWarning(string text)
    {
      if (text == null)
      {
        return;
      }

      text = text.TrimEnd('\r', '\n');

      if (Initialized)
      {
        if (logger != null)
        {
          try
          {
            logger.LogWarning(text);
          }
          catch
          {
            WarningToEventLog(text);
          }
        }
        else
        {
          WarningToEventLog(text);
        }
      }
      else
      {
        DisplayWarning(text);
      }
    }

    /// <summary>
    /// Ошибка
    /// </summary>
    /// <param name="text">текст</param>
    public static void LogError(string text)
    {
      if (text == null)
      {
        return;
      }

      text = text.TrimEnd('\r', '\n');

      if (Initialized)
      {
        if (logger != null)
        {
          try
          {
            logger.LogError(text);
          }
          catch
          {
            ErrorToEventLog(text);
          }
        }
        else
        {
          ErrorToEventLog(text);
        }
      }
      else
      {
        DisplayError(text);
      }
    }

    public static void LogError(Exception error)
    {
      LogError(error.ToString());
    }


    private static void InfoToEventLog(string text)
    {
      try
      {
        EventLog.WriteEntry(Name, text, EventLogEntryType.Information);
        DisplayInfo(text);
      }
      catch (Exception error)
      {
        // The event log failure and the original text are displayed together as an error, so the
        // message still appears.
        text = "Ошибка записи в системный журнал событий!" + Environment.NewLine + text +
               Environment.NewLine + error.ToString();
        DisplayError(text);
      }
    }

    private static void WarningToEventLog(string text)
    {
      try
      {
        EventLog.WriteEntry(Name, text, EventLogEntryType.Warning);
        DisplayWarning(text);
      }
      catch (Exception error)
      {
        text = "Ошибка записи в системный журнал событий!" + Environment.NewLine + text +
               Environment.NewLine + error.ToString();
        DisplayError(text);
      }
    }

    private static void ErrorToEventLog(string text)
    {
      try
      {
        EventLog.WriteEntry(Name, text, EventLogEntryType.Error);
        DisplayError(text);
      }
      catch (Exception error)
      {
        text = "Ошибка записи в системный журнал событий!" + Environment.NewLine + text +
               Environment.NewLine + error.ToString();
        DisplayError(text);
      }
    }

    private static void DisplayInfo(string text)
    {
      Console.WriteLine("Info: " + text);
      Trace.WriteLine("Info: " + text);
    }

    private static void DisplayWarning(string text)
    {
      Console.WriteLine("Warn: " + text);
      Trace.WriteLine("Warn: " + text);
    }

    private static void DisplayError(string text)
    {
      Console.WriteLine("Error: " + text);
      Trace.WriteLine("Error: " + text);
    }
  }
}
