/*
 * Lists the comma-separated parameter names that PluginHandler resolves for a plugin.
 */
namespace Allabex.DwhCore.Plugins
{
    using System;

    public class PluginArgumentsAttribute : Attribute
    {
        public string Arguments;
		
		public PluginArgumentsAttribute(string methodParameters)
		{
			Arguments = methodParameters;
		}
		
    }
}
