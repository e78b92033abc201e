/*
 * Windows shell and GDI imports plus helpers that open documents and files, register COM DLLs
 * through regsvr32, and find the program associated with a file. The open helpers show and log
 * failures instead of throwing; DllRegister reports success by exit code.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.IO;

namespace Allabex.DwhCore.Utils
{
  /// <summary>
  /// Sequential layout that SHGetFileInfo fills; the two strings are fixed-size inline buffers of
  /// 260 and 80 characters.
  /// </summary>
  public struct SHFILEINFO
  {
    public IntPtr hIcon;      // out: icon 
    public IntPtr iIcon;      // out: icon index 
    public uint dwAttributes; // out: SFGAO_ flags 
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public string szDisplayName; // out: display name (or path) 
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
    public string szTypeName;  // out: type name 
  };


  public class Win32
  {
    /// <summary>
    /// Flags for the uFlags argument of SHGetFileInfo; they can be combined with bitwise OR, for
    /// example SHGFI_ICON | SHGFI_SMALLICON.
    /// </summary>
    public const uint SHGFI_TYPENAME = 0x400;
    public const uint SHGFI_DISPLAYNAME = 0x200;
    public const uint SHGFI_ICON = 0x100;
    public const uint SHGFI_LARGEICON = 0x0;
    public const uint SHGFI_SMALLICON = 0x000000001;
    /// <summary>
    /// Получить иконку, связанную с файлом
    /// </summary>
    [DllImport("shell32.dll")]
    public static extern IntPtr SHGetFileInfo(string pszPath, uint
                   dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo,
                   uint uFlags);

    [DllImport("Gdi32.dll")]
    public static extern Int32 GetPixel(IntPtr hdc, int nXPos, int
                   nYPos);

    [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
    private static extern IntPtr FindExecutableA(string lpFile, string lpDirectory,
                   StringBuilder lpResult);

    /// <summary>
    /// Показ WEB документа
    /// </summary>
    /// <param name="fileName"></param>
    public static void ShowDocument(string fileName)
    {
      try
      {
        // Always opens in iexplore.exe, whatever the default browser is.
        Process.Start("iexplore.exe", fileName);
      }
      catch (Exception ex)
      {
        ErrorHelper.ShowAndLogError("Ошибка при открытии файла", ex);
      }
    }

    /// <summary>
    /// Открытие файла
    /// </summary>
    /// <param name="fileName"></param>
    public static void OpenFile(string fileName)
    {
      try
      {
        // Without a FileName/Arguments split the shell opens the file with its associated program.
        Process.Start(fileName);
      }
      catch (Exception ex)
      {
        ErrorHelper.ShowAndLogError("Ошибка при открытии файла", ex);
      }
    }
    public static bool DllRegister(string fileName)
    {
      using (Process process = new Process())
      {
        process.StartInfo.FileName = "regsvr32.exe";
        // The path is quoted so spaces survive, and /s suppresses regsvr32's dialogs; a rooted
        // fileName replaces StartupPath in Path.Combine.
        process.StartInfo.Arguments = String.Format(@"/s ""{0}""", Path.Combine(PathHelper.StartupPath, fileName));

        process.Start();
        // Blocks the calling thread until registration finishes; an exit code of 0 counts as
        // success.
        process.WaitForExit();

        return process.ExitCode == 0;
      }
    }
    public static string FindExecutable(string fileName)
    {
      StringBuilder lpResult = new StringBuilder(1024);

      long hInstance = FindExecutableA(fileName, String.Empty, lpResult).ToInt64();

      // Return values below 32 are treated as failure and give an empty string.
      string result = hInstance >= 32 ? lpResult.ToString() : String.Empty;

      #region Извлекаем из полного пути название файла

      // Keeps only the file name, e.g. C:\Apps\viewer.exe becomes viewer.exe.
      if (result.LastIndexOf(@"\") >= 0)
        result = result.Substring(result.LastIndexOf(@"\")).TrimStart('\\');

      #endregion

      return result;
    }

  }
}
