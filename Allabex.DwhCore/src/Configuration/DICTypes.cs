using System.ComponentModel;
namespace Allabex.DwhCore.Configuration
{
  /// <summary>
  /// Перечисление для параметров справочника
  /// </summary>
  public enum DICTypes
  {
    /// <summary>
    /// Многострочный
    /// </summary>
    [Description("Многострочный")]
    ssgear = 0,
    /// <summary>
    /// Однострочный
    /// </summary>
    [Description("Однострочный")]
    spreadsheet = 1,
  }
}
