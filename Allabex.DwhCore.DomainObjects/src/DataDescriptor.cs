using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Allabex.DwhCore.DomainObjects {
    [XmlRoot(ElementName="cAlias",Namespace="",IsNullable=false)]
[GeneratedCodeAttribute("xsd", "2.0.50727.42"), SerializableAttribute(), DebuggerStepThroughAttribute(), DesignerCategoryAttribute("code"), XmlTypeAttribute(AnonymousType=true)]
public class DataDescriptor {
    
    private TableDescriptor[] tableDescriptorsField;
       
    [XmlElementAttribute("r")]
    public TableDescriptor[] TableDescriptors {
        get { return this.tableDescriptorsField; }
        set { this.tableDescriptorsField = value; }
    }
}

[GeneratedCodeAttribute("xsd", "2.0.50727.42"), SerializableAttribute(), DebuggerStepThroughAttribute(), DesignerCategoryAttribute("code"), XmlTypeAttribute(AnonymousType=true)]
public class TableDescriptor {
    
    private string nameField;
    
    private string keyFieldField;
    
    private string relationField;

    private string m_tname;
    private byte m_tlink;
    
    private byte typeField;
    
    private SignInfo signInfoField;
    
    private ControlInfo[] controlInfosField;
    
    private byte orderField;
    
    [XmlElementAttribute("ca")]
    public string Name {
        get { return this.nameField; }
        set { this.nameField = value; }
    }
    
    [XmlElementAttribute("key")]
    public string KeyField {
        get { return this.keyFieldField; }
        set { this.keyFieldField = value; }
    }

    [XmlElementAttribute("rel")]
    public string Relation {
        get { return this.relationField; }
        set { this.relationField = value; }
    }

    [XmlElementAttribute("tname")]
    public string tname {
        get { return this.m_tname; }
        set { this.m_tname = value; }
    }
    [XmlElementAttribute("tlink")]
    public byte tlink {
        get { return this.m_tlink; }
        set { this.m_tlink = value; }
    }
    [XmlElementAttribute("ttype")]
    public byte Type {
        get { return this.typeField; }
        set { this.typeField = value; }
    }
    
    [XmlElementAttribute("signInfo")]
    public SignInfo SignInfo {
        get { return this.signInfoField; }
        set { this.signInfoField = value; }
    }
    
    [XmlArrayItemAttribute("f", IsNullable=false)]
    public ControlInfo[] ControlInfos {
        get { return this.controlInfosField; }
        set { this.controlInfosField = value; }
    }
    
    [XmlAttributeAttribute("order")]
    public byte Order {
        get { return this.orderField; }
        set { this.orderField = value; }
    }
}

[GeneratedCodeAttribute("xsd", "2.0.50727.42"), SerializableAttribute(), DebuggerStepThroughAttribute(), DesignerCategoryAttribute("code"), XmlTypeAttribute(AnonymousType=true)]
public class SignInfo {
    
    private SignField[] signFieldsField;
    
    private string separatorField;
    
    private string orderField;

    [XmlElementAttribute("f")]
    public SignField[] SignFields {
        get { return this.signFieldsField; }
        set { this.signFieldsField = value; }
    }

    [XmlAttributeAttribute("SEP")]
    public string Separator {
        get { return this.separatorField; }
        set { this.separatorField = value; }
    }

    [XmlAttributeAttribute("order")]
    public string Order {
        get { return this.orderField; }
        set { this.orderField = value; }
    }
}

[GeneratedCodeAttribute("xsd", "2.0.50727.42"), SerializableAttribute(), DebuggerStepThroughAttribute(), DesignerCategoryAttribute("code"), XmlTypeAttribute(AnonymousType=true)]
public class SignField {
    
    private string fieldNameField;

    [XmlAttributeAttribute("name")]
    public string FieldName {
        get { return this.fieldNameField; }
        set { this.fieldNameField = value; }
    }
}

[GeneratedCodeAttribute("xsd", "2.0.50727.42"), SerializableAttribute(), DebuggerStepThroughAttribute(), DesignerCategoryAttribute("code"), XmlTypeAttribute(AnonymousType=true)]
public class ControlInfo {
    private string metaNameField;
    private string fieldNameField;
    
    [XmlAttributeAttribute("t")]
    public string MetaName {
        get { return this.metaNameField; }
        set { this.metaNameField = value; }
    }
    
    [XmlAttributeAttribute("n")]
    public string FieldName {
        get { return this.fieldNameField; }
        set { this.fieldNameField = value; }
    }
}
}
