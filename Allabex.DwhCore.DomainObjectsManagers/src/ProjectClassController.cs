/*
 * Loads the project class object by running one helper method through the domain proxy, using
 * arguments keyed as PROJECT_CLASS with no parameters.
 */
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.DomainObjects.ProjectClass;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjectsManagers
{
    public class ProjectClassController
    {
        public static ProjectClass GetProjectClass()
        {
            // An empty parameter array is passed, so the helper gets its context only from the key
            // and flag.
            var CommandArgs = CommandArgumentsBuilder.Create(new object[0], "PROJECT_CLASS", false);
            var projectClassHelper = new ProjectClassHelper();
            var Command = new DomainCommand<ProjectClass>(projectClassHelper.GetProjectClass);
            var proxy = new DomainProxy<ProjectClass>();
            Loggers.Main.Info("Получение объекта инициализации комплекса " + CommandArgs);
            return proxy.ExecuteCommand(Command, CommandArgs);
        }
    }
}
