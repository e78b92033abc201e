using System;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using Allabex.DwhCore.Properties;
using System.Collections.Generic;
using System.Linq;

namespace Allabex.DwhCore.Utils
{
  public static class StringHelper
  {
    public static bool IsStringEmpty(object stringA)
    {
      if (stringA == null || stringA.ToString().Trim() == string.Empty || stringA == DBNull.Value || stringA.ToString().Trim() == "\"null\"" || stringA.ToString().Trim() == "null")
        return true;
      return false;
    }

    public static string ConvertToBase64String(this string data)
    {
      return ConvertToBase64String(data, Encoding.UTF8);
    }

    public static string ConvertToBase64String(this string data, Encoding encoding)
    {
      return Convert.ToBase64String(encoding.GetBytes(data));
    }

    public static string ConvertFromBase64String(this string data)
    {
      return ConvertFromBase64String(data, Encoding.UTF8);
    }

    public static string ConvertFromBase64String(this string data, Encoding encoding)
    {
      var bytes = Convert.FromBase64String(data);
      var decoder = encoding.GetDecoder();
      var charCount = decoder.GetCharCount(bytes, 0, bytes.Length);
      var chars = new char[charCount];
      decoder.GetChars(bytes, 0, bytes.Length, chars, 0);
      return new string(chars);
    }

    /// <summary>
    /// Заменяет стандартные пробелы на неразрывные
    /// длч вывода на www странicы
    /// <param name="val">Строка для замены</param>
    /// <returns>Результат</returns>
    /// </summary>
    public static string Spaces2NonBreaking(this string val)
    {
      return val.Replace(" ", "&nbsp;");
    }

    /// <summary>
    /// Разрушает === для вывода на www страницу
    /// </summary>
    /// <param name="str">Разрушаемая строка</param>
    /// <returns>Результат разрушения</returns>
    public static string Alternate(this string str)
    {
      // формируем список переносов
      System.Text.StringBuilder brk = new System.Text.StringBuilder();

      foreach (char i in str)
      {
        brk.Append(i);
        if (i != ' ')
          brk.Append("&shy;");
      }

      return  brk.ToString();
    }

    /// <summary>
    /// Обратно транслитирует латинский символ
    /// </summary>
    /// <param name="str">транслитируемый символ</param>
    /// <returns>обратный символ</returns>
    public static string LiteralDetranslit(this string str)
    {

      string retstr = str;
      string letters = "AАBВCСDДEЕHНKКMМOОPРTТXХYУaаbвcсdдeеhнkкmмoоpрtтxхyу";
      int count = letters.Length;
      for (int i = 0; i < count; i += 2)
        retstr = retstr.Replace(letters[i], letters[i + 1]);

      return retstr;
    }

    /// <summary>
    /// Отделить первые (левые) n слов
    /// </summary>
    /// <param name="source">Строка для разделения</param>
    /// <param name="count">Число левых</param>
    /// <returns></returns>
    public static string LeftWords(this string source, int count, bool addEllipsis)
    {
      if (string.IsNullOrEmpty(source))
        return string.Empty;

      string retString;

      if (source.Length > count)
      {
        for (; count > 0 && !char.IsSeparator(source[count]); count--) ;

        retString = source.Substring(0, count);

        if (addEllipsis)
          retString += "...";
      }
      else
        retString = source;

      return retString;
    }

    /// <summary>
    /// Переводит строку запроса в хэш - имя_параметра - значение
    /// </summary>
    public static Hashtable ParseQuery(this string uriQuery)
    {
      string uri = uriQuery + "&";
      Hashtable hash = new Hashtable();
      string pattern = "(?<name>[^=&]+)=(?<value>[^&]+)&";
      Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
      foreach (Match match in regex.Matches(uri))
        hash.Add(match.Result("${name}"), match.Result("${value}"));

      return hash;
    }

    /// <summary>
    /// Формирует строку, содержащую параметры в виде name=val&name=val..
    /// </summary>
    /// <param name="param"></param>
    /// <returns></returns>
    public static string BuildQuery(Hashtable param)
    {
      string uri = string.Empty;

      foreach (DictionaryEntry val in param)
      {
        if (uri.Length > 0) uri += '&';
        uri += val.Key + "=" + val.Value;
      }
      return uri;
    }

