namespace Allabex.DwhCore.Data
{
  /// <summary>
  /// Перечисление типов пользователей
  /// </summary>
  public enum UserTypeEnum
  {
    NONE = 0,
    USER = 1,
    ADV_USER = 2,
    ADMIN = 4,
  }
}
