#region Using directives

using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// String helpers for editor display, MD5 hashing, formatting and blank checks.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Сохраняет текст во временный файл и открывает его в блокноте
        /// </summary>
        /// <param name="text"></param>
        /// <returns>Полное имя временного файла</returns>
        public static string OpenTextToNotepad(this string text)
        {
            try
            {
                // GetTempFileName creates the file on disk. The caller receives the name and is
                // responsible for deleting it.
                string fileName = Path.GetTempFileName();
                File.WriteAllText(fileName, text);
                string args = string.Format("\"{0}\"", fileName);
                var start = new ProcessStartInfo("notepad.exe", args);
                Process.Start(start);
                return fileName;
            }
            catch (System.Exception error)
            {
                throw new System.Exception("Ошибка при открытии текста в блокноте.", error);
            }
        }

        /// <summary>
        /// Сохраняет текст во временный файл и открывает его в указанном редакторе
        /// </summary>
        /// <param name="text"></param>
        /// <param name="editorPath">Полный путь к файлу редактора</param>
        /// <returns>Полное имя временного файла</returns>
        public static string OpenTextToEditor(this string text, string editorPath)
        {
            try
            {
                // GetTempFileName already returns a full path, so Combine returns it unchanged.
                string fileName = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
                File.WriteAllText(fileName, text);
                string args = string.Format("\"{0}\"", fileName);
                var start = new ProcessStartInfo(editorPath, args);
                Process.Start(start);
                return fileName;
            }
            catch (System.Exception error)
            {
                throw new System.Exception("Ошибка при открытии текста в редакторе.", error);
            }
        }
    
        /// <summary>
        /// UTF-8 keeps every character, and gives ASCII text the same bytes as ASCII encoding.
        /// </summary>
        public static string CalcMD5Hash(this string text)
        {
            return CalcMD5Hash(text, Encoding.UTF8);
        }

        /// <summary>
        /// The result is 32 lowercase hex characters, two per byte of the 16-byte digest. For
        /// example, byte 0x0A becomes "0a".
        /// </summary>
        public static string CalcMD5Hash(this string text, Encoding textEncoding)
        {
            // Форматированная строка посчитанного хэш-кода
            StringBuilder hexMD5Hash = new StringBuilder();
            MD5 md5 = MD5.Create();
            byte[] textHash = md5.ComputeHash(textEncoding.GetBytes(text));
            foreach (byte b in textHash)
            {
                hexMD5Hash.Append(b.ToString("x2"));
            }

            return hexMD5Hash.ToString();
        }

        public static string FormatText(this string text, params object[] args)
        {
            // A null or blank format returns "" rather than throwing. Format still throws if args
            // is missing a placeholder.
            if (text.IsNullOrTrimEmpty())
            {
                return "";
            }

            return string.Format(text, args);
        }

        /// <summary>
        /// Проверяет, является ли указанная строка null или пустой
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(this string text)
        {
            return (string.IsNullOrEmpty(text));
        }

        /// <summary>
        /// Проверяет, является ли указанная строка null или пустой (string.Empty) или состоит только из пробельных символов
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool IsNullOrTrimEmpty(this string text)
        {
            // Early exit if string is null or empty
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            // Trim beginning and end of passed string and check if it is string.Empty
            return string.IsNullOrEmpty(text.Trim());
        }
    }
}
