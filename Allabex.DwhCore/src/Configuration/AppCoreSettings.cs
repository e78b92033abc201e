/*
 * Defines the user-scoped application settings, the converters that show some of them as text in a
 * property grid, and a profile type that snapshots connection and proxy settings. Every
 * AppCoreSettings property reads and writes through the ApplicationSettingsBase indexer, which
 * loads and saves values through KSCoreLocalFileSettingsProvider. AppCoreProfile.Copy takes a
 * snapshot from a settings instance. ConvertToString and ConvertFromString turn profile arrays
 * into '#'/';' delimited text and back. The proxy password passes through
 * SecurityManager.Instance: it is encrypted in storage and in the profile text, and plain in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Configuration;
using System.ComponentModel;
using Allabex.DwhCore.Configuration.KSLocalSettingsProvider;
using System.Net.NetworkInformation;
using Allabex.DwhCore.Utils;	

#region Пользовательские настройки

namespace Allabex.DwhCore.Configuration
{
  /// <summary>
  /// The SettingsProvider attribute sends loading and saving of these values to
  /// KSCoreLocalFileSettingsProvider. ApplicationSettingsBase loads the property set on first
  /// indexer access and keeps it until Reload or Save. When nothing is stored for a property, its
  /// DefaultSettingValue string is converted to the property type. A PropertyGrid lists only the
  /// Browsable(true) properties, grouped by Category and labelled by DisplayName.
  /// </summary>
  [SettingsProvider(typeof(KSCoreLocalFileSettingsProvider))]
  [SettingsInfo("Системные настройки приложения")]
  public class AppCoreSettings : ApplicationSettingsBase
  {
    [Browsable(false)]
    [UserScopedSetting()]
    [DefaultSettingValue("Платформа SMART")]
    public String ComplexName
    {
      // Each indexer key must equal its property name. ApplicationSettingsBase builds its property
      // collection from the declared properties, so a mismatched key throws
      // SettingsPropertyNotFoundException.
      get { return ((String)(this["ComplexName"])); }
      set { this["ComplexName"] = value; }
    }

    [Browsable(false)]
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    public String UserName
    {
      get { return ((String)(this["UserName"])); }
      set { this["UserName"] = value; }
    }

    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [Browsable(false)]
    [Description("Имена пользователей")]
    [Category("Настройки соединения")]
    [DisplayName("Имяна пользователей")]
    public String[] UserNames
    {
      get { return ((String[])(this["UserNames"])); }
      set { this["UserNames"] = value; }
    }

    [UserScopedSetting()]
    [DefaultSettingValue("false")]
    [Browsable(false)]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean IsNTLM
    {
      get { return ((Boolean)(this["IsNTLM"])); }
      set { this["IsNTLM"] = value; }
    }

    [Category("Настройки соединения")]
    [DisplayName("Web-сервиса")]
    [Browsable(true)]
    [Description("Адрес сервера Web-сервиса")]
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    public String AppServer
    {
      get { return ((String)(this["AppServer"])); }
      set { this["AppServer"] = value; }
    }
    
    [Description("Веб-сервисы")]
    [Category("Настройки соединения")]
    [DisplayName("Веб-сервисы")]
    [Browsable(false)]
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    public String[] AppServers
    {
      get { return ((String[])(this["AppServers"])); }
      set { this["AppServers"] = value; }
    }

    [Browsable(false)]
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [Category("Настройки соединения")]
    [DisplayName("Сервер данных")]
    [Description("Адрес сервера данных")]
    public String Server
    {
      get { return ((String)(this["Server"])); }
      set { this["Server"] = value; }
    }

    [Browsable(false)]
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [Category("Настройки соединения")]
    [Description("Адреса серверов данных")]
    public String[] Servers
    {
      get { return ((String[])(this["Servers"])); }
      set { this["Servers"] = value; }
    }

    [Browsable(false)]
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [Category("Настройки соединения")]
    [DisplayName("База данных")]
    [Description("Имя базы данных комплекса")]
    public String DataBase
    {
      get { return ((String)(this["DataBase"])); }
      set { this["DataBase"] = value; }
    }

    [Browsable(false)]
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [Category("Настройки соединения")]
    [DisplayName("Базы данных")]
    [Description("Имена баз данных комплекса")]
    public String[] DataBases
    {
      get { return ((String[])(this["DataBases"])); }
      set { this["DataBases"] = value; }
    }

    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [Category("Настройки соединения")]
    [DisplayName("Базы данных в импорте данных")]
    [Description("Имена баз данных комплекса в импорте данных")]
    public String[] DataBasesImport
    {
      get { return ((String[])(this["DataBasesImport"])); }
      set { this["DataBasesImport"] = value; }
    }

    [Category("Настройки соединения")]
    [DisplayName("Прямое соединение")]
    [Description("Выбор режима работы, напрямую с сервером в локальной сети, либо через веб-сервис")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("true")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean IsDirectWorking
    {
      get { return ((Boolean)(this["IsDirectWorking"])); }
      set { this["IsDirectWorking"] = value; }
    }

    [Category("Настройки соединения")]
    [DisplayName("Таймаут команды")]
    [Browsable(true)]
    [UserScopedSetting()]
    [Description("Время в течении которого происходит ожидание выполнения запроса на сервере")]
    [DefaultSettingValue("600")]
    public int CommandTimeout
    {
      // The cast to Int32 works because the settings infrastructure converts the "600" default to
      // the property's int type before it is returned.
      get { return ((Int32)(this["CommandTimeout"])); }
      set { this["CommandTimeout"] = value; }
    }

    [Browsable(false)]
    [UserScopedSetting()]
    [DefaultSettingValue("false")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean IsOffline
    {
      get { return ((Boolean)(this["IsOffline"])); }
      set { this["IsOffline"] = value; }
    }

    [Category("Кеширование")]
    [DisplayName("Кеширование панелей инструментов")]
    [Description("Кеширование панелей инструментов")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("false")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean IsToolbarCaching
    {
      get {
        return false;
      }
      set { this["IsToolbarCaching"] = value; }
    }

    [Category("Кеширование")]
    [DisplayName("Кешировать схемы документов")]
    [Description("Кеширование схем документов")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("false")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean IsSchemaCaching
    {
      get {
        return false;
      }
      set { this["IsSchemaCaching"] = value; }
    }

    [Category("Кеширование")]
    [DisplayName("Кешировать справочники")]
    [Description("Кеширование справочников")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("false")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean IsDictionaryCaching
    {
      get {
        return false;
      }
      set { this["IsDictionaryCaching"] = value; }
    }

    [Category("Кеширование")]
    [DisplayName("Кешировать контекстное меню")]
    [Description("Кеширование контекстного меню")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("false")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean IsContextMenuCaching
    {
      get {
        return false;
      }
      set { this["IsContextMenuCaching"] = value; }
    }

    [Category("Кеширование")]
    [DisplayName("Задействовать кеширование")]
    [Description("Кеширование объектов комплекса")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("true")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean IsCaching
    {
      get { return ((Boolean)(this["IsCaching"])); }
      set { this["IsCaching"] = value; }
    }

    [Category("Сжатие данных")]
    [DisplayName("Задействовать сжатие данных")]
    [Description("Сжатие потока с веб-сервиса")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("true")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean ImplementCompression
    {
      get { return ((Boolean)(this["ImplementCompression"])); }
      set { this["ImplementCompression"] = value; }
    }

    [Category("Настройки соединения")]
    [DisplayName("Таймаут вебсервиса")]
    [Browsable(true)]
    [UserScopedSetting()]
    [Description("Время в течении которого происходит ожидание ответа от вебсервиса")]
    [DefaultSettingValue("600")]
    public int WebserviceTimeout
    {
      get { return ((Int32)(this["WebserviceTimeout"])); }
      set { this["WebserviceTimeout"] = value; }
    }

    [Category("Настройки соединения")]
    [DisplayName("Таймаут соединения")]
    [Browsable(true)]
    [UserScopedSetting()]
    [Description("Время в течении которого происходит ожидание ответа от удаленного сервера")]
    [DefaultSettingValue("900")]
    public int ConnectionTimeout
    {
      get { return ((Int32)(this["ConnectionTimeout"])); }
      set { this["ConnectionTimeout"] = value; }
    }

    [Category("Прокси аутентификация")]
    [DisplayName("Домен пользователя")]
    [Browsable(true)]
    [UserScopedSetting()]
    [Description("Домен пользователя (прокси)")]
    [DefaultSettingValue("")]
    public String ProxyDomain
    {
      get { return ((String)(this["ProxyDomain"])); }
      set { this["ProxyDomain"] = value; }
    }
    
    [Category("Настройки соединения")]
    [DisplayName("Профили")]
    [Browsable(false)]
    [Description("Профили")]
    [DefaultSettingValue("")]
    [UserScopedSetting()]
    public AppCoreProfile[] Profiles
    {
      get { return ((AppCoreProfile[])(this["Profiles"])); }
      set { this["Profiles"] = value; }
    }

    [Category("Настройки соединения")]
    [DisplayName("Профили")]
    [Browsable(false)]
    [Description("Профили")]
    [DefaultSettingValue("")]
    [UserScopedSetting()]
    public String ProfileNameLast
    {
      get { return ((String)(this["ProfileNameLast"])); }
      set { this["ProfileNameLast"] = value; }
    }

    [Category("Прокси аутентификация")]
    [DisplayName("Использовать прокси сервер")]
    [Browsable(true)]
    [UserScopedSetting()]
    [Description("Использовать прокси сервер при соединении с web-службой")]
    [DefaultSettingValue("false")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean UseProxy
    {
      get { return ((Boolean)(this["UseProxy"])); }
      set { this["UseProxy"] = value; }
    }

    [Category("Прокси аутентификация")]
    [DisplayName("Пользовательская прокси авторизация")]
    [Browsable(false)]
    [UserScopedSetting()]
    [Description("Пользовательская прокси авторизация")]
    [DefaultSettingValue("true")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean UseUserProxyAuth
    {
      get { return ((Boolean)(this["UseUserProxyAuth"])); }
      set { this["UseUserProxyAuth"] = value; }
    }

    [Category("Прокси аутентификация")]
    [DisplayName("Использовать настройки прокси Intener Explorer")]
    [Browsable(true)]
    [UserScopedSetting()]
    [Description("Использовать настройки прокси Intener Explorer")]
    [DefaultSettingValue("true")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean UseDefaultProxySettings
    {
      get { return ((Boolean)(this["UseDefaultProxySettings"])); }
      set { this["UseDefaultProxySettings"] = value; }
    }

    [Category("Прокси аутентификация")]
    [DisplayName("Адрес прокси-сервера")]
    [Browsable(true)]
    [UserScopedSetting()]
    [Description("Адрес прокси-сервера")]
    [DefaultSettingValue("")]
    public String ProxyAdress
    {
      get { return ((String)(this["ProxyAdress"])); }
      set { this["ProxyAdress"] = value; }
    }

    [Category("Прокси аутентификация")]
    [DisplayName("Порт прокси-сервера")]
    [Browsable(true)]
    [UserScopedSetting()]
    [Description("Порт прокси-сервера")]
    [DefaultSettingValue("")]
    public String ProxyPort
    {
      get { return ((String)(this["ProxyPort"])); }
      set { this["ProxyPort"] = value; }
    }

    [Category("Прокси аутентификация")]
    [DisplayName("Логин прокси-сервера")]
    [Browsable(true)]
    [UserScopedSetting()]
    [Description("Логин прокси-сервера")]
    [DefaultSettingValue("")]
    public String ProxyLogin
    {
      get { return ((String)(this["ProxyLogin"])); }
      set { this["ProxyLogin"] = value; }
    }

    [Category("Прокси аутентификация")]
    [DisplayName("Пароль прокси-сервера")]
    [Browsable(true)]
    [UserScopedSetting()]
    [PasswordPropertyText(true)]
    [Description("Пароль прокси-сервера")]
    [DefaultSettingValue("")]
    public String ProxyPassword
    {
      get
      {
        try
        {
          // The stored value is ciphertext produced by the setter. Any decryption failure, such as
          // text saved under a different key, reads as String.Empty instead of throwing, so
          // callers like AppCoreProfile.Copy keep working.
          return SecurityManager.Instance.Decrypt((String)(this["ProxyPassword"]));
        }
        catch
        {
          return (String.Empty);
        }
      }
      set
      {
        try
        {
          // Encrypt runs before the assignment, so a failed encryption leaves the previously
          // stored value unchanged. The original error is kept as the inner exception of the
          // ApplicationException.
          this["ProxyPassword"] = SecurityManager.Instance.Encrypt(value);
        }
        catch (Exception Ex)
        {
          throw (new ApplicationException("Не удалось зашифровать пароль прокси.", Ex));
        }
      }
    }

    [Category("Пользовательский интерфейс")]
    [DisplayName("Компонент отображения данных")]
    [Description("Компонент отображения данных при вводе")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("ssgear")]
    [TypeConverter(typeof(DICTypeConverter))]
    public DICTypes DICType
    {
      // Calling ToString before Enum.Parse handles both forms the value can take: the default
      // arrives as a string and the setter stores the enum itself. Enum.Parse here is
      // case-sensitive, so the default text must match a DICTypes member name exactly, otherwise
      // the getter throws ArgumentException.
      get { return ((DICTypes)(Enum.Parse(typeof(DICTypes), this["DICType"].ToString()))); }
      set { this["DICType"] = value; }
    }

    [Category("Логирование")]
    [DisplayName("Логировать сообщения об ошибках")]
    [Description("Логировать сообщения об ошибках")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("true")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean LogErrorMessages
    {
      get { return ((Boolean)(this["LogErrorMessages"])); }
      set { this["LogErrorMessages"] = value; }
    }

    [Category("Логирование")]
    [DisplayName("Логировать предупредительные сообщения ")]
    [Description("Логировать предупредительные сообщения")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("false")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean LogWarningMessages
    {
      get { return ((Boolean)(this["LogWarningMessages"])); }
      set { this["LogWarningMessages"] = value; }
    }

    [Category("Логирование")]
    [DisplayName("Логировать информационные сообщения ")]
    [Description("Логировать информационные сообщения")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("false")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean LogInfoMessages
    {
      get { return ((Boolean)(this["LogInfoMessages"])); }
      set { this["LogInfoMessages"] = value; }
    }

    [Category("Логирование")]
    [DisplayName("Логировать отладочные сообщения ")]
    [Description("Логировать отладочные сообщения")]
    [Browsable(true)]
    [UserScopedSetting()]
    [DefaultSettingValue("false")]
    [TypeConverter(typeof(BoolTypeConverter))]
    public Boolean LogDebugMessages
    {
      get { return ((Boolean)(this["LogDebugMessages"])); }
      set { this["LogDebugMessages"] = value; }
    }
  }

  /// <summary>
  /// Shows enum members by their Description attribute text, for example in a property grid, and
  /// maps that text back to the member.
  /// </summary>
  public class DICTypeConverter : System.ComponentModel.EnumConverter
  {
    /// <summary>
    /// TypeDescriptor calls the Type constructor with the property's type, so this holds the enum
    /// being converted (DICTypes for the DICType property).
    /// </summary>
    private Type _enumType;
    public DICTypeConverter(Type type)
      : base(type)
    {
      _enumType = type;
    }
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
    {
      // Only string is offered as a target, so the converter is used for text display and nothing
      // else.
      return destType == typeof(string);
    }

    public override object ConvertTo(ITypeDescriptorContext context,
                System.Globalization.CultureInfo culture,
                object value, Type destType)
    {
      // Enum.GetName gives the member name for the value, and that field's Description is returned
      // when present. A member without a Description falls back to its name. A value that is not a
      // defined member yields a null name, and GetField then throws.
      FieldInfo fi = _enumType.GetField(Enum.GetName(_enumType, value));
      DescriptionAttribute dna =
        (DescriptionAttribute)Attribute.
             GetCustomAttribute(fi, typeof(DescriptionAttribute));

      if (dna != null)
        return dna.Description;
      else
        return value.ToString();
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context,
                                        Type srcType)
    {
      return srcType == typeof(string);
    }

    public override object ConvertFrom(ITypeDescriptorContext context,
                   System.Globalization.CultureInfo culture, object value)
    {
      // GetFields returns the enum's public fields, including the instance value__ field. That
      // field has no DescriptionAttribute and is skipped. Descriptions are compared exactly and
      // case-sensitively, and the first matching member wins.
      foreach (FieldInfo fi in _enumType.GetFields())
      {
        DescriptionAttribute dna =
          (DescriptionAttribute)Attribute.
              GetCustomAttribute(fi,
              typeof(DescriptionAttribute));

        if ((dna != null) && ((string)value == dna.Description))
          return Enum.Parse(_enumType, fi.Name);
      }

      // Text that matches no description is parsed as a member name. Unknown text throws
      // ArgumentException, and a non-string value fails the cast.
      return Enum.Parse(_enumType, (string)value);
    }
  }


  /// <summary>
  /// A plain snapshot of one connection profile. Its public fields mirror the settings properties,
  /// and proxyPass holds the decrypted password.
  /// </summary>
  public class AppCoreProfile
  {
    public String ProfileName;
    public String AppServer;
    public String DataBase;
    public String Server;
    public String UserName;
    public Boolean IsDirectWorking;
    public Boolean IsNTLM;
    public Boolean useProxy;
    public string proxyServer;
    public int proxyPort;
    public Boolean useIEProxySettings;
    public string proxyLogin;
    public string proxyPass;

    /// <summary>
    /// ProfileName is not set here, so the caller must assign it. ProxyPassword already comes back
    /// decrypted from the settings getter.
    /// </summary>
    public void Copy(AppCoreSettings settings)
    {
      this.AppServer = settings.AppServer;
      this.DataBase = settings.DataBase;
      this.IsDirectWorking = settings.IsDirectWorking;
      this.IsNTLM = settings.IsNTLM;
      this.Server = settings.Server;
      this.UserName = settings.UserName;
      this.useProxy = settings.UseProxy;
      this.proxyServer = settings.ProxyAdress;
      int port;
      // TryParse leaves port at 0 when the text is empty or not a number. For example "8080" gives
      // 8080, while "" or "abc" gives 0.
      int.TryParse(settings.ProxyPort, out port);
      this.proxyPort = port;
      this.useIEProxySettings = settings.UseDefaultProxySettings;
      this.proxyLogin = settings.ProxyLogin;
      this.proxyPass = settings.ProxyPassword;
    }

    /// <summary>
    /// Writes each profile as a record that starts with "# " and holds thirteen ';'-separated
    /// fields. For example: "# Main;srv;db;host;user;True;False;False;;0;True;;&lt;cipher&gt;".
    /// Records are joined with no other separator. A field containing ';' or '#' would shift or
    /// split fields when the text is read back.
    /// </summary>
    public static String ConvertToString(AppCoreProfile[] profs)
    {
      StringBuilder ret = new StringBuilder();
      foreach (AppCoreProfile prof in profs)
        ret.Append(String.Format("# {0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12}", prof.ProfileName, prof.AppServer, prof.DataBase, prof.Server, prof.UserName,
          prof.IsDirectWorking, prof.IsNTLM, prof.useProxy, prof.proxyServer, prof.proxyPort, prof.useIEProxySettings, prof.proxyLogin, SecurityManager.Instance.Encrypt(prof.proxyPass)));
      return (ret.ToString());
    }

    public static AppCoreProfile[] ConvertFromString(String profs)
    {
      List<AppCoreProfile> ret = new List<AppCoreProfile>();
      // RemoveEmptyEntries drops the empty piece before the first '#'. Each record still starts
      // with the space written after '#', which is why only ProfileName is trimmed below.
      foreach (String prof in profs.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
      {
        String[] info = prof.Split(new Char[] { ';' });
        // Records with fewer than seven fields are skipped silently. Fields 7 to 12 are optional,
        // so a seven-field record loads with proxy off, an empty proxy server, port 0, default
        // proxy settings on, and an empty login and password.
        if (info.Length >= 7)
        {
          AppCoreProfile profile = new AppCoreProfile();
          profile.ProfileName = info[0].Trim();
          profile.AppServer = info[1];
          profile.DataBase = info[2];
          profile.Server = info[3];
          profile.UserName = info[4];
          // Boolean.Parse accepts the "True"/"False" text that ConvertToString writes, in any
          // case. Any other text throws FormatException and aborts the whole conversion.
          profile.IsDirectWorking = Boolean.Parse(info[5]);
          profile.IsNTLM = Boolean.Parse(info[6]);
          profile.useProxy = info.Length > 7 ? Boolean.Parse(info[7]) : false;
          profile.proxyServer = info.Length > 8 ? info[8] : string.Empty;
          // Unlike Copy, int.Parse throws on an empty or non-numeric port field. Text written by
          // ConvertToString always holds a number here.
          profile.proxyPort = info.Length > 9 ? int.Parse(info[9]) : 0;
          profile.useIEProxySettings = info.Length > 10 ? Boolean.Parse(info[10]) : true;
          profile.proxyLogin = info.Length > 11 ? info[11].ToString() : string.Empty;
          // Decryption errors propagate from here, unlike the ProxyPassword getter, which swallows
          // them.
          profile.proxyPass = info.Length > 12 ? SecurityManager.Instance.Decrypt(info[12].ToString()) : string.Empty;
          ret.Add(profile);
        }
      }
      return (ret.ToArray());
    }
  }

  /// <summary>
  /// Shows booleans in a property grid as the Russian words for yes and no, and reads those words
  /// back.
  /// </summary>
  public class BoolTypeConverter : BooleanConverter
  {
    public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value, Type destType)
    {
      // destType is ignored. Any value is cast to Boolean, so passing a non-boolean throws
      // InvalidCastException.
      if (!(Boolean)value)
        return ("Нет");
      else
        return ("Да");
    }

    public override Object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value)
    {
      // Only an exact, case-sensitive match of either word is recognised here. Any other input,
      // such as "true", goes to BooleanConverter, which parses the standard boolean text.
      if (Object.Equals(value, "Да")) return (true);
      if (Object.Equals(value, "Нет")) return (false);
      return base.ConvertFrom(context, culture, value);
    }
  }
}
#endregion
