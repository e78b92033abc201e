namespace Allabex.ASP.Core.Data
{
    #region FieldType   

    /// <summary>Types of fields in a DataSet.</summary>
    public enum FieldType
    {
        /// <summary>Unknown field type</summary>
        Unknown,
        /// <summary>String (ANSI) field</summary>
        String,
        /// <summary>Small integer field</summary>
        Smallint,
        /// <summary>Integer field</summary>
        Integer,
        /// <summary>Word field</summary>
        Word,
        /// <summary>Boolean field</summary>
        Boolean,
        /// <summary>Floating point number field</summary>
        Float,
        /// <summary>Currency field</summary>
        Currency,
        /// <summary>Binary Coded Decimal (4 bits per digit) field</summary>
        BCD,
        /// <summary>Date field</summary>
        Date,
        /// <summary>Time field</summary>
        Time,
        /// <summary>Date/Time combination field</summary>
        DateTime,
        /// <summary>Fixed number of bytes field</summary>
        Bytes,
        /// <summary>Variable number of bytes field</summary>
        VarBytes,
        /// <summary>Auto increment integer field</summary>
        AutoInc,
        /// <summary>Binary large object</summary>
        Blob,
        /// <summary>Memo text field</summary>
        Memo,
        /// <summary>Binary graphic field</summary>
        Graphic,
        /// <summary>Formatted text Memo field</summary>
        FmtMemo,
        /// <summary>Database specific Paradox OLE object</summary>
        ParadoxOle,
        /// <summary>Database specific dBase OLE object</summary>
        DBaseOle,
        /// <summary>Untyped binary BLOB value</summary>
        TypedBinary,
        /// <summary>Cursor (result set reference) field</summary>
        Cursor,
        /// <summary>Fixed string value field 
        /// (length is specified in the DataColumn.Size property)</summary>
        FixedChar,
        /// <summary>Wide character string</summary>
        WideString,
        /// <summary>Large integer field</summary>
        Largeint,
        /// <summary>Abstract data type field</summary>
        ADT,
        /// <summary>Array field</summary>
        Array,
        /// <summary>Reference to ADT</summary>
        Reference,
        /// <summary>Nested DataSet</summary>
        DataSet,
        /// <summary>Oracle BLOB field</summary>
        OraBlob,
        /// <summary>Oracle CLOB field</summary>
        OraClob,
        /// <summary>Universal data type (FieldTypes as would hold any ADO datatype</summary>
        Variant,
        /// <summary>COM Interface</summary>
        Interface,
        /// <summary>OLE Object (Can support custom properties and methods)</summary>
        IDispatch,
        /// <summary>128-bit ID field</summary>
        Guid,
        /// <summary>DateTime stamp</summary>
        TimeStamp,
        /// <summary>Binary Coded Decimal field (BDE only)</summary>
        FMTBcd,
        /// <summary>BDS4 WideChar string field (BDE only)</summary>
        FixedWideChar,
        /// <summary>Variable length character data field (BDE only)</summary>
        WideMemo,
        /// <summary>Oracle DateTime</summary>
        OraTimeStamp,
        /// <summary>Oracle IntervalYM or IntervalDS</summary>
        OraInterval,
    }
    #endregion
}
