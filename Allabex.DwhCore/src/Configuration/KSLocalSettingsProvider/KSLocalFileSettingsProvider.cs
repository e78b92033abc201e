/*
 * Provides a settings provider that forwards each SettingsProvider and
 * IApplicationSettingsProvider call to a CustomizableFileSettingsProvider instance. It also
 * exposes that class's static folder, path and product-name hooks, and reports the WinForms
 * product name as its application name. KSCoreLocalFileSettingsProvider turns user-profile mode
 * off and, when MainAppProductName has been set, passes it on as the product name.
 */
using System;
using System.Configuration;
using System.Collections.Specialized;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Allabex.DwhCore.Utils;
using Allabex.DwhCore.Configuration.KSLocalSettingsProvider;

namespace Allabex.DwhCore.Configuration.KSLocalSettingsProvider
{
  public class KSLocalFileSettingsProvider : SettingsProvider, IApplicationSettingsProvider
  {
    #region Private Members
    private CustomizableFileSettingsProvider impl;
    #endregion

    #region Constructor
    public KSLocalFileSettingsProvider()
    {
      // Each provider instance gets its own delegate, with user-profile mode on by default.
      impl = new CustomizableFileSettingsProvider();
			impl.IsUserProfileSettings = true;
    }
    #endregion

    #region ILocalFileSettingsProvider Members
    public Boolean IsUserProfileSettings
    {
      get
      {
        return (impl.IsUserProfileSettings);
      }
      set
      {
        impl.IsUserProfileSettings = value;
      }
    }

    public String ProductName
    {
      set { impl.SetProductName(value);  }
    }

    public static String UserLocalPath
    {
      get { return (CustomizableFileSettingsProvider.UserLocalPath); }
    }

    public static String LocalSettingsFolder //Папка с настройками пользователя
    {
      get
      {
        return CustomizableFileSettingsProvider.BksUserName;
      }

      set
      {
        // Добавлена папка "Профили" в свойство LocalSettingsFolder
        CustomizableFileSettingsProvider.BksUserName = "Profiles\\" + value;
      }
    }

    #endregion

    #region SettingsProvider Members

    public override String ApplicationName
    {
      get
      {
        // The name comes from the WinForms application's product name, and the setter ignores
        // assignments.
        return (Application.ProductName);
      }
      set
      {
      }
    }

    public override void Initialize(String name, NameValueCollection col)
    {
      // The incoming name is replaced by ApplicationName, so the provider's Name becomes the
      // product name.
      base.Initialize(ApplicationName, col);
    }

    public SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property)
    {
      return (impl.GetPreviousVersion(context, property));
    }

    public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection properties)
    {
      return (impl.GetPropertyValues(context, properties));
    }

    public void Reset(SettingsContext context)
    {
      impl.Reset(context);
    }

    public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection values)
    {
      impl.SetPropertyValues(context, values);
    }

    public void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
    {
      impl.Upgrade(context, properties);
    }
    #endregion

    #region Support Functions

    private Boolean IsUserSetting(SettingsProperty prop)
    {
      return (false);
    }

    #endregion
  }

  #region КомплексСистема

  public class KSCoreLocalFileSettingsProvider : KSLocalFileSettingsProvider
  {
    /// <summary>
    /// Read only in the constructor, so it must be assigned before this provider is constructed. An
    /// empty value keeps the delegate's own product name.
    /// </summary>
    public static String MainAppProductName = "";
    public KSCoreLocalFileSettingsProvider()
      : base()
    {
      // Overrides the true that the base constructor sets.
      IsUserProfileSettings = false;
      if (!String.IsNullOrEmpty(MainAppProductName))
        ProductName = MainAppProductName;
    }
  }

  #endregion
}
