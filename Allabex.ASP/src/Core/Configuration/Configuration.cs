using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml.Schema;
using System.ComponentModel;
using System.Collections;
using System.ComponentModel.Design;							// ExpandableObjectConverter
using System.Drawing.Design;								// UITypeEditor
using System.Globalization;									// CultureInfo
using System.Reflection;									// MethodInfo
using System.Collections.Specialized;						// StringCollection
using System.Xml.Serialization;

namespace Allabex.ASP.Core.Configuration
{
    #region Base

    /// <summary>
    ///		Conversion of the the Yes | No collection to true | false
    /// </summary>
    public class BooleanYesNoTypeConverter : BooleanConverter
    {
        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context, which can be used to extract additional information about the environment this converter is being invoked from. This parameter or properties of this parameter can be null.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"></see> to use as the current culture.</param>
        /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
        /// <param name="destType">The <see cref="T:System.Type"></see> to convert the value parameter to.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="destType"></paramref> parameter is null.</exception>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertTo(
			ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture,
			object value,
			Type destType)
        {
            // Ignores destType and culture: any value is cast to bool and shown as "Да" or "Нет".
            if (!(bool)value)
                return "Нет";
            else
                return "Да";
        }

        /// <summary>
        /// Converts the given object to the type of this converter, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context, which can be used to extract additional information about the environment this converter is being invoked from. This parameter or properties of this parameter can be null.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"></see> to use as the current culture.</param>
        /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Only "Да" (case-insensitive) maps to true; every other string maps to false. A
            // non-string value makes the cast throw.
            return ((string)value).Equals("Да", StringComparison.CurrentCultureIgnoreCase);
        }
    }

    #endregion

    #region ConfigurationCollection

    /// <summary>
    /// Adapts a configuration element collection to IList so property grids and list editors can
    /// edit it. Items must be ConfigurationElement; the type-checking members throw
    /// ArgumentException otherwise.
    /// </summary>
    public abstract class ConfigurationCollectionBase : System.Configuration.ConfigurationElementCollection, System.Collections.IList
    {
        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.IList" /> has a fixed size.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Collections.IList" /> has a fixed size; otherwise, false.
        /// </returns>
        public bool IsFixedSize
        {
            get { return false; }
        }

        bool System.Collections.IList.IsReadOnly
        {
            get { return base.IsReadOnly(); }
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <param name="index">Index indicator of the element to get or set.</param>
        public object this[Int32 index]
        {
            get { return BaseGet(index); }
            // The indexer setter calls BaseAdd at that index rather than replacing in place.
            set { BaseAdd(index, (ConfigurationElement)value); }
        }

        /// <summary>
        /// Adds an element to the end of the collection and returns the index of the element.
        /// </summary>
        /// <param name="element">The object to add to the end of the collection.</param>
        public virtual int Add(object element)
        {
            if (!(element is ConfigurationElement))
                throw new ArgumentException("Объект не является элементом конфигурации.", "element");
            BaseAdd((ConfigurationElement)element);
            // The returned index is wherever the base collection placed the element, not
            // necessarily the end.
            return BaseIndexOf((ConfigurationElement)element);
        }

        /// <summary>
        /// Removes all objects from the collection.
        /// </summary>
        public virtual void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// Determines whether the collection contains a specific element.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Object" /> to locate in the <see cref="T:System.Collections.IList" />.</param>
        public virtual bool Contains(object element)
        {
            if (!(element is ConfigurationElement))
                throw new ArgumentException("Объект не является элементом конфигурации.", "element");
            return BaseIndexOf((ConfigurationElement)element) >= 0;
        }

        /// <summary>
        /// Determines the index of a specific item in the collection.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Object" /> to locate in the <see cref="T:System.Collections.IList" />.</param>
        public virtual int IndexOf(object element)
        {
            // Unlike Contains, there is no type check, so a non-element fails with
            // InvalidCastException.
            return BaseIndexOf((ConfigurationElement)element);
        }

        /// <summary>
        /// Inserts an element into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="element" /> should be inserted.</param>
        /// <param name="element">The object to insert into the collection.</param>
        public virtual void Insert(int index, object element)
        {
            if (!(element is ConfigurationElement))
                throw new ArgumentException("Объект не является элементом конфигурации.", "element");
            BaseAdd(index, (ConfigurationElement)element);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the collection.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Object" /> to remove from the collection.</param>
        public virtual void Remove(object element)
        {
            if (!(element is ConfigurationElement))
                throw new ArgumentException("Объект не является элементом конфигурации.", "element");
            // Removal goes by key, so any element with the same key is removed, not only this
            // instance.
            BaseRemove(GetElementKey((ConfigurationElement)element));
        }

        /// <summary>
        /// Removes the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        public virtual void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        #region Locks

        /// <summary>
        /// Lock members are hidden with Browsable(false) so property grids do not show them.
        /// </summary>
        [Browsable(false)]
        public new bool LockItem
        {
            get { return base.LockItem; }
            set { base.LockItem = value; }
        }

        [Browsable(false)]
        public new ConfigurationLockCollection LockElements
        {
            get { return base.LockElements; }
        }

        [Browsable(false)]
        public new ConfigurationLockCollection LockAttributes
        {
            get { return base.LockAttributes; }
        }

        [Browsable(false)]
        public new ConfigurationLockCollection LockAllElementsExcept
        {
            get { return base.LockAllElementsExcept; }
        }

        [Browsable(false)]
        public new ConfigurationLockCollection LockAllAttributesExcept
        {
            get { return base.LockAllAttributesExcept; }
        }

        [Browsable(false)]
        public new ElementInformation ElementInformation
        {
            get { return base.ElementInformation; }
        }
        #endregion
    }


    public abstract class ConfigurationCollectionBase<TConfigurationElement>: ConfigurationCollectionBase
        where TConfigurationElement : ConfigurationElement, new ()
    {
        /// <summary>
        /// Setting through the key ignores the key and adds the value.
        /// </summary>
        new public virtual TConfigurationElement this[ object key ]
        {
            get {return (TConfigurationElement)BaseGet(key);}
            set {base.Add(value);}
        }
    }

    public class ConfigurationCollectionTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string);
        }

        public override object ConvertTo(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value,
            Type destType)
        {
            // Shown in property grids as a summary such as "( Всего: 3 )" instead of listing the
            // items.
            return String.Format("( Всего: {0} )", ((ConfigurationCollectionBase)value).Count);
        }
    }

    #endregion

    #region ConfigurationElement

    /// <summary>
    /// Base for editable settings elements. Clone goes through Copy so subclasses return full
    /// copies of their own type, and the element always reports itself as not read-only so settings
    /// screens can edit it.
    /// </summary>
    public abstract class ConfigurationElementBase : ConfigurationElement, IConfigurationElement, ICloneable
    {
        #region Ctor

        public abstract void CopyTo(ConfigurationElementBase settings);
        public abstract ConfigurationElementBase Copy();

        protected ConfigurationElementBase()
            : base()
        {
        }

        #endregion
        #region Methods
        protected override void Init()
        {
            base.Init();
        }

        [Browsable(false)]
        public new bool LockItem
        {
            get { return base.LockItem; }
            set { base.LockItem = value; }
        }

        [Browsable(false)]
        public new ConfigurationLockCollection LockElements
        {
            get { return base.LockElements; }
        }

        [Browsable(false)]
        public new ConfigurationLockCollection LockAttributes
        {
            get { return base.LockAttributes; }
        }

        [Browsable(false)]
        public new ConfigurationLockCollection LockAllElementsExcept
        {
            get { return base.LockAllElementsExcept; }
        }

        [Browsable(false)]
        public new ConfigurationLockCollection LockAllAttributesExcept
        {
            get { return base.LockAllAttributesExcept; }
        }

        [Browsable(false)]
        public new ElementInformation ElementInformation
        {
            get { return base.ElementInformation; }
        }

        public virtual object Clone()
        {
            return Copy();
        }

        public override bool IsReadOnly()
        {
            return false;
        }
        #endregion
    }

    [TypeConverter(typeof(PropertySorter))]
    public class BaseConnectionSettingsConfigurationElement : ConfigurationElementBase, IConfigurationElement, ICloneable
    {
        public BaseConnectionSettingsConfigurationElement()
            : base()
        {
        }


        protected override void Init()
        {
            base.Init();
            // Address defaults to an empty string, while Login and Password default to null.
            this.Properties.Add(new ConfigurationProperty("Address", typeof(string), "",
                                                          null,
                                                          null,
                                                          ConfigurationPropertyOptions.None));
            this.Properties.Add(new ConfigurationProperty("Login", typeof(string), null,
                                                         null,
                                                         null,
                                                         ConfigurationPropertyOptions.None));
            this.Properties.Add(new ConfigurationProperty("Password", typeof(string), null,
                                                         null,
                                                         null,
                                                         ConfigurationPropertyOptions.None));
        }

        /// <summary>
        /// Адрес Url
        /// </summary>
        [Description("Url адрес.")]
        [Browsable(true)]
        [PropertyOrder(10)]
        [DisplayName("Адрес")]
        public string Address
        {
            get
            {
                // Any read failure is reported as null rather than thrown.
                try
                {
                    return (string)this["Address"];
                }
                catch
                {
                    return null;
                }
            }
            set { this["Address"] = value; }
        }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        [Description("Имя пользователя.")]
        [DisplayName("Имя")]
        [PropertyOrder(20)]
        [Browsable(true)]
        public string Login
        {
            get
            {
                try
                {
                    return (string)this["Login"];
                }
                catch
                {
                    return null;
                }
            }
            set { this["Login"] = value; }
        }

        /// <summary>
        /// Пароль
        /// </summary>
        [Browsable(true)]
        [PasswordPropertyText(true)]
        [PropertyOrder(30)]
        [DisplayName("Пароль")]
        [Description("Пароль пользователя.")]
        public string Password
        {
            get
            {
                try
                {
                    return (string)this["Password"];
                }
                catch
                {
                    return null;
                }
            }
            set { this["Password"] = value; }
        }

        #region Methods

        #region CopyTo & Copy
        /// <summary>
        /// Полное копирование настроек
        /// </summary>
        public override void CopyTo(ConfigurationElementBase settings) //IConfigurationElement
        {
            try
            {
                // Replacing a null target only changes the local variable; the copy made here is
                // discarded.
                if (settings == null)
                    settings = new BaseConnectionSettingsConfigurationElement();

                if (settings is BaseConnectionSettingsConfigurationElement)
                {
                    BaseConnectionSettingsConfigurationElement set = settings as BaseConnectionSettingsConfigurationElement;
                    set.Address = Address;
                    set.Login = Login;
                    set.Password = Password;
                }
                else
                {
                    throw new ArgumentException("Параметр должен иметь тип 'BaseConnectionSettingsConfigurationElement'.",
                                                "settings");
                }
            }
            catch (Exception ex)
            {
                // All failures, including a wrong target type, come out wrapped in a general
                // Exception.
                throw new Exception("Ошибка при копировании настроек соединения.", ex);
            }
        }

        /// <summary>
        /// Полное копирование
        /// </summary>
        public override ConfigurationElementBase Copy() //IConfigurationElement
        {
            BaseConnectionSettingsConfigurationElement newSettings = new BaseConnectionSettingsConfigurationElement();
            CopyTo(newSettings);
            return newSettings;
        }

        #endregion

        public override object Clone() //IConfigurationElement - ICloneable
        {
            return Copy();
        }

        public override bool Equals(object settings)
        {
            if (settings == null) return false;
            if (!(settings is BaseConnectionSettingsConfigurationElement)) return false;
            // base.Equals here is the ConfigurationElement comparison; if it matches, the field
            // checks are skipped.
            if (base.Equals(settings)) return true;
            var newSettings = settings as BaseConnectionSettingsConfigurationElement;

            // Compares ignoring case, including Password. A null field equals only null.
            if (
                !string.Equals(newSettings.Address, Address, StringComparison.CurrentCultureIgnoreCase) ||
                !string.Equals(newSettings.Login, Login, StringComparison.CurrentCultureIgnoreCase) ||
                !string.Equals(newSettings.Password, Password, StringComparison.CurrentCultureIgnoreCase)
                )
                return false;

            return true;
        }

        #region ToString()
        public override string ToString()
        {
            return Address;
        }
        #endregion

        #endregion
    }
    #endregion
}
