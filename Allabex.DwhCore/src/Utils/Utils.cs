using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Net.Sockets;
using callRPCRT4;

namespace Allabex.DwhCore.Utils
{
  public static class Utils
  {
    private static readonly Random m_random = new Random((int)DateTime.Now.Ticks);

    public static bool HasNegativeLinks(IEnumerable<string> links)
    {
      foreach (string link in links)
      {
        if (IsNegative(link))
          return true;
      }
      return false;
    }

    public static bool IsNegative(string link)
    {
      return string.IsNullOrEmpty(link) || link.StartsWith("-");
    }

    public static int GetULink31()
    {
      return m_random.Next() & 0x7FFFFFFF;
    }



    public static string GetComputerID()
    {
      Guid guid = new Guid();

      Win32Calls.UuidCreateSequential(ref guid);

      byte[] Bytes = guid.ToByteArray();
      byte[] MacAddress = new byte[6];

      MacAddress[0] = Bytes[0x0F];
      MacAddress[1] = Bytes[0x0A];
      MacAddress[2] = Bytes[0x0E];
      MacAddress[3] = Bytes[0x0B];
      MacAddress[4] = Bytes[0x0D];
      MacAddress[5] = Bytes[0x0C];
      string result = "";
      for(int i=0; i<6; i++)
      {
        result += MacAddress[i].ToString();
      }
      return result;
    }

    /// <summary>
    /// Форматировать дату в соответствии с необходимостью передачи на сервер
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static string FormatDate(string date,int mode)
    {
      if (mode == 0)
      {
        int index = date.IndexOf(' ');

        // split date (по формату 00:00:00 00:00:00) or YYYY-MM-DDThh:mm:ss
        string[] values = index < 0 ? date.Split('.') : date.Substring(0, index).Split('.');

        if (values.Length == 3)
          return values[2] + values[1] + values[0];
        return date;
      }
      else
      {
        if (date.Length >= 8)
          return date.Substring(6, 2) + "." + date.Substring(4, 2) + "." + date.Substring(0, 4);
      }
      return date;

    }

    /// <summary>
    /// Форматировать дату в соответствии с необходимостью передачи на сервер
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static string FormatDate(DateTime date, int mode)
    {
      if(mode != 0)
        return date.ToString("ddMMyyyy");
      return date.ToString("yyyyMMdd");
    }

    private static string _mExceptionString;
    /// <summary>
    /// Осуществление рекурсивного сбора сообщений из внутренних исключений 
    /// </summary>
    public static string GetAllInnerExceptionMessages(Exception ex)
    {
			_mExceptionString = "";
      PackExceptionString(ex);
      return _mExceptionString;
    }

    /// <summary>
    /// Осуществление рекурсивного сбора сообщения из внутреннего исключения
    /// возвращет сообщение самого глубоко исключения
    /// </summary>
    public static string GetInnerestExceptionMessage(Exception ex)
		{
			_mExceptionString = "";
			GetInnerExceptionString(ex);
			return _mExceptionString;
		}

    private static void PackExceptionString(Exception ex)
    {
      if (ex.InnerException != null)
        PackExceptionString(ex.InnerException);

      _mExceptionString = _mExceptionString + "\r\n" + ex.Message;
    }

		private static void GetInnerExceptionString(Exception ex)
		{
			if (ex.InnerException != null)
			{
				GetInnerExceptionString(ex.InnerException);
				return;
			}
			_mExceptionString = ex.Message;
		}


    #region Мелочи

    /// <summary>
    /// Создать строку вида "word n" ("слово n")
    /// </summary>
    /// <param name="word">word  (слово)</param>
    /// <param name="num">Number (Число)</param>
    /// <returns>Сформированная строка</returns>
    public static string GetNumber(string word, int num)
    {
      word = num + " " + word;

      // формируем обссчание в соответствии 
      // с количеством

      num = num - (num/100) * 100;
      if (num > 4 && num <= 20)
        return word + "ов";

      num = num - (num/10) * 10;
      if (num == 0 || num > 4)
        return word + "ов";

      if (num == 1)
        return word;
      return word + "а";
    }

    /// <summary>
    /// Преобразовать строку в double
    /// Если строка не может быть преобразована в double, то генерируется исключение
    /// </summary>
    public static double ToDouble(string number)
    {
      switch (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
      {
        case ".":
          return Convert.ToDouble(number.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
        case ",":
          return Convert.ToDouble(number.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
        default :
          return 0;
      }
    }

    /// <summary>
    /// Определяем, в каком мы режиме - как web supporting части или как конечном exe клиентском пользователе
    /// </summary>
    public static bool IsWebMode()
    {
      return Assembly.GetEntryAssembly() == null;
    }

    private const string PREFIX_FILENAME = "file://";

    public static string GetUrl(string fileName)
    {
      if (string.IsNullOrEmpty(fileName))
      {
        return string.Empty;
      }
      if (fileName.StartsWith(@"\\"))
      {
        return PREFIX_FILENAME + fileName.Substring(2);
      }
      return "file:///" + fileName;
    }

    #endregion
  }
}
