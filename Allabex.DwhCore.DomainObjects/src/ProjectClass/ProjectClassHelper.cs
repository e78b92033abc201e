/*
 * Builds a ProjectClass from six values, each fetched through QueryHelper by an object key and a
 * property key. GetProjectClass rejects missing arguments and then calls the static
 * LoadProjectClass, which callers holding only a connection string and timeout can also use
 * directly.
 */
using System;
using Allabex.DwhCore.Data;

namespace Allabex.DwhCore.DomainObjects.ProjectClass
{
    public class ProjectClassHelper
    {
        /// <summary>
        /// Checks the arguments before opening any connection, so callers get a readable message.
        /// </summary>
        public ProjectClass GetProjectClass(CommandArguments commandArguments)
        {
            if (commandArguments == null)
            {
                // This is thrown as a plain Exception, so callers cannot catch it by a narrower
                // type.
                throw new Exception("Невозможно получить объект инициализации комплекса, т.к. агрументы команды не инициализированы");
            }

            // A null and an empty connection string are both rejected with the same message, while
            // the timeout is passed on unchecked.
            if (String.IsNullOrEmpty(commandArguments.ConnectionString))
            {
                throw new Exception("Невозможно получить объект инициализации комплекса, т.к. строка соединения не инициализирована");
            }

            return LoadProjectClass(commandArguments.ConnectionString, commandArguments.CommandTimeout);
        }
        
        /// <summary>
        /// Runs six separate reads in sequence. The first failure propagates, and no partial object
        /// is returned.
        /// </summary>
        public static ProjectClass LoadProjectClass(string connectionString, int commandTimeout)
        {
            // Four values come from the PROJECT object, and the navigator and menu queries come
            // from NAVIGATOR_PK. The initializer reads them in the listed order.
            return new ProjectClass
                {
                    Name = QueryHelper.GetUserObjectPropertyValue(connectionString, commandTimeout, "PROJECT", "TITLE"),
                    Version = QueryHelper.GetUserObjectPropertyValue(connectionString, commandTimeout, "PROJECT", "VERSION"),
                    NavigatorQuery = QueryHelper.GetUserObjectPropertyValue(connectionString, commandTimeout, "NAVIGATOR_PK", "INIT_OBJECT_METHOD_SMART"),
                    MainMenuQuery = QueryHelper.GetUserObjectPropertyValue(connectionString, commandTimeout, "NAVIGATOR_PK", "INIT_MENU_METHOD_SMART"),
                    StartUpMethod = QueryHelper.GetUserObjectPropertyValue(connectionString, commandTimeout, "PROJECT", "OBJECT_INIT_METHOD"),
                    StartUpMethodWeb = QueryHelper.GetUserObjectPropertyValue(connectionString, commandTimeout, "PROJECT", "OBJECT_INIT_METHOD_WEB")
                };
        }
    }
}
