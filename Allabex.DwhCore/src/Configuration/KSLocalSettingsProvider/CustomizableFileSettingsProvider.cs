using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Allabex.DwhCore.Configuration.KSLocalSettingsProvider
{
  /// <summary>
  /// Keeps user-scoped settings in a user.config XML file in the user's local application data
  /// folder: Company\Product (as UserConfigSelector says), plus BksUserName ("Profiles\user") when
  /// IsUserProfileSettings is set. The file has the layout of a .NET user.config:
  /// configuration/userSettings/&lt;settings class&gt;/setting[@name, @serializeAs]/value, the value
  /// holding the serialized text (base64 for binary settings).
  /// The folder does not depend on the version, so every version reads the same file.
  /// </summary>
  public class CustomizableFileSettingsProvider : SettingsProvider, IApplicationSettingsProvider
  {
    private const String ConfigFileName = "user.config";
    private const uint CompanyFlag = 0x10;
    private const uint ProductFlag = 0x20;

    private static readonly UserConfigLocationOption UserConfigSelector = UserConfigLocationOption.Company_Product;
    private static readonly Object FileLock = new Object();
    private static String bksUserName = String.Empty;

    private String productName = Application.ProductName;

    /// <summary>
    /// Settings of a user profile: stored in the BksUserName subfolder.
    /// </summary>
    public Boolean IsUserProfileSettings { get; set; }

    public void SetProductName(String name)
    {
      productName = name;
    }

    /// <summary>
    /// Profile subfolder of the user ("Profiles\name"), empty when no profile is chosen.
    /// </summary>
    public static String BksUserName
    {
      get { return bksUserName; }
      set { bksUserName = value ?? String.Empty; }
    }

    /// <summary>
    /// The local settings folder of the current profile.
    /// </summary>
    public static String UserLocalPath
    {
      get { return ProfileFolder(Application.ProductName); }
    }

    private static String ProfileFolder(String product)
    {
      return Path.Combine(ApplicationFolder(product), BksUserName.Replace('\\', Path.DirectorySeparatorChar));
    }

    private static String ApplicationFolder(String product)
    {
      String path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      if (((uint)UserConfigSelector & CompanyFlag) != 0)
        path = Path.Combine(path, Application.CompanyName ?? String.Empty);
      if (((uint)UserConfigSelector & ProductFlag) != 0)
        path = Path.Combine(path, product ?? String.Empty);
      return path;
    }

    private String ConfigFilePath
    {
      get
      {
        String folder = IsUserProfileSettings ? ProfileFolder(productName) : ApplicationFolder(productName);
        return Path.Combine(folder, ConfigFileName);
      }
    }

    public override String ApplicationName
    {
      get { return productName; }
      set { productName = value; }
    }

    private static String GroupName(SettingsContext context)
    {
      String group = (String)context["GroupName"];
      String key = context["SettingsKey"] as String;
      return String.IsNullOrEmpty(key) ? group : group + "." + key;
    }

    private XmlDocument Load()
    {
      XmlDocument doc = new XmlDocument();
      if (File.Exists(ConfigFilePath))
        doc.Load(ConfigFilePath);
      else
        doc.AppendChild(doc.CreateElement("configuration"));
      return doc;
    }

    private static XmlElement Child(XmlElement parent, String name, String attrValue, Boolean create)
    {
      foreach (XmlNode node in parent.ChildNodes)
      {
        XmlElement el = node as XmlElement;
        if (el != null && el.Name == name && (attrValue == null || el.GetAttribute("name") == attrValue))
          return el;
      }
      if (!create)
        return null;
      XmlElement child = parent.OwnerDocument.CreateElement(name);
      if (attrValue != null)
        child.SetAttribute("name", attrValue);
      parent.AppendChild(child);
      return child;
    }

    private static XmlElement Group(XmlDocument doc, SettingsContext context, Boolean create)
    {
      XmlElement userSettings = Child(doc.DocumentElement, "userSettings", null, create);
      if (userSettings == null)
        return null;
      return Child(userSettings, XmlConvert.EncodeLocalName(GroupName(context)), null, create);
    }

    public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection properties)
    {
      SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
      lock (FileLock)
      {
        XmlElement group = Group(Load(), context, false);
        foreach (SettingsProperty property in properties)
        {
          SettingsPropertyValue value = new SettingsPropertyValue(property);
          XmlElement setting = group == null ? null : Child(group, "setting", property.Name, false);
          if (setting != null)
          {
            String text = setting["value"] == null ? String.Empty : setting["value"].InnerText;
            if (property.SerializeAs == SettingsSerializeAs.Binary)
              value.SerializedValue = Convert.FromBase64String(text);
            else
              value.SerializedValue = text;
            value.IsDirty = false;
          }
          values.Add(value);
        }
      }
      return values;
    }

    /// <summary>
    /// Writes the changed values; a value set to null is removed, so its default applies again.
    /// </summary>
    public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection values)
    {
      lock (FileLock)
      {
        XmlDocument doc = Load();
        XmlElement group = Group(doc, context, true);
        foreach (SettingsPropertyValue value in values)
        {
          if (!value.IsDirty)
            continue;
          XmlElement setting = Child(group, "setting", value.Name, value.PropertyValue != null);
          if (setting == null)
            continue;
          if (value.PropertyValue == null)
          {
            group.RemoveChild(setting);
            continue;
          }
          Object serialized = value.SerializedValue;
          setting.SetAttribute("serializeAs", value.Property.SerializeAs.ToString());
          XmlElement element = Child(setting, "value", null, true);
          element.InnerText = serialized is byte[] ? Convert.ToBase64String((byte[])serialized) : Convert.ToString(serialized);
          value.IsDirty = false;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        doc.Save(ConfigFilePath);
      }
    }

    /// <summary>
    /// Drops the stored values of the settings class, so they go back to their defaults.
    /// </summary>
    public void Reset(SettingsContext context)
    {
      lock (FileLock)
      {
        XmlDocument doc = Load();
        XmlElement group = Group(doc, context, false);
        if (group == null)
          return;
        group.ParentNode.RemoveChild(group);
        doc.Save(ConfigFilePath);
      }
    }

    /// <summary>
    /// The file is shared by all versions, so the previous version's value is the stored one.
    /// </summary>
    public SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property)
    {
      SettingsPropertyCollection properties = new SettingsPropertyCollection();
      properties.Add(property);
      return GetPropertyValues(context, properties)[property.Name];
    }

    /// <summary>
    /// Nothing to carry over: the file is shared by all versions.
    /// </summary>
    public void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
    {
    }
  }
}
