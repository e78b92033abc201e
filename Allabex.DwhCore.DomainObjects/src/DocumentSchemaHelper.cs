/*
 * Builds a DocumentSchema for an object code from GET_OBJECT_FIELDS: table 0 gives list column
 * titles, table 1 gives control definitions and table 3 gives document properties. Once the
 * controls are built, their data coordinates are collected by control code. Each control's
 * dictionary mapping is then resolved into coordinates through that collection. A second call,
 * DOC_EDIT with link -1, is read only for the column shape of each result set, and that becomes
 * TableSchemaCollection. Control attributes arrive as key=value lines plus an optional style
 * string, and both are flattened into one StringDictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using Allabex.DwhCore.Data;
using Allabex.DwhCore.Exceptions;
using Allabex.DwhCore.Logging;
using System.Collections;

namespace Allabex.DwhCore.DomainObjects
{
    public class DocumentSchemaHelper
    {
        public DocumentSchema GetDocumentSchema(CommandArguments arguments)
        {
            if (arguments == null)
            {
                throw new Exception("Ошибка при получении схемы документа, не заданы аргументы команды.");
            }

            // Arguments[0] must be non-null. Its text becomes the schema's object code and is
            // reused in the DOC_EDIT call.
            string objectCode = arguments.Arguments[0].ToString();

            string queryString = string.Format("exec GET_OBJECT_FIELDS @cObj='{0}'"
                                               , objectCode.Replace("'", "''")
            );

            Loggers.Main.DebugFormat("Получение схемы документа [{0}].", queryString);

            DataSet dataSet = QueryHelper.ExecuteDataSet(arguments.ConnectionString, arguments.CommandTimeout, queryString);

            // A null dataset, or one with fewer than two tables, stops here before any parsing.
            if (dataSet == null || dataSet.Tables.Count < 2)
            {
                throw new IncorrectSqlResultException("Датасет со схемой документа не содержит необходимого количества таблиц");
            }

            DocumentSchema result = BuildFlatDocumentSchemaObject(dataSet, objectCode);

            // Column shapes come from a second server call, made only after the field definitions
            // have been parsed.
            result.TableSchemaCollection = GetValuesSchema(arguments, objectCode);

            return result;
        }

        /// <summary>
        /// Reads only the shape of the results. GetSchemaTable describes the columns of the current
        /// result set, and each description becomes one DataTable, named 0, 1, 2 and so on in the
        /// order DOC_EDIT returns the sets. The loop body runs at least once, taking the current
        /// set before NextResult moves on and stopping when no set remains.
        /// </summary>
        private static TableSchemaCollection GetValuesSchema(CommandArguments commandArguments, string objectCode)
        {
            string queryString = string.Format("exec DOC_EDIT @nLink=-1, @cObjCode='{0}'"
                                               , objectCode.Replace("'", "''")
            );
            Loggers.Main.DebugFormat("Получение информации о полях документа [{0}].", queryString);

            DataSet schemaDataSet = new DataSet("SchemaTables");

            int i = 0;

            IDataReader reader = QueryHelper.ExecuteDataReader(commandArguments.ConnectionString, queryString);
            
            while (true)
            {
                DataTable table = reader.GetSchemaTable();
                // The postfix i++ uses the old value, so the first table is named 0.
                table.TableName = i++.ToString();

                schemaDataSet.Tables.Add(table);

                if (!reader.NextResult()) break;
            }
            // The schema tables are separate DataTables already added to schemaDataSet, so they
            // stay usable after the reader is closed.
            reader.Close();

            return new TableSchemaCollection(schemaDataSet);
        }

        /// <summary>
        /// Order matters here. All controls must exist before any coordinates are collected, and
        /// all coordinates must be collected before any dictionary mapping is resolved, because a
        /// mapping can name a control that appears later in table 1.
        /// </summary>
        private static DocumentSchema BuildFlatDocumentSchemaObject(DataSet dataSet, string objectCode)
        {
            DocumentSchema result = new DocumentSchema(objectCode);

            result.Raw = dataSet;

            BuildListSchema(result, dataSet.Tables[0]);
            BuildEditSchema(result, dataSet.Tables[1]);

            // Collects coordinates for every control first. For example, a control ed with both a
            // column and a key column contributes the entries ed and ed_h.
            foreach (ControlSchema controlSchema in result.ControlSchemas.Values)
            {
                AddControlDataCoordinatesToDictionary(controlSchema, result.ControlCoordinates);
            }

            foreach (ControlSchema controlSchema in result.ControlSchemas.Values)
            {
                // ControlsToDictionaryFieldsMap maps a control name to a dictionary field. Here it
                // is inverted into DictionaryFieldsMap, which maps a field to a list of
                // coordinates, so one field can feed several controls.
                foreach (KeyValuePair<string, string> map in controlSchema.ControlsToDictionaryFieldsMap)
                {
                    string controlName = map.Key;
                    string dictionaryFieldName = map.Value;

                    if (!controlSchema.DictionaryFieldsMap.ContainsKey(dictionaryFieldName))
                    {
                        controlSchema.DictionaryFieldsMap[dictionaryFieldName] = new List<DataCoordinates>();
                    }

                    // A name matching a known control resolves to that control's table and column.
                    // Any other name is treated as a column of this control's own table: for
                    // example, qty with no control named qty gives (TableName, qty).
                    if (result.ControlCoordinates.ContainsKey(controlName))
                    {
                        controlSchema.DictionaryFieldsMap[dictionaryFieldName].Add(result.ControlCoordinates[controlName]);
                    }
                    else
                    {
                        controlSchema.DictionaryFieldsMap[dictionaryFieldName].Add(new DataCoordinates(controlSchema.TableName, controlName));
                    }
                }
            }

            // Document properties are read from table 3; table 2 is not used in this method.
            BuildPropertiesSchema(result, dataSet.Tables[3]);

            return result;
        }

        /// <summary>
        /// Maps each row's FIELD_DATA value to its TITLE value through the ListColumnNames indexer.
        /// </summary>
        private static void BuildListSchema(DocumentSchema documentSchema, DataTable dataTable)
        {
            foreach (DataRow dr in dataTable.Rows)
            {
                documentSchema.ListColumnNames[dr["FIELD_DATA"].ToString()] = dr["TITLE"].ToString();
            }
        }

        /// <summary>
        /// Each row of table 1 becomes a ControlSchema with trimmed text values. A row with an
        /// asptype gets its type from it. Otherwise, a class_name of GRID_CLASS, compared ignoring
        /// case, makes it a Grid. Rows with neither are skipped by continue and never added to
        /// ControlSchemas.
        /// </summary>
        private static void BuildEditSchema(DocumentSchema documentSchema, DataTable dataTable)
        {
            foreach (DataRow dr in dataTable.Rows)
            {
                ControlSchema controlSchema = new ControlSchema();

                controlSchema.DocumentSchema = documentSchema;
                controlSchema.ObjectCode = dr["obj_code"].ToString().Trim();
                controlSchema.Title = dr["title"].ToString().Trim();

                // Lower-cased here so that GetControlType can compare it against lower-case names.
                string aspType = dr["asptype"].ToString().Trim().ToLower();
                controlSchema.TableName = dr["field_alias"].ToString().Trim();
                controlSchema.ColumnName = dr["field_data"].ToString().Trim();
                controlSchema.KeyColumnName = dr["field_key"].ToString().Trim();
                controlSchema.DictionaryCode = dr["dictionary"].ToString().Trim();

                string className = dr["class_name"].ToString().Trim();
                if (!string.IsNullOrEmpty(aspType))
                {
                    controlSchema.Type = GetControlType(aspType);
                }
                else if(!string.IsNullOrEmpty(className) && String.Equals(className, "GRID_CLASS", StringComparison.InvariantCultureIgnoreCase))
                {
                    controlSchema.Type = ControlType.Grid;
                }
                else
                {
                    continue;
                }

                // Attributes are parsed only for rows that received a type.
                string attributes = dr["attributes"].ToString().Trim();
                string labelAttributes = dr["label_attributes"].ToString().Trim();

                controlSchema.Attributes = ExtractAttributes(attributes);
                controlSchema.LabelAttributes = ExtractAttributes(labelAttributes);

                // Dictionary lists are read only for controls that have a dictionary code. The two
                // comma-separated lists are paired by position: fields a,b with columns x,y map x
                // to a and y to b. Lists of different lengths throw with the object and control
                // codes in the message.
                if (!string.IsNullOrEmpty(controlSchema.DictionaryCode))
                {
                    string[] dictionaryFields = dr["dictionary_fields_list"].ToString().Trim().Split(',');
                    string[] dictionaryColumns = dr["dictionary_columns_list"].ToString().Trim().Split(',');

                    if (dictionaryFields.Length != dictionaryColumns.Length)
                    {
                        string message = string.Format("В схеме объекта [{0}] не совпадает длина DICTIONARY_COLUMNS_LIST и DICTIONARY_FIELDS_LIST для контрола [{1}]", documentSchema.ObjectCode, controlSchema.ObjectCode);
                        throw new Exception(message);
                    }

                    for (int i = 0; i < dictionaryFields.Length; i++)
                    {
                        controlSchema.ControlsToDictionaryFieldsMap[dictionaryColumns[i].Trim()] = dictionaryFields[i].Trim();
                    }
                }
                // Only rows that received a control type reach this point; the trimmed obj_code
                // serves as the key.
                documentSchema.ControlSchemas.Add(controlSchema.ObjectCode, controlSchema);
            }
        }

        /// <summary>
        /// Switches the table's DefaultView RowFilter once per property code and reads VALUE from
        /// the first matching row. A code that is absent leaves its schema member unchanged. That
        /// DefaultView belongs to the table kept in Raw, and its filter stays set to GRID_SETTINGS
        /// afterwards.
        /// </summary>
        private static void BuildPropertiesSchema(DocumentSchema documentSchema, DataTable dataTable)
        {
            DataView dv = dataTable.DefaultView;

            dv.RowFilter = "PROP_CODE = 'TITLE'";
            
            if (dv.Count > 0)
            {
                documentSchema.Title = dv[0]["VALUE"].ToString();
            }

            dv.RowFilter = "PROP_CODE = 'CLOSE_CODE'";
            if (dv.Count > 0)
            {
                documentSchema.CloseCode = dv[0]["VALUE"].ToString();
            }

            dv.RowFilter = "PROP_CODE = 'OBJECT_ALIASES'";
            if (dv.Count > 0)
            {
                // OBJECT_ALIASES holds XML that is deserialized into a DataDescriptor; malformed
                // XML throws from Deserialize.
                StringReader sr = new StringReader(dv[0]["VALUE"].ToString());
                XmlSerializer serializer = new XmlSerializer(typeof(DataDescriptor));
                documentSchema.DataDescriptor = (DataDescriptor)serializer.Deserialize(sr);
            }

            dv.RowFilter = "PROP_CODE = 'GRID_SETTINGS'";
            if (dv.Count > 0)
            {
                // GRID_SETTINGS holds XML for GridSettings: a root element g with c child elements
                // carrying n, o and w attributes.
                StringReader sr = new StringReader(dv[0]["VALUE"].ToString());
                XmlSerializer serializer = new XmlSerializer(typeof(GridSettings));
                documentSchema.ListGridSettings = (GridSettings)serializer.Deserialize(sr);
            }
        }

        /// <summary>
        /// Any value starting with gc is treated as a grid column before the switch is consulted.
        /// The listed names map to their types, and any other name gives Unknown rather than an
        /// error. For example, gcprice gives GridColumn and label gives Label.
        /// </summary>
        private static ControlType GetControlType(string asptype)
        {
            // BuildEditSchema calls this only with a non-empty, lower-cased value.
            if (string.IsNullOrEmpty(asptype))
            {
                throw new ArgumentNullException("asptype", "Не инициализирована строка с типом контрола");
            }

            if (asptype.StartsWith("gc"))
            {
                return ControlType.GridColumn;
            }

            switch (asptype)
            {
                case "webtextbox":
                case "webtextedit":
                case "textbox":
                    return ControlType.TextBox;
                case "webdatechooser":
                    return ControlType.DateTimeEdit;
                case "checkbox":
                    return ControlType.CheckBox;
                case "dropdownlist":
                    return ControlType.ComboBox;
                case "webnumericedit":
                    return ControlType.NumericEdit;
                case "groupbox":
                    return ControlType.GroupBox;
                case "label":
                    return ControlType.Label;
            }
            return ControlType.Unknown;
        }

        /// <summary>
        /// Controls without a table get no coordinates. A column adds an entry under the control
        /// code, and a key column adds one under the code plus _h. For example, control sum on
        /// table T with column c and key column k yields sum → (T, c) and sum_h → (T, k).
        /// </summary>
        private static void AddControlDataCoordinatesToDictionary(ControlSchema controlSchema, IDictionary<string, DataCoordinates> controlDataCoordinates)
        {
            if (controlDataCoordinates == null)
            {
                throw new ArgumentNullException("controlDataCoordinates", "Не инициализирован справочник координат контролов");
            }

            if (string.IsNullOrEmpty(controlSchema.TableName))
            {
                return;
            }

            if (!string.IsNullOrEmpty(controlSchema.ColumnName))
            {
                controlDataCoordinates.Add(controlSchema.ObjectCode
                                           , new DataCoordinates(controlSchema.TableName, controlSchema.ColumnName));
            }

            if (!string.IsNullOrEmpty(controlSchema.KeyColumnName))
            {
                string keyControlObjectCode = string.Format("{0}{1}"
                                                            , controlSchema.ObjectCode
                                                            , "_h");
                controlDataCoordinates.Add(keyControlObjectCode
                                           , new DataCoordinates(controlSchema.TableName, controlSchema.KeyColumnName));
            }
        }

        /// <summary>
        /// Splits on CRLF and on = alternately into key/value pairs, then splits the style value on
        /// ; and : into more pairs stored in the same dictionary. For example, width=100px, then
        /// CRLF, then style=color:red;top:5px gives width=100, style=color:red;top:5, color=red and
        /// top=5. StringDictionary keys are case-insensitive, so Style also matches style.
        /// </summary>
        private static StringDictionary ExtractAttributes(string attributes)
        {
            StringDictionary attributeValues = new StringDictionary();

            if (string.IsNullOrEmpty(attributes))
            {
                return attributeValues;
            }

            string[] attributePairs;

            try
            {
                attributePairs = Regex.Split(attributes, "\r\n|=");
            }
            catch (ArgumentException ex)
            {
                Loggers.Main.Error("Ошибка при разборе атрибутов контрола", ex);
                return attributeValues;
            }

            // The style entry is itself parsed as a value first, so a trailing px is removed from
            // it as well.
            ParseAttributesArray(attributePairs, attributeValues);

            if (attributeValues.ContainsKey("style"))
            {
                try
                {
                    attributePairs = Regex.Split(attributeValues["style"], @";|:");
                }
                catch (ArgumentException ex)
                {
                    Loggers.Main.Error("Ошибка при разборе атрибута style", ex);
                    return attributeValues;
                }
                ParseAttributesArray(attributePairs, attributeValues);
            }

            return attributeValues;
        }

        /// <summary>
        /// Takes the items two at a time, as a key then a value; an odd final item has no value and
        /// is dropped. Keys are trimmed. Values lose surrounding spaces and double quotes, then one
        /// trailing px, so "12px" becomes 12. A repeated key keeps its last value.
        /// </summary>
        private static void ParseAttributesArray(IEnumerable attributes, StringDictionary attributesDictionary)
        {
            IEnumerator attributesEnum = attributes.GetEnumerator();

            while (attributesEnum.MoveNext())
            {
                string key = ((string)attributesEnum.Current).Trim();

                if (attributesEnum.MoveNext())
                {
                    string value = (string)attributesEnum.Current;
                    value = Regex.Replace(value.Trim(' ', '"'), "px$", "");
                    attributesDictionary[key] = value;
                }
            }
        }
    }
}
