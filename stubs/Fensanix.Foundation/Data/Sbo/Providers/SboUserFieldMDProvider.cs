// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
// User fields are columns U_<name> of the PostgreSQL table, described in CUFD and UFD1 as SBO does.
using System.Linq;
using System.Reflection;
using System.Text;
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Foundation.Data.SqlClient;
using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Data.Sbo.Providers
{
    /// <summary>
    /// Adds and updates the SBO user fields.
    /// </summary>
    public class SboUserFieldMDProvider
    {
        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly string[] s_fieldColumns = { "TableID", "FieldID", "AliasID", "Descr", "TypeID", "EditType", "SizeID", "Dflt" };
        private static readonly string[] s_validValueColumns = { "TableID", "FieldID", "IndexID", "FldValue", "Descr" };

        private readonly SboConnection m_connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="SboUserFieldMDProvider"/> class.
        /// </summary>
        /// <param name="connection">The open connection.</param>
        public SboUserFieldMDProvider(SboConnection connection)
        {
            m_connection = connection;
        }

        #region AddUpdateUserfield ...

        /// <summary>
        /// Makes the user field U_<paramref name="column"/>.Name of the table match its definition, whether it is new or already there.
        /// </summary>
        /// <param name="tableName">The table name.</param>
        /// <param name="column">The definition of the field.</param>
        public void AddUpdateUserfield(string tableName, SboColumnDefinitionAttribute column)
        {
            string table = SqlCommandHelper.EscapeTableName(tableName);
            string columnName = SqlCommandHelper.EscapeColumnName("U_" + column.Name);
            string dataType = column.FieldType == SboFieldType.Float ? "numeric(19,6)" : "varchar(" + column.Size + ")";
            string defaultValue = SqlCommandHelper.FormatAndEscapeColumnValue(column.DefaultValue, m_connection.DbCultureInfo);
            string tableValue = SqlCommandHelper.FormatAndEscapeColumnValue(tableName, m_connection.DbCultureInfo);

            // the column: added when new, then brought in line with the definition; the rows without a value take the default
            var sb = new StringBuilder();
            sb.AppendFormat("ALTER TABLE {0} ADD COLUMN IF NOT EXISTS {1} {2};", table, columnName, dataType);
            sb.AppendFormat(" ALTER TABLE {0} ALTER COLUMN {1} TYPE {2}, ALTER COLUMN {1} {3};", table, columnName, dataType,
                            column.DefaultValue == null ? "DROP DEFAULT" : "SET DEFAULT " + defaultValue);
            sb.AppendFormat(" UPDATE {0} SET {1} = {2} WHERE {1} IS NULL", table, columnName, defaultValue);
            SboRecordsetHelper.RunQueryNoReturn(s_log, sb.ToString(), m_connection);

            // the field's key in CUFD: its own when it is there, else the next one of the table
            sb = new StringBuilder();
            sb.Append("SELECT COALESCE(MAX(CASE WHEN ");
            sb.AddTableColumnName("CUFD", "AliasID");
            sb.Append(" = ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(column.Name, m_connection.DbCultureInfo));
            sb.Append(" THEN ");
            sb.AddTableColumnName("CUFD", "FieldID");
            sb.Append(" END), MAX(");
            sb.AddTableColumnName("CUFD", "FieldID");
            sb.AppendFormat(") + 1, 0) AS {0}", SqlCommandHelper.EscapeColumnName("FieldID"));
            sb.AppendFormat(" FROM {0} WHERE ", SqlCommandHelper.EscapeTableName("CUFD"));
            sb.AddTableColumnName("CUFD", "TableID");
            sb.Append(" = ");
            sb.Append(tableValue);
            int fieldId;
            using (ISboRecordset recordset = SboRecordsetHelper.RunQuery(s_log, sb.ToString(), m_connection))
            {
                fieldId = recordset.GetTypedValue<int>("FieldID");
            }

            // the metadata rows are replaced: the field in CUFD, its valid values in UFD1
            sb = new StringBuilder();
            foreach (string metadataTable in new[] { "UFD1", "CUFD" })
            {
                sb.AppendFormat("DELETE FROM {0} WHERE ", SqlCommandHelper.EscapeTableName(metadataTable));
                sb.AddTableColumnName(metadataTable, "TableID");
                sb.Append(" = ");
                sb.Append(tableValue);
                sb.Append(" AND ");
                sb.AddTableColumnName(metadataTable, "FieldID");
                sb.Append(" = ");
                sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(fieldId, m_connection.DbCultureInfo));
                sb.Append("; ");
            }
            AppendInsert(sb, "CUFD", s_fieldColumns, tableName, fieldId, column.Name, column.Description,
                         column.FieldType.ToString(), column.SubType.ToString(), column.Size, column.DefaultValue);
            if (column.SboBOColumnConverterType != null)
            {
                int index = 0;
                foreach (SboColumnValueAttribute validValue in column.SboBOColumnConverterType.GetCustomAttributes<SboColumnValueAttribute>())
                {
                    AppendInsert(sb, "UFD1", s_validValueColumns, tableName, fieldId, index++, validValue.Value, validValue.Description);
                }
            }
            SboRecordsetHelper.RunQueryNoReturn(s_log, sb.ToString(), m_connection);
        }

        private void AppendInsert(StringBuilder sb, string tableName, string[] columns, params object[] values)
        {
            sb.AppendFormat("INSERT INTO {0} (", SqlCommandHelper.EscapeTableName(tableName));
            sb.Append(string.Join(", ", columns.Select(SqlCommandHelper.EscapeColumnName)));
            sb.Append(") VALUES (");
            sb.Append(string.Join(", ", values.Select(value => SqlCommandHelper.FormatAndEscapeColumnValue(value, m_connection.DbCultureInfo))));
            sb.Append("); ");
        }

        #endregion
    }
}