    /// <summary>
    /// Формирует строку, содержащую параметры в виде name=val&name=val..
    /// </summary>
    /// <param name="param"></param>
    /// <returns></returns>
    public static string BuildQuery(NameValueCollection param)
    {
      string uri = string.Empty;

      foreach (string val in param)
      {
        if (uri.Length > 0) uri += '&';
        uri += val + "=" + param[val];
      }
      return uri;
    }

    /// <summary>
    /// Формирует строку дял использования в DB
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static string ToDBAwareString(this string source)
    {
      return string.IsNullOrEmpty(source) ? "''" : "'" + source.Replace("'", "''") + "'";
    }

    /// <summary>
    /// Проверка не является ли данное строкой
    /// "False"
    /// </summary>
    public static bool IsFalseString(this string source)
    {
      return string.Compare(source, false.ToString(), true) == 0;
    }

    /// <summary>
    /// Проверка не является ли данное строкой
    /// "TRue"
    /// </summary>
    public static bool IsTrueString(this string source)
    {
      return string.Compare(source, true.ToString(), true) == 0;
    }

    /// <summary>
    /// экранирует кавычки в строке с помощью бэкслешей
    /// </summary>
    public static string EscapeQuotes(this string script, bool singleQuoteChar)
    {
      char ch = singleQuoteChar ? '\'' : '\"';
      return script.Replace(ch.ToString(), '\\' + ch.ToString());
    }


    /// <summary>
    /// Объединяет коллекцию в строку.
    /// </summary>
    /// <typeparam name="T">Тип элемента коллекции</typeparam>
    /// <param name="source">Коллекция</param>
    /// <param name="separator">Разделитель. Метод Object.ToString() дочерних элументов будет использован для получения строкового
    /// представления элемента коллекции.</param>
    /// <returns>Строка представление коллекции</returns>
    public static string ToString<T>(this IEnumerable<T> source, char separator)
    {
      return ToString(source, separator.ToString());
    }

    /// <summary>
    /// Объединяет коллекцию в строку.
    /// </summary>
    /// <typeparam name="T">Тип элемента коллекции</typeparam>
    /// <param name="source">Коллекция</param>
    /// <param name="separator">Разделитель. Метод Object.ToString() дочерних элументов будет использован для получения строкового
    /// представления элемента коллекции.</param>
    /// <returns>Строка представление коллекции</returns>
    public static string ToString<T>(this IEnumerable<T> source, string separator)
    {
      if (source == null)
      {
        throw new ArgumentException(Resources.ArgumentCantBeNull);
      }

      if (string.IsNullOrEmpty(separator))
      {
        throw new ArgumentException(Resources.DelimiterNotSpecified);
      }

      var items = source.Where(n => n != null).Select(n => n.ToString()).ToArray();

      return string.Join(separator, items);
    }

    /// <summary>
    /// Объединяет коллекцию в строку.
    /// </summary>
    /// <param name="source">Коллекция</param>
    /// <param name="separator">Разделитель. Метод Object.ToString() дочерних элументов будет использован для получения строкового
    /// представления элемента коллекции.</param>
    /// <returns>Строка представление коллекции</returns>
    public static string ToString(this IEnumerable source, char separator)
    {
      return ToString(source, separator.ToString());
    }

    /// <summary>
    /// Объединяет коллекцию в строку.
    /// </summary>
    /// <param name="source">Коллекция</param>
    /// <param name="separator">Разделитель. Метод Object.ToString() дочерних элументов будет использован для получения строкового
    /// представления элемента коллекции.</param>
    /// <returns>Строка представление коллекции</returns>
    public static string ToString(this IEnumerable source, string separator)
    {
      if (source == null)
      {
        throw new ArgumentException(Resources.ArgumentCantBeNull);
      }

      if (string.IsNullOrEmpty(separator))
      {
        throw new ArgumentException(Resources.DelimiterNotSpecified);
      }

      var items = source.Cast<object>().Where(n => n != null).Select(n => n.ToString()).ToArray();

      return string.Join(separator, items);
    }
  }
}
