using System;
using System.Configuration;

namespace Allabex.ASP.Core.Configuration
{
    /// <summary>
    /// Base for a settings section read from a System.Configuration Configuration. Save writes the
    /// changed values back to that configuration, Refresh makes the next read go to the file, and
    /// Reset puts the default values back.
    /// </summary>
    public abstract class ConfigurationSettingsBase : ConfigurationSection, IConfigurationSettings
    {
        /// <summary>
        /// Конфигурация, из которой прочитана секция.
        /// </summary>
        public System.Configuration.Configuration Configuration
        {
            get { return CurrentConfiguration; }
        }

        public virtual void Save()
        {
            Configuration.Save(ConfigurationSaveMode.Modified);
        }

        public virtual void Refresh()
        {
            ConfigurationManager.RefreshSection(SectionInformation.SectionName);
        }

        public virtual void Reset()
        {
            GetDefaultValues().CopyTo(this);
        }

        public abstract void CopyTo(ConfigurationSettingsBase settings);
        public abstract ConfigurationSettingsBase Copy();
        public abstract ConfigurationSettingsBase GetDefaultValues();

        public virtual object Clone()
        {
            return Copy();
        }

        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
