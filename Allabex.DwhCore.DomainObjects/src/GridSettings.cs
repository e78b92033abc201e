using System.Xml.Serialization;


[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false, ElementName="g")]
public class GridSettings {
    
    private gC[] cField;
    
    [System.Xml.Serialization.XmlElementAttribute("c")]
    public gC[] Columns {
        get {
            return this.cField;
        }
        set {
            this.cField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class gC : System.IComparable {
    
    private string nField;
    
    private ushort oField;
    
    private ushort wField;
    
    [System.Xml.Serialization.XmlAttributeAttribute("n")]
    public string n {
        get {
            return this.nField;
        }
        set {
            this.nField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute("o")]
    public ushort o {
        get {
            return this.oField;
        }
        set {
            this.oField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute("w")]
    public ushort w {
        get {
            return this.wField;
        }
        set {
            this.wField = value;
        }
    }

    int System.IComparable.CompareTo(object o)
    {
        gC that = (gC)o;
        if (this.o > that.o) return 1;
        if (this.o < that.o) return -1;
        return 0;
    }

}
