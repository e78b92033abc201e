/*
 * Saves one grid setting by wrapping GridHelper.SaveGridSettings in a domain command and running
 * it through a DomainProxy.
 */
using Allabex.DwhCore.DomainObjects;

namespace Allabex.DwhCore.DomainObjectsManagers
{
    public class GridController
    {
        public void SaveGridSettings(string documentCode,string SettingName,string settingValue)
        {
            // The values go in the order code, name, value; for code "INV" the second argument is
            // "INV gridSetting".
            CommandArguments args = CommandArgumentsBuilder.Create(new object[] { documentCode, SettingName, settingValue }, documentCode + " gridSetting", false);
            GridHelper helper = new GridHelper();
            DomainCommand<object> command = new DomainCommand<object>(helper.SaveGridSettings);
            DomainProxy<object> proxy = new DomainProxy<object>();
            proxy.ExecuteCommand(command, args);
        }
    }
}
