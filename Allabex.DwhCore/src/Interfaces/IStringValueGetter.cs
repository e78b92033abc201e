namespace Allabex.DwhCore.Interfaces
{
  /// <summary>
  /// Интерфейс с методом для полуачения строки-значения 
  /// </summary>
  public interface IStringValueGetter
  {
    string GetStringValue(string valName);
  }
}
