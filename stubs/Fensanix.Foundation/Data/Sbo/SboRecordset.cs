// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
using System;
using System.Data;
using System.Globalization;

namespace Fensanix.Foundation.Data.Sbo
{
    /// <summary>
    /// The rows of a query, loaded in full so that the connection is free for the next query.
    /// </summary>
    internal class SboRecordset : ISboRecordset
    {
        private readonly DataTable m_table;

        public SboRecordset(DataTable table)
        {
            m_table = table;
        }

        public bool EoF
        {
            get { return m_table.Rows.Count == 0; }
        }

        public T GetTypedValue<T>(string column)
        {
            object value = m_table.Rows[0][column];
            return value is DBNull ? default(T) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            m_table.Dispose();
        }
    }
}
