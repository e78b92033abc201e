/*
 * Builds the CommandArguments that domain commands receive. Each Create overload fills the
 * connection string and command timeout from shared settings, copies whichever of arguments, code
 * and caching flag it is given, and then records the client version through AddClickOnceVersion.
 * Overloads without a code parameter leave Code unset, and the overload without an isCaching
 * parameter turns caching on. Callers may still change Arguments or Code on the returned object
 * before passing it to DomainProxy.
 */
namespace Allabex.DwhCore.DomainObjectsManagers
{
    using Configuration;
    using Data;
    using DomainObjects;
    using System.Deployment.Application;

    public static class CommandArgumentsBuilder
    {
        /// <summary>
        /// Full form: the caller supplies the arguments, the code that DomainProxy uses as the
        /// cache key, and the caching flag.
        /// </summary>
        public static CommandArguments Create(object[] arguments, string code, bool isCaching)
        {
            var commandArguments = new CommandArguments();
            commandArguments.ConnectionString = ConnectionStrings.Instance;
            commandArguments.CommandTimeout = CoreSettings.App.CommandTimeout;
            commandArguments.Arguments = arguments;
            commandArguments.Code = code;
            commandArguments.IsCaching = isCaching;

            AddClickOnceVersion(commandArguments);

            return commandArguments;
        }

        /// <summary>
        /// Same as the three-parameter form with isCaching fixed to true, so its results are cached
        /// whenever caching is also enabled in the application settings.
        /// </summary>
        public static CommandArguments Create(object[] arguments, string code)
        {
            var commandArguments = new CommandArguments();
            commandArguments.ConnectionString = ConnectionStrings.Instance;
            commandArguments.CommandTimeout = CoreSettings.App.CommandTimeout;
            commandArguments.Arguments = arguments;
            commandArguments.Code = code;
            commandArguments.IsCaching = true;

            AddClickOnceVersion(commandArguments);

            return commandArguments;
        }

        /// <summary>
        /// Leaves Code unset, so DomainProxy has no cache key from the caller.
        /// </summary>
        public static CommandArguments Create(object[] arguments, bool isCaching)
        {
            var commandArguments = new CommandArguments();
            commandArguments.ConnectionString = ConnectionStrings.Instance;
            commandArguments.CommandTimeout = CoreSettings.App.CommandTimeout;
            commandArguments.Arguments = arguments;
            commandArguments.IsCaching = isCaching;

            AddClickOnceVersion(commandArguments);

            return commandArguments;
        }

        /// <summary>
        /// Leaves both Arguments and Code unset; callers such as DocumentController fill them in
        /// afterwards.
        /// </summary>
        public static CommandArguments Create(bool isCaching)
        {
            var commandArguments = new CommandArguments();
            commandArguments.ConnectionString = ConnectionStrings.Instance;
            commandArguments.CommandTimeout = CoreSettings.App.CommandTimeout;
            commandArguments.IsCaching = isCaching;

            AddClickOnceVersion(commandArguments);

            return commandArguments;
        }

        /// <summary>
        /// Records which client build issued the command. A network-deployed install reports its
        /// deployment version and update folder. A debug run reports "Debug". Any other run reports
        /// the product version. Only the first case sets an update location.
        /// </summary>
        private static void AddClickOnceVersion(CommandArguments commandArguments)
        {
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                commandArguments.ClickOnceVersion = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();

                var absoluteUri = ApplicationDeployment.CurrentDeployment.UpdateLocation.AbsoluteUri;

                // Keeps everything before the last '/', which drops the manifest file name and
                // leaves the folder, e.g. "a/b/App.application" gives "a/b".
                commandArguments.ClickOnceUpdateLocation = absoluteUri.Substring(0, absoluteUri.LastIndexOf('/'));
            }
            else if (CoreSettings.Parameters.IsDebug)
            {
                commandArguments.ClickOnceVersion = "Debug";
                commandArguments.ClickOnceUpdateLocation = null;
            }
            else
            {
                commandArguments.ClickOnceVersion = System.Windows.Forms.Application.ProductVersion;
                commandArguments.ClickOnceUpdateLocation = null;
            }
        }
    }
}
