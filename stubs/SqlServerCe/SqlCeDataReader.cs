// Stand-in for SQL Server Compact (System.Data.SqlServerCe): a forward-only reader over a SQLite result.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// SQLite keeps every integer as Int64; values are handed out as Int32 where they fit, as the
    /// project's int columns come from SQL Server Compact.
    /// </summary>
    public class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader m_Reader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            m_Reader = reader;
        }

        public object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public bool Read()
        {
            return m_Reader.Read();
        }

        /// <summary>
        /// Exact name first, then ignoring case; IndexOutOfRangeException when no column matches.
        /// </summary>
        public int GetOrdinal(string name)
        {
            for (int i = 0; i < m_Reader.FieldCount; i++)
            {
                if (m_Reader.GetName(i) == name)
                {
                    return i;
                }
            }
            for (int i = 0; i < m_Reader.FieldCount; i++)
            {
                if (string.Equals(m_Reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        public bool IsDBNull(int ordinal)
        {
            return m_Reader.IsDBNull(ordinal);
        }

        public object GetValue(int ordinal)
        {
            return ToCeValue(m_Reader.GetValue(ordinal));
        }

        /// <summary>
        /// Throws InvalidCastException on NULL and on non-numeric values.
        /// </summary>
        public int GetInt32(int ordinal)
        {
            object value = m_Reader.GetValue(ordinal);
            if (value is long || value is int || value is short || value is byte || value is decimal || value is double || value is bool)
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            throw new InvalidCastException("Column " + ordinal + " does not hold an integer.");
        }

        /// <summary>
        /// Throws InvalidCastException on NULL and on non-text values.
        /// </summary>
        public string GetString(int ordinal)
        {
            object value = m_Reader.GetValue(ordinal);
            string text = value as string;
            if (text == null)
            {
                throw new InvalidCastException("Column " + ordinal + " does not hold text.");
            }
            return text;
        }

        /// <summary>
        /// SQLite stores dates as text; a text value is parsed in the invariant culture.
        /// </summary>
        public DateTime GetDateTime(int ordinal)
        {
            object value = m_Reader.GetValue(ordinal);
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            string text = value as string;
            if (text == null)
            {
                throw new InvalidCastException("Column " + ordinal + " does not hold a date.");
            }
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            m_Reader.Close();
        }

        public void Dispose()
        {
            m_Reader.Dispose();
        }

        internal static object ToCeValue(object value)
        {
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
            {
                return (int)(long)value;
            }
            return value;
        }
    }
}
