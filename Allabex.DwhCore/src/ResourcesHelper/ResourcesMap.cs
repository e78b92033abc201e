using System;
using System.Collections.Specialized;
using System.Reflection;
using Allabex.DwhCore.Utils;
using System.IO;

namespace Allabex.DwhCore.ResourcesHelper
{
    /// <summary>
    /// Определяет сборку ресурсов
    /// </summary>
    public class ResourcesMap
    {
        /// <summary>
        /// Собствнно Сборка ресурсов.
        /// </summary>
        public Assembly Assembly { get; protected set; }
        
        /// <summary>
        /// Сборка ресурсов по умолчанию.
        /// </summary>
        public Assembly DefaultAssembly { get; private set; }


        /// <summary>
        /// Конструктор для определения сборки ресурсов
        /// </summary>
        /// <param name="resourcesAssembly"></param>
        public ResourcesMap(Assembly resourcesAssembly)
        {
            Assembly = resourcesAssembly;
            try
            {
                DefaultAssembly = Assembly.Load("Allabex.Core.Resources");
            }
            catch(System.IO.FileNotFoundException)
            {  }
            catch (Exception ex)
            {
                ErrorHelper.LogError("Ошибка загрузки ресурсов по умолчанию", ex);
            }
        }

        /// <summary>
        /// Метод инициализации менеджера ресурсов .
        /// </summary>
        public static void Initialize()
        {
            ResourceHelper.Initialize(new ResourcesMap(null));
        }

        /// <summary>
        /// Метод инициализации менеджера ресурсов .
        /// </summary>
        /// <param name="resourcesAssembly">Сборка, в которой будут храниться ресурсы</param>
        public static void Initialize(Assembly resourcesAssembly)
        {
            ResourceHelper.Initialize(new ResourcesMap(resourcesAssembly));
        }

        /// <summary>
        /// Словарь переопределения ресурсов изображений.
        /// </summary>
        protected virtual StringDictionary OverloadedImages
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Возвращает OverloadedImages(image).
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public virtual String GetMappedImage(String image)
        {
            if (OverloadedImages != null && OverloadedImages.ContainsKey(image)) return OverloadedImages[image];
            return null;
        }
    }
}
