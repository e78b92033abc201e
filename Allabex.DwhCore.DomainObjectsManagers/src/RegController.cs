/*
 * Static entry points that run registration helper methods through the domain proxy. GetUserType
 * reads the current user's type and stores it in the shared static ConnectionStrings.UserType,
 * where later code can read it. VerifyDataBaseClickOnceVersion sends the client's ClickOnce
 * version to the helper and hands back the string the helper returns. Both build their arguments
 * from the schema caching setting.
 */
using System;
using Allabex.DwhCore.Configuration;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;
using Allabex.DwhCore.Utils;

namespace Allabex.DwhCore.DomainObjectsManagers
{
    public class RegController
    {
        public static void GetUserType()
        {
            CommandArguments commandArguments = CommandArgumentsBuilder.Create(CoreSettings.App.IsSchemaCaching);
            var domainCommand = new DomainCommand<QueryResult>(new RegHelper().GetUserType);
            var domainProxy = new DomainProxy<QueryResult>();
            Loggers.Main.Info("Определение типа пользователя " + commandArguments);
            var queryResult = domainProxy.ExecuteCommand(domainCommand, commandArguments);
            // The query result is cast straight to the enum, so the helper must return a value
            // that fits UserTypeEnum.
            var userType = (UserTypeEnum) queryResult.Result;
            // An unknown user is not refused: the role falls back to USER and the error is shown,
            // so login goes on with minimal rights.
            if (userType == UserTypeEnum.NONE)
            {
                userType = UserTypeEnum.USER;
                ErrorHelper.ShowAndLogError("Тип пользователя не определен.",
                    new Exception(
                        "Пользователь не зарегистрирован в комплексе.\r\nБудет произведен вход с минимальными правами."
                        ));
            }
            // Set even after the fallback, so this shared value ends up holding USER rather than
            // NONE.
            ConnectionStrings.UserType = userType;
        }

        public static string VerifyDataBaseClickOnceVersion()
        {
            CommandArguments commandArguments = CommandArgumentsBuilder.Create(CoreSettings.App.IsSchemaCaching);
            // Whatever arguments the builder set are replaced by a one-element array holding only
            // the version the arguments object carries.
            commandArguments.Arguments = new object[] {commandArguments.ClickOnceVersion};
            var domainCommand = new DomainCommand<string>(new RegHelper().VerifyDataBaseClickOnceVersion);
            var domainProxy = new DomainProxy<string>(); 
            return domainProxy.ExecuteCommand(domainCommand, commandArguments);
        }
    }
}
