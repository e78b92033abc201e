using System.Drawing;

namespace Allabex.DwhCore.Utils
{
    using Allabex.DwhCore.Interfaces;
    /// <summary>
    /// Загрузка иконок и картинок из ресурсов
    /// </summary>
    public class ResourceHelper : IResourceHelper
    {
        
        /// <summary>
        /// Загрузка иконки
        /// </summary>
        /// <param name="iconName">название иконки</param>
        /// <returns>иконка</returns>
        public Icon LoadIcon(string iconName)
        {
           return Allabex.DwhCore.ResourcesHelper.ResourceHelper.LoadIcon(iconName);
        }

        /// <summary>
        /// Загрузка картинки
        /// </summary>
        /// <param name="imageName">название картинки</param>
        /// <returns>картинка</returns>
        public Image LoadImage(string imageName){
           return Allabex.DwhCore.ResourcesHelper.ResourceHelper.LoadImage(imageName);
        }
    }
}
