/*
 * Turns a DataSet returned by a report query into one HTML page and a numeric result level. Tables
 * with an XMLHeader column open a report section, and tables with an XMLColumn column add a
 * description/data table pair to the current section. Init groups the tables, convertDataTable
 * renders each pair through three XSLT passes loaded from embedded resources, and
 * GetNewReportDataFromDataSet wraps the sections in a fixed page header and footer. GetHtmlCode
 * then appends any ready-made HTMLCODE/RESULT tables and keeps the highest level found.
 * AddHtmlCodeToDataSet stores that outcome back into the DataSet as a new table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using Allabex.DwhCore.Logging;
using Allabex.DwhCore.ResourcesHelper;
using Allabex.DwhCore.Utils;
using ResourceHelper = Allabex.DwhCore.ResourcesHelper.ResourceHelper;
using System.IO;

namespace Allabex.DwhCore.DomainObjects {
    public static class HTMLReport {
        /// <summary>
        /// One report section as found by Init: a header table plus the description tables that
        /// follow it.
        /// </summary>
        private class Report {
            /// <summary>
            /// Index in the DataSet of the table with the XMLHeader column, or -1 when data tables
            /// came before any header table.
            /// </summary>
            public int header;
            /// <summary>
            /// Indices of the XMLColumn tables of this section, in DataSet order. Each is rendered
            /// together with the table right after it.
            /// </summary>
            public List<int> descdata;
            /// <summary>
            /// Highest result level among the header table and its data tables, as read by
            /// GetResultFromTable.
            /// </summary>
            public int Result;

            public Report(int header, List<int> descdata) {
                this.header = header;
                this.descdata = descdata;
            }
        }

        /// <summary>
        /// Rendered HTML with its result level. The parameterless form means empty HTML and level
        /// 0, which is what GetHtmlCode returns for a null DataSet.
        /// </summary>
        public class HTMLReportData {
            public string HTMLCode = "";
            public int Result = 0;

            public HTMLReportData() {
            }

            public HTMLReportData(string HTMLCode, int Result) {
                this.HTMLCode = HTMLCode;
                this.Result = Result;
            }

            /// <summary>
            /// A result string that IsNumber rejects (empty, "null", "na", text) becomes 0. A
            /// fractional string such as "2.00" is read as a number and rounded to an integer.
            /// </summary>
            public HTMLReportData(string HTMLCode, string Result) {
                this.HTMLCode = HTMLCode;
                this.Result = IsNumber(Result) ? Convert.ToInt32(Convert.ToDouble(Result)) : 0;
            }
        }

        #region Временная структура

        /// <summary>
        /// A table with this column opens a new section in Init and counts as raw report input for
        /// ExistsRawReport.
        /// </summary>
        private const String HEADER_COLUMN_NAME_FLAG = "XMLHeader";
        /// <summary>
        /// A table with this column is the description half of a pair. The data table must come
        /// right after it in the DataSet.
        /// </summary>
        private const String DATA_COLUMN_NAME_FLAG = "XMLColumn";
        /// <summary>
        /// A table holding both of these columns carries HTML that is already rendered; GetHtmlCode
        /// reads them from its first row.
        /// </summary>
        private const String HTMLCODE_COLUMN_NAME = "HTMLCODE";
        private const String RESULT_COLUMN_NAME = "RESULT";

        private const String XSLT_PREPARE_FILENAME = "XMLReportPrepareWeb.xslt";
        private const String XSLT_PREPARE_GROUPS = "XMLReportPrepareGroups.xslt";
        private const String XSLT_HTML_FILENAME = "XMLReport.xslt";

        private static String GetPathToFile(String filename) {
            return String.Format(@"{0}\{1}", PathHelper.StartupPath + @"\Resources", filename);
        }

        /// <summary>
        /// Walks the tables in order, closing the current section whenever a new header table
        /// appears and adding the last section at the end. Example: tables 0 header, 1 XMLColumn, 2
        /// data, 3 header, 4 XMLColumn, 5 data give the sections (0, [1]) and (3, [4]). A table
        /// with both flag columns opens a section and is also added to it as a description table.
        /// </summary>
        private static List<Report> Init(System.Data.DataSet ds) {
            List<Report> list = new List<Report>();
            Report rep = null;
            for (int i = 0; i < ds.Tables.Count; i++) {
                System.Data.DataTable dt = ds.Tables[i];

                if (dt.Columns.Contains(HEADER_COLUMN_NAME_FLAG)) {
                    if (rep != null) list.Add(rep);
                    rep = new Report(i, new List<int>());
                    // The header table's own cRepResult sets the starting level; later data tables
                    // can only raise it.
                    rep.Result = GetResultFromTable(dt);
                }
                if (dt.Columns.Contains(DATA_COLUMN_NAME_FLAG)) {
                    // Data tables seen before any header get a section with header -1, which later
                    // renders with no header or footer text.
                    if (rep == null) {
                        rep = new Report(-1, new List<int>());
                    }
                    rep.descdata.Add(i);
                    // Math.Max keeps the highest level, so a level 2 in any data table of the
                    // section wins over a header level of 0.
                    rep.Result = Math.Max(rep.Result, GetResultFromTable(dt));
                }
            }
            if (rep != null)
                list.Add(rep);
            return list;
        }

        /// <summary>
        /// Builds the page. A one-row table holds the fixed HTML header, with its styles and
        /// version line, and the footer, with the time of generation; these surround the rendered
        /// sections.
        /// </summary>
        private static HTMLReportData GetNewReportDataFromDataSet(System.Data.DataSet ds) {
            System.Data.DataSet headerAndFooter = new System.Data.DataSet();
            headerAndFooter.Tables.Add("Table0");
            headerAndFooter.Tables[0].Columns.Add("HTMLHeader", typeof(string));
            headerAndFooter.Tables[0].Columns.Add("HTMLFooter", typeof(string));

            headerAndFooter.Tables[0].Rows.Add(new Object[] {
"<HTML>  " +
"<HEAD><META HTTP-EQUIV=CONTENT-TYPE CONTENT=\"TEXT/HTML; CHARSET=WINDOWS-1251\">  " +
"<STYLE>  " +
"BODY {   " +
"FONT-FAMILY: COURIER NEW, COURIER;   " +
"FONT-SIZE: X-SMALL;   " +
"COLOR: BLACK;  " +
"}    " +
"PRE {   " +
"FONT-FAMILY: COURIER NEW, COURIER;   " +
"FONT-SIZE: X-SMALL;   " +
"COLOR: BLACK;  " +
"}    " +
"H1 {   " +
"FONT-SIZE: SMALL;   " +
"MARGIN:0;   " +
"PADDING: 2 2 4 2;  " +
"}    " +
"HR {   " +
"HEIGHT: 1;   " +
"COLOR: GRAY;  " +
"}    " +
".QUOTE {   " +
"BACKGROUND: #DDDDFF;  " +
"}    " +
"#WARN {   " +
"COLOR: RED;   " +
"FONT-WEIGHT: BOLD;  " +
"}    " +
"#INFO {   " +
"COLOR: BLUE;   " +
"FONT-WEIGHT: BOLD;  " +
"}    " +
"#GOOD {   " +
"COLOR: GREEN;   " +
"FONT-WEIGHT: BOLD;  " +
"}    " +
"#LOCK {   " +
"COLOR: GRAY;   " +
"FONT-WEIGHT: BOLD;  " +
"}    " +
"#NONE {   " +
"COLOR: BLACK;  " +
"}      " +
"TABLE.GRID {   " +
"FONT-FAMILY: COURIER NEW, COURIER;   " +
"FONT-SIZE: X-SMALL;   " +
"BORDER: 1 GRAY SOLID;   " +
"WIDTH: 100%;  " +
"}    " +
"TH {   " +
"COLOR: BLACK;  " +
"}    " +
"TR.SUBTITLE {   " +
"BACKGROUND: #EFEFEF;  " +
"}    " +
"TR.ODD {   " +
"BACKGROUND: WHITE;  " +
"}    " +
"TR.EVEN {   " +
"BACKGROUND: #EFEFFF;  " +
"}    " +
"TD.CELL {   BORDER: 0;   }    " +
"    " +
"TABLE.GRID_IN {   " +
"FONT-FAMILY: COURIER NEW, COURIER;   " +
"FONT-SIZE: X-SMALL;   " +
"BORDER: 1 GRAY SOLID;   " +
"WIDTH: 100%;  " +
"}    " +
"TR.TITLE TH {   " +
"BACKGROUND: SILVER;   " +
"COLOR: BLACK;   " +
"BORDER-BOTTOM:1 GRAY SOLID;   " +
"PADDING: 0 4 0 4;  " +
"}    " +
".hrefstyle {   " +
"cursor:pointer;   " +
"text-decoration:underline;   " +
"color:blue  " +
"}    " +
".error {   " +
"color: #cc0000;  " +
"}    " +
".warn {   " +
"color: #999900;  " +
"}    " +
".xlnum {   " +
"mso-number-format:\\#\\,\\#\\#0\\.00;   " +
"text-align:right;  " +
"}  " +
"</STYLE>  " +
"</HEAD>  " +
"<BODY>  " +
"<HR><TABLE STYLE=\"WIDTH: 100%;FONT-SIZE: 10;\">" +
"<TR><TD ALIGN=RIGHT>ПК \"Хранилище-КС\" вер. " + Allabex.DwhCore.Utils.PathHelper.Version +
"</TD></TR></TABLE>  ", "<BR><BR><TABLE STYLE=\"WIDTH: 100%;FONT-SIZE: 10;\">" +
"<TR>  " +
"<TD>" +
"Дата формирования: " + System.DateTime.Now.Date.ToString() + "<BR>" +
"Время формирования: " + System.DateTime.Now.TimeOfDay.ToString() + "" +
"</TD><TD>&nbsp;</TD>  " +
"<TD ALIGN=RIGHT><BR></TD>  " +
"</TR></TABLE>  " +
"</BODY>  " +
"</HTML>  " });



            StringBuilder sb = new StringBuilder();
            int Result = 0;
            List<Report> list = Init(ds);
            // A single section with no data tables and level 0 yields empty HTML and 0, so no page
            // frame is written at all.
            if (list.Count == 1 && list[0].descdata.Count == 0 && list[0].Result == 0)
                return new HTMLReportData(sb.ToString(), Result);

            if (headerAndFooter != null) if (headerAndFooter.Tables[0].Columns.Contains("HTMLHeader")) sb.Append(headerAndFooter.Tables[0].Rows[0]["HTMLHeader"].ToString());
            foreach (Report report in list) {
                // Sections with no data tables are still printed when their level is 2 or higher,
                // so their header and footer text reaches the output.
                if (report.descdata.Count == 0 && report.Result < 2)
                    continue;

                System.Data.DataTable dt;
                // A new empty table has no rows, so GetPartOfHtmlProtocol adds no header or footer
                // text for a section without a header table.
                if (report.header == -1) {
                    dt = new System.Data.DataTable();
                }
                else {
                    dt = ds.Tables[report.header];
                }

                StringBuilder sbtemp = new StringBuilder();

                foreach (int pos in report.descdata) {
                    sbtemp.Append(convertDataTable(ds, pos));
                }
                // Each section becomes its cRepHeader text, then the HTML of its pairs in order,
                // then its cRepFooter text.
                sb.Append(GetPartOfHtmlProtocol(dt, sbtemp.ToString()));
                // The page level is the highest level among printed sections only; skipped
                // sections do not count.
                Result = Math.Max(Result, report.Result);
            }
            if (headerAndFooter != null) if (headerAndFooter.Tables[0].Columns.Contains("HTMLFooter")) sb.Append(headerAndFooter.Tables[0].Rows[0]["HTMLFooter"].ToString());

            return new HTMLReportData(sb.ToString(), Result);
        }

        /// <summary>
        /// Scans the rows of the header table by their code column. If several rows share a code,
        /// the last one wins. The table needs code and value columns whenever it has rows.
        /// </summary>
        private static String GetPartOfHtmlProtocol(System.Data.DataTable headerTable, string html) {
            string LEFT = "";
            string RIGHT = "";
            foreach (System.Data.DataRow row in headerTable.Rows) {
                switch ((row["code"]).ToString()) {
                    case "cRepHeader":
                        LEFT = row["value"].ToString();
                        break;

                    case "cRepFooter":
                        RIGHT = (row["value"].ToString());
                        break;
                }
            }

            StringBuilder TOTAL = new StringBuilder();

            TOTAL.Append(LEFT);
            TOTAL.Append(html);
            TOTAL.Append(RIGHT);
            return TOTAL.ToString();
        }

        /// <summary>
        /// Returns the first cRepResult value that IsNumber accepts, rounded to an int. Non-numeric
        /// cRepResult rows are skipped, and a table without any gives 0. Example, with a period as
        /// the culture's decimal separator: "2.7" gives 3. Convert.ToInt32 on a double rounds
        /// halves to even, so "2.5" gives 2.
        /// </summary>
        private static int GetResultFromTable(System.Data.DataTable dt) {
            foreach (System.Data.DataRow row in dt.Rows) {
                switch (row["code"].ToString()) {
                    case "cRepResult":
                        if (IsNumber(row["value"].ToString()))
                            return Convert.ToInt32(Convert.ToDouble(row["value"].ToString()));
                        break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Renders one description/data pair. Table pos and table pos + 1 are written into one XML
        /// document, then passed through the prepare, grouping and HTML stylesheets in turn. Any
        /// step that fails gets a HelpLink message naming the step, is logged with the text it
        /// worked on and is rethrown.
        /// </summary>
        private static String convertDataTable(System.Data.DataSet ds, int pos) {
            string xmlColumn = "";
            using (TextWriter sw = new StringWriter()) {
                sw.WriteLine("<?xml version = '1.0' encoding='utf-8' standalone='yes'?>\n<root>");

                // Needs pos + 1 to be a valid table index; the data table is taken by position,
                // not by name.
                System.Data.DataTable tabHeader = ds.Tables[pos];
                System.Data.DataTable tabData = ds.Tables[pos + 1];



                // The DataSet and the tables are renamed before each WriteXml to set the element
                // names the stylesheets see: the description table is written under Description
                // and the data table under Data, with each row named row. The old names are put
                // back after each write.
                string oldDsName = ds.DataSetName;
                string oldTName = tabHeader.TableName;
                ds.DataSetName = "Description";
                tabHeader.TableName = "row"; tabHeader.WriteXml(sw); tabHeader.TableName = oldTName;
                oldTName = tabData.TableName;
                ds.DataSetName = "Data";
                tabData.TableName = "row"; tabData.WriteXml(sw); tabData.TableName = oldTName;
                ds.DataSetName = oldDsName;

                sw.WriteLine("\n</root>");
                xmlColumn = sw.ToString();
            }


            XmlDocument xmlDocument = new XmlDocument();
            try {
                xmlDocument.LoadXml(xmlColumn);
            }
            catch (Exception e) {
                e.HelpLink = "Ошибка перевода DataTable в XML";
                Loggers.Main.Error(xmlColumn, e);
                throw e;
            }

            XmlDocument xslt = new XmlDocument();
            try {
                xslt.Load(ResourceHelper.LoadStream(string.Format("Allabex.DWH.Resources.{0}", XSLT_PREPARE_FILENAME)));
            }
            catch (Exception e) {
                e.HelpLink = String.Format("Ошибка загрузки {0}", XSLT_PREPARE_FILENAME);
                Loggers.Main.Error("", e);
                throw e;
            }

            string transformed = "";

            try {
                transformed = getTransformedDocument(xslt, xmlDocument);
            }
            catch (Exception e) {
                e.HelpLink = String.Format("Ошибка первой трансформации {0}", XSLT_PREPARE_FILENAME);
                Loggers.Main.Error("", e);
                throw e;
            }

            try {
                // Each pass's output is parsed back into xmlDocument so the next pass reads it, so
                // every intermediate result must be well-formed XML.
                xmlDocument.LoadXml(transformed);
            }
            catch (Exception e) {
                e.HelpLink = String.Format("Некорректный результат первой трансформации {0}", XSLT_PREPARE_FILENAME);
                Loggers.Main.Error(transformed, e);
                throw e;
            }



            try {
                xslt.Load(ResourceHelper.LoadStream(String.Format("Allabex.DWH.Resources.{0}", XSLT_PREPARE_GROUPS)));
            }
            catch (Exception e) {
                e.HelpLink = String.Format("Ошибка загрузки {0}", XSLT_PREPARE_GROUPS);
                Loggers.Main.Error("", e);
                throw e;
            }

            try {
                transformed = getTransformedDocument(xslt, xmlDocument);
            }
            catch (Exception e) {
                e.HelpLink = String.Format("Ошибка второй трансформации {0}", XSLT_PREPARE_GROUPS);
                Loggers.Main.Error("", e);
                throw e;
            }


            try {
                xmlDocument.LoadXml(transformed);
            }
            catch (Exception e) {
                e.HelpLink = String.Format("Некорректный результат второй трансформации {0}", XSLT_PREPARE_GROUPS);
                Loggers.Main.Error(transformed, e);
                throw e;
            }

            try {
                xslt.Load(ResourceHelper.LoadStream(String.Format("Allabex.DWH.Resources.{0}", XSLT_HTML_FILENAME)));
            }
            catch (Exception e) {
                e.HelpLink = String.Format("Ошибка загрузки {0}", XSLT_HTML_FILENAME);
                Loggers.Main.Error("", e);
                throw e;
            }

            string html = "";
            try {
                html = getTransformedDocument(xslt, xmlDocument);
            }
            catch (Exception e) {
                e.HelpLink = String.Format("Ошибка второй трансформации {0}", XSLT_HTML_FILENAME);
                Loggers.Main.Error("", e);
                throw e;
            }

            return html;
        }

        /// <summary>
        /// Compiles the stylesheet again on every call and runs it over the serialized text of xml.
        /// TrustedXslt turns on the document() function and embedded script in the stylesheet.
        /// </summary>
        private static string getTransformedDocument(XmlDocument xslt, XmlDocument xml) {
            StringBuilder sb = new StringBuilder();

            XslCompiledTransform xslTransform = new XslCompiledTransform();
            xslTransform.Load(xslt, XsltSettings.TrustedXslt, new XmlUrlResolver());

            TextReader tr = new StringReader(xml.InnerXml);
            XmlReader reader = XmlReader.Create(tr);

            XmlWriterSettings settings = new XmlWriterSettings();
            // Auto conformance lets the output be a fragment as well as a whole document.
            settings.ConformanceLevel = ConformanceLevel.Auto;
            XmlWriter writer = XmlWriter.Create(sb, settings);
            xslTransform.Transform(reader, writer);

            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// True when any table has either report flag column; GetHtmlCode runs the XSLT pipeline
        /// only in that case. A null DataSet gives false.
        /// </summary>
        public static bool ExistsRawReport(System.Data.DataSet ds) {
            if (ds == null) {
                return false;
            }
            foreach (System.Data.DataTable dt in ds.Tables) {
                if (dt.Columns.Contains(HEADER_COLUMN_NAME_FLAG) || dt.Columns.Contains(DATA_COLUMN_NAME_FLAG)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when a single table holds both HTMLCODE and RESULT; a table with just one of
        /// them does not count.
        /// </summary>
        public static bool ExistsHtmlCodeAndResult(System.Data.DataSet ds) {
            if (ds == null) {
                return false;
            }
            foreach (System.Data.DataTable dt in ds.Tables) {
                if (dt.Columns.Contains(HTMLCODE_COLUMN_NAME) && dt.Columns.Contains(RESULT_COLUMN_NAME)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the raw report output first, then the first row of each ready-made HTMLCODE/RESULT
        /// table that has rows, in table order, and keeps the highest level. Example: a raw report
        /// of level 1 plus a table with RESULT "2" gives level 2.
        /// </summary>
        public static HTMLReportData GetHtmlCode(System.Data.DataSet ds) {
            if (ds == null) {
                return new HTMLReportData();
            }

            List<HTMLReportData> reports = new List<HTMLReportData>();

            if (ExistsRawReport(ds))
                reports.Add(GetNewReportDataFromDataSet(ds));

            if (ExistsHtmlCodeAndResult(ds)) {
                foreach (System.Data.DataTable dt in ds.Tables) {
                    if (dt.Rows.Count > 0 && dt.Columns.Contains(HTMLCODE_COLUMN_NAME) && dt.Columns.Contains(RESULT_COLUMN_NAME)) {
                        reports.Add(new HTMLReportData(dt.Rows[0][HTMLCODE_COLUMN_NAME].ToString(), dt.Rows[0][RESULT_COLUMN_NAME].ToString()));
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            int resultCode = 0;
            foreach (HTMLReportData report in reports) {
                sb.Append(report.HTMLCode);
                resultCode = Math.Max(resultCode, report.Result);
            }
            return new HTMLReportData(sb.ToString(), resultCode);
        }

        /// <summary>
        /// Wraps the GetHtmlCode result in the single row of a new table that belongs to no
        /// DataSet.
        /// </summary>
        public static System.Data.DataRow GetHtmlCodeRow(System.Data.DataSet ds) {
            HTMLReportData data = GetHtmlCode(ds);
            return new System.Data.DataTable {
                Columns = { { HTMLCODE_COLUMN_NAME, typeof (String) }, { RESULT_COLUMN_NAME, typeof (Int32) }, },
                Rows = { { new object[] { data.HTMLCode, data.Result } } }
            }.Rows[0];
        }

        /// <summary>
        /// Does nothing when the DataSet already holds an HTMLCODE/RESULT table, so repeated calls
        /// add at most one such table. In that case any raw report tables are not rendered here
        /// either.
        /// </summary>
        public static void AddHtmlCodeToDataSet(System.Data.DataSet ds) {
            if (ds == null) {
                return;
            }
            if (ExistsHtmlCodeAndResult(ds)) {
                return;
            }
            HTMLReportData data = GetHtmlCode(ds);

            System.Data.DataTable dt;
            // A new GUID as the table name keeps it from clashing with names already in the
            // DataSet.
            Guid randomGuid = Guid.NewGuid();
            dt = new System.Data.DataTable(randomGuid.ToString());
            dt.Columns.Add(HTMLCODE_COLUMN_NAME, typeof(String));
            dt.Columns.Add(RESULT_COLUMN_NAME, typeof(Int32));
            dt.Rows.Add(new object[] { data.HTMLCode, data.Result });
            ds.Tables.Add(dt);
        }

        public static bool IsNumber(object value) {
            if (IsStringEmpty(value)) {
                return false;
            }
            try {
                Convert.ToDouble(value);
            }
            catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Treats null, DBNull and blank text as empty, and also, ignoring case and surrounding
        /// spaces, null, "null" in quotes, na and undefined.
        /// </summary>
        private static bool IsStringEmpty(object stringA) {
            if (stringA == null || stringA.ToString().Trim() == String.Empty || stringA == DBNull.Value || stringA.ToString().ToLower().Trim() == "\"null\"" || stringA.ToString().ToLower().Trim() == "null" || stringA.ToString().Trim().ToLower() == "na" || stringA.ToString().ToLower().Trim() == "undefined")
                return true;
            else
                return false;
        }
    }
}
