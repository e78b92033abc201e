/*
 * Holds the inputs of one command call: positional arguments, a connection string, a timeout, a
 * caching flag, a command code and ClickOnce version data. Callers fill Arguments and then read it
 * by position, as NavigatorContextMenuHelper does with its two values and with ConnectionString
 * and CommandTimeout. ToString gives a one-line summary for logs.
 */
using System;
using Allabex.DwhCore.Data;

namespace Allabex.DwhCore.DomainObjects {
    public class CommandArguments {
        private object[] m_arguments = null;
        /// <summary>
        /// Stays 0 unless a caller sets it.
        /// </summary>
        private int m_commandTimeout;
        private string m_connectionString = null;
        private bool m_isCaching = false;
        private string m_code = "";
        private string m_clickOnceVersion = null;
        private string m_clickOnceUpdateLocation = null;


        public bool IsCaching {
            get { return m_isCaching; }
            set { m_isCaching = value; }
        }

        public string ConnectionString {
            get { return m_connectionString; }
            set { m_connectionString = value; }
        }

        public int CommandTimeout {
            get { return m_commandTimeout; }
            set { m_commandTimeout = value; }
        }

        /// <summary>
        /// The array is null until Arguments is assigned, so the indexer needs an array set first;
        /// valid positions run from 0 to its length minus one.
        /// </summary>
        public object this[int pos] {
            get { return m_arguments[pos]; }
            set { m_arguments[pos] = value; }
        }

        public object[] Arguments {
            get { return m_arguments; }
            set { m_arguments = value; }
        }

        public string Code {
            get { return m_code; }
            set { m_code = value; }
        }

        public string ClickOnceVersion {
            get { return m_clickOnceVersion; }
            set { m_clickOnceVersion = value; }
        }

        public string ClickOnceUpdateLocation {
            get { return m_clickOnceUpdateLocation; }
            set { m_clickOnceUpdateLocation = value; }
        }

        /// <summary>
        /// Lists code, timeout, caching flag and ClickOnce version, then each argument numbered
        /// from 0. A null argument prints as empty brackets, and the connection string and update
        /// location are left out. Example: Code=[A] TimeOut=[30] IsCaching=[False]
        /// ClickOnceVersion=[] arg0=[x].
        /// </summary>
        public override string ToString() {
            string result = String.Format("Code=[{0}] TimeOut=[{1}] IsCaching=[{2}] ClickOnceVersion=[{3}]", Code, CommandTimeout, IsCaching, ClickOnceVersion);
            int i = 0;
            if (m_arguments != null) {
                foreach (object o in m_arguments) {
                    result += String.Format(" arg{0}=[{1}]", i++, o);
                }
            }
            return result;
        }

        public CommandArguments() { }
    }
}
