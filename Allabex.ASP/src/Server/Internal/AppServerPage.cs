/*
 * Returns the text of an HTML page stored as an embedded resource in this assembly.
 */
using System.IO;

namespace Allabex.ASP.Server.Internal
{
  /// <summary>
  /// Базовая страница для выполнения запросов к методам на сервере.
  /// </summary>
  internal class AppServerPage
  {
    /// <summary>
    /// Возвращает HTML-разметку страницы из ресурсов сборки.
    /// </summary>
    public static string GenerateHtml()
    {
      // GetManifestResourceStream returns null when the resource name is absent, and the
      // StreamReader constructor then throws ArgumentNullException.
      using (StreamReader reader = new StreamReader(
        typeof(AppServerPage).Assembly.GetManifestResourceStream("Allabex.ASP.Server.Internal.appserver.html")
        ))
      {
        return reader.ReadToEnd();
      }
    }
  }
}
