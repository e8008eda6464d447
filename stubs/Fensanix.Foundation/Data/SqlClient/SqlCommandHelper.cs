// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
using System;
using System.Globalization;
using System.Text;

namespace Fensanix.Foundation.Data.SqlClient
{
    /// <summary>
    /// Contains the SQL command support methods.
    /// </summary>
    public static class SqlCommandHelper
    {
        /// <summary>
        /// Escapes a table name.
        /// </summary>
        /// <param name="tableName">The table name.</param>
        /// <returns>The name in double quotes.</returns>
        public static string EscapeTableName(string tableName)
        {
            return "\"" + tableName.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Escapes a column name.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <returns>The name in double quotes.</returns>
        public static string EscapeColumnName(string columnName)
        {
            return "\"" + columnName.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Formats a value as an SQL literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="cultureDatabase">The culture of the database.</param>
        /// <returns>NULL, a quoted string or date, or a number in the database culture.</returns>
        public static string FormatAndEscapeColumnValue(object value, CultureInfo cultureDatabase)
        {
            if (value == null || value is DBNull)
            {
                return "NULL";
            }
            if (value is string text)
            {
                return "'" + text.Replace("'", "''") + "'";
            }
            if (value is DateTime date)
            {
                return "'" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
            }
            return Convert.ToString(value, cultureDatabase);
        }

        /// <summary>
        /// Appends a column name with its table name.
        /// </summary>
        /// <param name="sb">The string builder.</param>
        /// <param name="tableName">The table name.</param>
        /// <param name="columnName">The column name.</param>
        public static void AddTableColumnName(this StringBuilder sb, string tableName, string columnName)
        {
            sb.Append(EscapeTableName(tableName));
            sb.Append('.');
            sb.Append(EscapeColumnName(columnName));
        }
    }
}
