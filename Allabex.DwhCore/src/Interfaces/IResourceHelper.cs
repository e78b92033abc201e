using System.Drawing;

namespace Allabex.DwhCore.Interfaces
{
  /// <summary>
  /// Сервис по получению графических и других ресурсов
  /// </summary>
  public interface IResourceHelper
  {    
    /// <summary>
    /// Загружает иконку по заданному имени
    /// </summary>
    /// <param name="name">Имя иконки</param>
    /// <returns>Иконка</returns>
    Icon LoadIcon(string name);
    
    /// <summary>
    /// Загружает изображение по заданному имени
    /// </summary>
    /// <param name="name">Имя изображения</param>
    /// <returns>Изображение</returns>
    Image LoadImage(string name);
  }
}
