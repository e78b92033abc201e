/*
 * Translates the project's FieldType enum to and from ADO.NET's SqlDbType and DbType, and also to
 * a CLR System.Type and from a TypeCode. Each method is one switch with a catch-all default. None
 * of them keeps state, so they can be called in any order. No input throws: outgoing maps fall
 * back to VarChar, DbType.String or typeof(string), and incoming maps fall back to
 * FieldType.String, or to Unknown for TypeCode. A FieldType member with no case in a given switch
 * is quietly treated as a string type by that method, which is how Bytes, VarBytes and WideString
 * drop out of some maps.
 */
#region Using directives

using System;

#endregion

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Maps between FieldType, SqlDbType, DbType, System.Type and TypeCode. The maps are not
    /// inverses of each other, so a value taken out and back may come back as a different member.
    /// </summary>
    public static class FieldTypeExtensions
    {

        /// <summary>
        /// Date and DateTime both become DateTime, and WideString becomes NVarChar. Any
        /// FieldType without a case, such as Time or Boolean, also falls back to VarChar.
        /// </summary>
        public static System.Data.SqlDbType ConvertToSqlDbType(this Allabex.ASP.Core.Data.FieldType fieldType)
        {
            // The value is not range-checked, so an integer cast to FieldType that matches no
            // declared member also reaches the default and gives VarChar.
            switch (fieldType)
            {
                case Allabex.ASP.Core.Data.FieldType.Largeint:
                    return System.Data.SqlDbType.BigInt;
                case Allabex.ASP.Core.Data.FieldType.Bytes:
                    return System.Data.SqlDbType.Binary;
                case Allabex.ASP.Core.Data.FieldType.String:
                    return System.Data.SqlDbType.VarChar;
                case Allabex.ASP.Core.Data.FieldType.Date:
                case Allabex.ASP.Core.Data.FieldType.DateTime:
                    return System.Data.SqlDbType.DateTime;
                case Allabex.ASP.Core.Data.FieldType.Currency:
                    return System.Data.SqlDbType.Decimal;
                case Allabex.ASP.Core.Data.FieldType.Float:
                    return System.Data.SqlDbType.Float;
                // Blob and Memo go to Image and Text, while Bytes gets fixed-length Binary and
                // VarBytes gets VarBinary, so the four binary and text kinds stay distinct on the
                // way out.
                case Allabex.ASP.Core.Data.FieldType.Blob:
                    return System.Data.SqlDbType.Image;
                case Allabex.ASP.Core.Data.FieldType.Integer:
                    return System.Data.SqlDbType.Int;
                case Allabex.ASP.Core.Data.FieldType.Smallint:
                    return System.Data.SqlDbType.SmallInt;
                case Allabex.ASP.Core.Data.FieldType.Memo:
                    return System.Data.SqlDbType.Text;
                case Allabex.ASP.Core.Data.FieldType.VarBytes:
                    return System.Data.SqlDbType.VarBinary;
                // WideString has a case here but none in ConvertToFieldType(SqlDbType). WideString
                // therefore goes out as NVarChar and comes back as String, so it does not survive
                // a round trip.
                case Allabex.ASP.Core.Data.FieldType.WideString:
                    return System.Data.SqlDbType.NVarChar;
                default:
                    return System.Data.SqlDbType.VarChar;
            }
        }

        /// <summary>
        /// Members without a case, such as NVarChar, Bit or UniqueIdentifier, come back as
        /// FieldType.String. DateTime comes back as DateTime even when the field started as Date.
        /// </summary>
        public static Allabex.ASP.Core.Data.FieldType ConvertToFieldType(this System.Data.SqlDbType sqlDbType)
        {
            // Each of the eleven SqlDbType members listed here round-trips through
            // ConvertToSqlDbType. For example, Text gives Memo, Memo gives Text, Image gives Blob,
            // and Blob gives Image.
            switch (sqlDbType)
            {
                case System.Data.SqlDbType.BigInt:
                    return Allabex.ASP.Core.Data.FieldType.Largeint;
                case System.Data.SqlDbType.Binary:
                    return Allabex.ASP.Core.Data.FieldType.Bytes;
                case System.Data.SqlDbType.VarChar:
                    return Allabex.ASP.Core.Data.FieldType.String;
                case System.Data.SqlDbType.DateTime:
                    return Allabex.ASP.Core.Data.FieldType.DateTime;
                case System.Data.SqlDbType.Decimal:
                    return Allabex.ASP.Core.Data.FieldType.Currency;
                case System.Data.SqlDbType.Float:
                    return Allabex.ASP.Core.Data.FieldType.Float;
                case System.Data.SqlDbType.Image:
                    return Allabex.ASP.Core.Data.FieldType.Blob;
                case System.Data.SqlDbType.Int:
                    return Allabex.ASP.Core.Data.FieldType.Integer;
                case System.Data.SqlDbType.SmallInt:
                    return Allabex.ASP.Core.Data.FieldType.Smallint;
                case System.Data.SqlDbType.Text:
                    return Allabex.ASP.Core.Data.FieldType.Memo;
                case System.Data.SqlDbType.VarBinary:
                    return Allabex.ASP.Core.Data.FieldType.VarBytes;
                default:
                    return Allabex.ASP.Core.Data.FieldType.String;
            }
        }

        /// <summary>
        /// AnsiString maps to Memo, while String maps to String. Binary maps to Blob, not Bytes,
        /// which differs from the SqlDbType mapping.
        /// </summary>
        public static Allabex.ASP.Core.Data.FieldType ConvertToFieldType(this System.Data.DbType dbType)
        {
            // Of the ten DbType members listed here, all but Decimal round-trip through
            // ConvertToDbType. DbType.Decimal gives Currency, but Currency goes out as
            // DbType.Currency, not Decimal.
            switch (dbType)
            {
                case System.Data.DbType.Int64:
                    return Allabex.ASP.Core.Data.FieldType.Largeint;
                case System.Data.DbType.String:
                    return Allabex.ASP.Core.Data.FieldType.String;
                case System.Data.DbType.DateTime:
                    return Allabex.ASP.Core.Data.FieldType.DateTime;
                // Time has a case in both DbType maps but none in ConvertToSqlDbType. Time
                // therefore survives a round trip through DbType but becomes VarChar when sent out
                // as a SqlDbType.
                case System.Data.DbType.Time:
                    return Allabex.ASP.Core.Data.FieldType.Time;
                case System.Data.DbType.Decimal:
                    return Allabex.ASP.Core.Data.FieldType.Currency;
                case System.Data.DbType.Binary:
                    return Allabex.ASP.Core.Data.FieldType.Blob;
                case System.Data.DbType.Int32:
                    return Allabex.ASP.Core.Data.FieldType.Integer;
                case System.Data.DbType.Int16:
                    return Allabex.ASP.Core.Data.FieldType.Smallint;
                case System.Data.DbType.AnsiString:
                    return Allabex.ASP.Core.Data.FieldType.Memo;
                case System.Data.DbType.Double:
                    return Allabex.ASP.Core.Data.FieldType.Float;
                // Unlisted members such as Boolean, Guid, Byte and Date reach this default.
                // DbType.Date in particular gives String, not DateTime.
                default:
                    return Allabex.ASP.Core.Data.FieldType.String;
            }
        }

        /// <summary>
        /// Currency maps to DbType.Currency here, while ConvertToSqlDbType gives Decimal and
        /// ConvertToFieldType(DbType) reads back only Decimal as Currency. So Currency sent out and
        /// read back through DbType returns as String.
        /// </summary>
        public static System.Data.DbType ConvertToDbType(this Allabex.ASP.Core.Data.FieldType fieldType)
        {
            // Date, Bytes, VarBytes, WideString and Boolean have no case here and go to
            // DbType.String. Bytes, for instance, becomes Binary through ConvertToSqlDbType but
            // String through this method.
            switch (fieldType)
            {
                case Allabex.ASP.Core.Data.FieldType.Largeint:
                    return System.Data.DbType.Int64;
                case Allabex.ASP.Core.Data.FieldType.String:
                    return System.Data.DbType.String;
                case Allabex.ASP.Core.Data.FieldType.DateTime:
                    return System.Data.DbType.DateTime;
                case Allabex.ASP.Core.Data.FieldType.Time:
                    return System.Data.DbType.Time;
                case Allabex.ASP.Core.Data.FieldType.Currency:
                    return System.Data.DbType.Currency;
                case Allabex.ASP.Core.Data.FieldType.Blob:
                    return System.Data.DbType.Binary;
                case Allabex.ASP.Core.Data.FieldType.Integer:
                    return System.Data.DbType.Int32;
                case Allabex.ASP.Core.Data.FieldType.Smallint:
                    return System.Data.DbType.Int16;
                // Memo goes out as AnsiString, which is non-Unicode, while String goes out as the
                // Unicode DbType.String. Text with characters outside the connection's code page
                // can be altered when sent as Memo.
                case Allabex.ASP.Core.Data.FieldType.Memo:
                    return System.Data.DbType.AnsiString;
                case Allabex.ASP.Core.Data.FieldType.Float:
                    return System.Data.DbType.Double;
                default:
                    return System.Data.DbType.String;
            }
        }

        /// <summary>
        /// Largeint maps to Int64, as in the DbType and SqlDbType maps. Blob maps to byte[].
        /// </summary>
        public static System.Type ConvertToType(this Allabex.ASP.Core.Data.FieldType fieldType)
        {
            // The ten cases here are the same members as in ConvertToDbType. Bytes and VarBytes
            // reach the default and become typeof(string), not byte[]; only Blob maps to byte[].
            switch (fieldType)
            {
                case Allabex.ASP.Core.Data.FieldType.Largeint:
                    return typeof(System.Int64);
                case Allabex.ASP.Core.Data.FieldType.String:
                    return typeof(System.String);
                case Allabex.ASP.Core.Data.FieldType.DateTime:
                    return typeof(System.DateTime);
                // Time maps to DateTime rather than TimeSpan, so code that reads a Time field by
                // this type receives a full DateTime value.
                case Allabex.ASP.Core.Data.FieldType.Time:
                    return typeof(System.DateTime);
                case Allabex.ASP.Core.Data.FieldType.Currency:
                    return typeof(System.Decimal);
                case Allabex.ASP.Core.Data.FieldType.Blob:
                    return typeof(System.Byte[]);
                case Allabex.ASP.Core.Data.FieldType.Integer:
                    return typeof(System.Int32);
                case Allabex.ASP.Core.Data.FieldType.Smallint:
                    return typeof(System.Int16);
                case Allabex.ASP.Core.Data.FieldType.Memo:
                    return typeof(System.String);
                case Allabex.ASP.Core.Data.FieldType.Float:
                    return typeof(System.Double);
                default:
                    return typeof(System.String);
            }
        }

        /// <summary>
        /// Unsigned and signed codes share one FieldType: UInt16 gives Smallint and UInt64 gives
        /// Largeint. The unsigned range is not kept. Object maps to Variant, while Empty and DBNull
        /// map to Unknown.
        /// </summary>
        public static Allabex.ASP.Core.Data.FieldType ConvertToFieldType(this System.TypeCode typeCode)
        {
            // Several TypeCodes collapse into one FieldType: Byte and SByte give Bytes, Single and
            // Double give Float, and Char and String give String. Sending the result on through
            // ConvertToType gives Double for Float and string for Bytes. A Single or Byte value
            // therefore does not come back as its own type.
            switch (typeCode)
            {
                case System.TypeCode.Boolean:
                    return Allabex.ASP.Core.Data.FieldType.Boolean;
                case System.TypeCode.Byte:
                    return Allabex.ASP.Core.Data.FieldType.Bytes;
                case System.TypeCode.Char:
                    return Allabex.ASP.Core.Data.FieldType.String;
                case System.TypeCode.DateTime:
                    return Allabex.ASP.Core.Data.FieldType.DateTime;
                case System.TypeCode.DBNull:
                    return Allabex.ASP.Core.Data.FieldType.Unknown;
                case System.TypeCode.Decimal:
                    return Allabex.ASP.Core.Data.FieldType.Currency;
                case System.TypeCode.Double:
                    return Allabex.ASP.Core.Data.FieldType.Float;
                case System.TypeCode.Empty:
                    return Allabex.ASP.Core.Data.FieldType.Unknown;
                case System.TypeCode.Int16:
                    return Allabex.ASP.Core.Data.FieldType.Smallint;
                case System.TypeCode.Int32:
                    return Allabex.ASP.Core.Data.FieldType.Integer;
                case System.TypeCode.Int64:
                    return Allabex.ASP.Core.Data.FieldType.Largeint;
                case System.TypeCode.Object:
                    return Allabex.ASP.Core.Data.FieldType.Variant;
                // SByte is signed and Byte is not, but both give Bytes, so the sign is not
                // recorded.
                case System.TypeCode.SByte:
                    return Allabex.ASP.Core.Data.FieldType.Bytes;
                case System.TypeCode.Single:
                    return Allabex.ASP.Core.Data.FieldType.Float;
                case System.TypeCode.String:
                    return Allabex.ASP.Core.Data.FieldType.String;
                case System.TypeCode.UInt16:
                    return Allabex.ASP.Core.Data.FieldType.Smallint;
                case System.TypeCode.UInt32:
                    // UInt32 shares Integer with Int32, which ConvertToType maps to Int32. A
                    // UInt32 value of 3000000000 is above Int32.MaxValue of 2147483647, so it does
                    // not fit the type this field reports.
                    return Allabex.ASP.Core.Data.FieldType.Integer;
                case System.TypeCode.UInt64:
                    return Allabex.ASP.Core.Data.FieldType.Largeint;
                // Every TypeCode member has its own case above, so this default is reached only by
                // a value outside the enum, such as (TypeCode)100.
                default:
                    return Allabex.ASP.Core.Data.FieldType.Unknown;
            }
        }
    }
}
