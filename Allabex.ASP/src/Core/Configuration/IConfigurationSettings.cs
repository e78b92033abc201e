/*
 * Contract for a cloneable settings object bound to a System.Configuration.Configuration, with
 * save, refresh, reset, copy and default-value members.
 */
using System;
using System.Configuration;

namespace Allabex.ASP.Core.Configuration
{
    public interface IConfigurationSettings : ICloneable
    {
        System.Configuration.Configuration Configuration { get; }

        void Save();
        void Refresh();
        void Reset();

        void CopyTo(ConfigurationSettingsBase settings);
        ConfigurationSettingsBase Copy();
        ConfigurationSettingsBase GetDefaultValues();
    }
}
