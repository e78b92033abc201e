/*
 * Wraps two stored procedures: one lists the object methods callable through SMART, and the other
 * runs one method by object name, method name and parameter text. Both run through
 * QueryHelper.ExecuteDataTable and rewrap any failure in an Exception that keeps the original as
 * its inner exception.
 */
using System;
using System.Data;
using Allabex.DwhCore.Data;

namespace Allabex.DwhCore.DomainObjects
{
    /// <summary>
    /// Оболочка процедуры, описывающей вызов методов из БД
    /// </summary>
    public class ObjectMethodsManagerHelper
    {
        // Получение методов объектов, доступных через SMART
        public DataTable GetObjectMethods(CommandArguments args)
        {
            DataTable dt;

            string command = @"exec [OM_GetObjectMethodList]";

            try
            {
                // Выполнение запроса на получение мета-информации о методах объектов пользователя
                dt = QueryHelper.ExecuteDataTable(args.ConnectionString, args.CommandTimeout, command);

            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при получении таблицы описания методов.", ex);

            }
            return dt;
        }

        // Выполнение метода объекта
        public object ExecuteObjectMethod(CommandArguments args)
        {
            DataTable dt;

            // At least three arguments are needed. A shorter list fails here, outside the try, so
            // that error is not rewrapped. The names are quoted with doubled apostrophes, and the
            // parameters go in as an N'' Unicode literal or as bare null.
            string command = string.Format("exec [OM_ExecuteObjectMethod] @ObjectName = '{0}' , @MethodName = '{1}', @Parms = {2}",
                ToSqlString(args.Arguments[0]), ToSqlString(args.Arguments[1]), ToSqlLiteral(args.Arguments[2]));

            try
            {
                dt = QueryHelper.ExecuteDataTable(args.ConnectionString, args.CommandTimeout, command);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при выполнении метода объекта", ex);
            }
            // The result table is returned typed as object.
            return dt;
        }

        private static string ToSqlString(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        private static string ToSqlLiteral(object value)
        {
            // Both null and DBNull give the SQL keyword null. Any other value, such as a:b, gives
            // N'a:b'.
            if (value == null || value == DBNull.Value)
                return "null";
            return "N'" + ToSqlString(value) + "'";
        }

    }
}
