/*
 * Helpers that walk an exception and its InnerException chain: type tests and lookups, message and
 * stack-trace text built outermost first, a flat list of the chain, and saving to or loading from
 * a file with BinaryFormatter. Each walker recurses through InnerException until it reaches null,
 * which ends the recursion and yields false, null, an empty string or an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Расширения для работы с исключениями
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Проверка типа исключения
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="exceptionType"></param>
        /// <returns></returns>
        public static bool Is( this Exception ex, Type exceptionType )
        {
            if (ex == null)
                return false;

            // Matches the exact type or any subclass at this level before moving to the inner
            // exception, so a wrapped derived type still counts.
            if (ex.GetType().Equals( exceptionType ) ||
                ex.GetType().IsSubclassOf( exceptionType ))
                return true;

            return Is( ex.InnerException, exceptionType );
        }
        public static bool Is<T>( this Exception ex ) where T : class
        {
            return Is( ex, typeof( T ) );
        }

        public static Exception FindException( this Exception ex, Type exceptionType )
        {
            if (ex == null)
                return null;

            // Unlike Is, this returns only an exact type match, so Is can report true for a
            // subclass that FindException then skips, returning null.
            if (ex.GetType().Equals( exceptionType ))
                return ex;

            return FindException( ex.InnerException, exceptionType );
        }
        public static T FindException<T>( this Exception ex ) where T : class
        {
            return FindException( ex, typeof( T ) ) as T;
        }

        /// <summary>
        /// Сохранить исключение в файл
        /// </summary>
        /// <param name="error"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static Boolean SaveTo( this Exception error, string filePath )
        {
            // Any failure while creating the file or serializing is caught and reported as false;
            // File.Create overwrites an existing file.
            try
            {
                using (FileStream fs = File.Create( filePath ))
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize( fs, error );
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Загрузить исключение из файла
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        public static Exception LoadExceptionFrom( this FileInfo fileInfo )
        {
            // Errors from opening or deserializing reach the caller; if the file holds an object
            // that is not an Exception, the cast throws InvalidCastException.
            using (FileStream fs = fileInfo.OpenRead())
            {
                var formatter = new BinaryFormatter();
                return (Exception)formatter.Deserialize( fs );
            }
        }

        /// <summary>
        /// Рекурсивно возвращает все сообщения
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetExceptionMessage( this Exception ex )
        {
            if (ex == null)
                return String.Empty;

            // Trimming CR/LF at each level drops the trailing newline left by a null inner
            // exception; outer "A" with inner "B" gives A, a newline, then B.
            return (ex.Message + Environment.NewLine + GetExceptionMessage( ex.InnerException )).Trim( new char[] { '\r', '\n' } );
        }

        /// <summary>
        /// Рассширенное сообщение ошибки
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetFullExceptionMessage( this Exception ex )
        {
            if (ex == null)
                return String.Empty;

            // Source comes from the outermost exception only, while the messages and stack traces
            // cover the whole chain; an empty section is left out together with its heading.
            var retStr = "Сообщение:" + Environment.NewLine + GetExceptionMessage( ex ) +
                ((String.IsNullOrEmpty( ex.Source )) ? "" : Environment.NewLine + "Источник:" + Environment.NewLine + ex.Source) +
                ((String.IsNullOrEmpty( AllStackTrace( ex ) )) ? "" : Environment.NewLine + "Стек:" + Environment.NewLine + AllStackTrace( ex ));

            return retStr.Trim( new char[] { '\r', '\n' } );
        }

        /// <summary>
        /// Расширенный StackTrace
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetExceptionStackTrace( this Exception ex )
        {
            if (ex == null)
                return String.Empty;

            var retStr =
                              ((String.IsNullOrEmpty( ex.Source )) ? "" : Environment.NewLine + "Источник:" + Environment.NewLine + ex.Source) +
                              ((String.IsNullOrEmpty( AllStackTrace( ex ) )) ? "" : Environment.NewLine + "Стек:" + Environment.NewLine + AllStackTrace( ex ));

            return retStr.Trim( new char[] { '\r', '\n' } );
        }

        /// <summary>
        /// Рекурсивно возвращает StackTrace
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static string AllStackTrace( this Exception ex )
        {
            if (ex == null)
                return String.Empty;

            // A null StackTrace concatenates as empty text, and each level is trimmed, so levels
            // without a trace add nothing to the result.
            return (ex.StackTrace + Environment.NewLine + AllStackTrace( ex.InnerException )).Trim( new char[] { '\r', '\n' } );
        }

        /// <summary>
        /// Рекурсивно возвращает все сообщения
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static List<Exception> AllExceptions( this Exception ex )
        {
            var list = new List<Exception>();

            if (ex == null)
                return list;

            // The list runs from the outermost exception to the innermost; a null start gives an
            // empty list.
            list.Add( ex );
            list.AddRange(AllExceptions(ex.InnerException));

            return list;
        }
    }
}
