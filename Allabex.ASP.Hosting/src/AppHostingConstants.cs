namespace Allabex.ASP.Hosting
{
  public static class AppHostingConstants
  {
    /// <summary>
    /// Endpoint page.
    /// </summary>
    public static readonly string ENDPOINT = "app.ashx";
    /// <summary>
    /// Endpoint development page.
    /// </summary>
    public static readonly string ENDPOINT_DEV = "app_dev.ashx";

    /// <summary>
    /// Base directory name for apps to run in the metasystem.
    /// </summary>
    public static readonly string APPS_BASEDIR = "APPS";

    /// <summary>
    /// Delimiter between an app's name and version.
    /// </summary>
    public static readonly char APPNAMEVERSION_DELIMITER = '_';
  }
}
