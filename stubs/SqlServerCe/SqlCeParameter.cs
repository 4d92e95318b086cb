// Stand-in for SQL Server Compact (System.Data.SqlServerCe): command parameters, handed to SQLite under the same @NAME.
using System;
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
    public class SqlCeParameter
    {
        private readonly string m_ParameterName;
        private readonly object m_Value;

        public SqlCeParameter(string name, object value)
        {
            m_ParameterName = name;
            m_Value = value;
        }

        public string ParameterName
        {
            get { return m_ParameterName; }
        }

        /// <summary>
        /// Null and DBNull.Value are both written as NULL.
        /// </summary>
        public object Value
        {
            get { return m_Value; }
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly List<SqlCeParameter> m_Parameters = new List<SqlCeParameter>();

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            m_Parameters.Add(parameter);
            return parameter;
        }

        internal IEnumerable<SqlCeParameter> Items
        {
            get { return m_Parameters; }
        }
    }
}
