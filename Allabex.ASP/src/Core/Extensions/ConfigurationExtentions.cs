using System;
using System.Configuration;
using System.IO;

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Расширения для работы с файлом конфигурации
    /// </summary>
    public static class ConfigurationExtentions
    {
        /// <summary>
        /// Определить файл конфигурации Web или Windows приложения
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static Boolean IsWebConfiguration( this System.Configuration.Configuration configuration )
        {
            return Path.GetFileName( configuration.FilePath ).Equals( "Web.config", StringComparison.CurrentCultureIgnoreCase );
        }
    }
}
