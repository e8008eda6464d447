/*
 * Reads, inserts and updates rows of the TORDENIA_EXTN table, each keyed by its code, as
 * TordeniaExtension objects. Each method builds one SQL statement as text in a StringBuilder,
 * quoting table and column names and formatting each value in the connection's culture. It then
 * runs the statement through the recordset helper with the class logger. Every statement uses the
 * connection given to the constructor, and the provider opens, commits or closes nothing itself.
 * GetNewBO only creates an empty object, which AddBO must then insert, and UpdateBO rewrites every
 * column except the code.
 */
using System.Reflection;
using System.Text;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Foundation.Data.SqlClient;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Sbo.Logex.Data.BusinessObjects;

namespace Fensanix.Sbo.Logex.Data.Providers
{
    /// <summary>
    /// Reads, adds and updates the Tordenia extensions.
    /// </summary>
    public class TordeniaExtensionProvider
    {
        /// <summary>
        /// One logger per class, shared by all instances and handed to each query run, so
        /// statements are logged under this type.
        /// </summary>
        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Held, not owned: the caller keeps the connection open, and its DbCultureInfo decides how
        /// every value is written into the SQL text.
        /// </summary>
        private readonly SboConnection m_connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="TordeniaExtensionProvider"/> class.
        /// </summary>
        /// <param name="connection">The open connection.</param>
        public TordeniaExtensionProvider(SboConnection connection)
        {
            m_connection = connection;
        }

        /// <summary>
        /// Gets a new extension, not yet added.
        /// </summary>
        /// <returns>The business object.</returns>
        public TordeniaExtension GetNewBO()
        {
            return new TordeniaExtension();
        }

        #region GetBO ...

        /// <summary>
        /// Gets an extension.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>The extension, or null when there is none.</returns>
        public TordeniaExtension GetBO(string code)
        {
            var sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.AddTableColumnName("TORDENIA_EXTN", "Name");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_EXTN", "ExtensionTypeCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_EXTN", "Type");
            sb.AppendFormat(" FROM {0}", SqlCommandHelper.EscapeTableName("TORDENIA_EXTN"));
            sb.Append(" WHERE ");
            sb.AddTableColumnName("TORDENIA_EXTN", "Code");
            sb.Append(" = ");
            // The code goes into the statement as a formatted literal rather than a parameter, so
            // the full query text is known before it runs.
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(code, m_connection.DbCultureInfo));

            using (ISboRecordset recordset = SboRecordsetHelper.RunQuery(s_log, sb.ToString(), m_connection))
            {
                // EoF right after the query means no row has this code, and the caller gets null
                // instead of an exception.
                if (recordset.EoF)
                {
                    return null;
                }
                // Only the first row is read, and the code is copied from the argument rather than
                // read back, since it was the filter.
                return new TordeniaExtension
                {
                    Code = code,
                    Name = recordset.GetTypedValue<string>("Name"),
                    ExtensionTypeCode = recordset.GetTypedValue<string>("ExtensionTypeCode"),
                    Type = recordset.GetTypedValue<string>("Type"),
                };
            }
        }

        #endregion

        #region AddBO ...

        /// <summary>
        /// Adds the extension.
        /// </summary>
        /// <param name="bo">The business object.</param>
        public void AddBO(TordeniaExtension bo)
        {
            var sb = new StringBuilder();
            // The column list must stay in the same order as the values appended after it: Code,
            // Name, ExtensionTypeCode, Type.
            sb.AppendFormat("INSERT INTO {0} ( ", SqlCommandHelper.EscapeTableName("TORDENIA_EXTN"));
            sb.Append(SqlCommandHelper.EscapeColumnName("Code"));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.EscapeColumnName("Name"));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.EscapeColumnName("ExtensionTypeCode"));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.EscapeColumnName("Type"));
            sb.Append(" ) VALUES ( ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.Code, m_connection.DbCultureInfo));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.Name, m_connection.DbCultureInfo));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.ExtensionTypeCode, m_connection.DbCultureInfo));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.Type, m_connection.DbCultureInfo));
            sb.Append(" ) ");

            // An INSERT returns no rows, so the variant without a recordset is used.
            SboRecordsetHelper.RunQueryNoReturn(s_log, sb.ToString(), m_connection);
        }

        #endregion

        #region UpdateBO ...

        /// <summary>
        /// Updates the extension.
        /// </summary>
        /// <param name="bo">The business object.</param>
        /// <param name="updateLines">Whether the lines are updated too; an extension has no lines.</param>
        public void UpdateBO(TordeniaExtension bo, bool updateLines)
        {
            var sb = new StringBuilder();
            // Only Name, ExtensionTypeCode and Type are set, and the code appears only in the
            // WHERE clause. It cannot be changed here, and an unknown code matches no row.
            sb.AppendFormat("UPDATE {0} SET ", SqlCommandHelper.EscapeTableName("TORDENIA_EXTN"));
            sb.AppendFormat("{0} = ", SqlCommandHelper.EscapeColumnName("Name"));
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.Name, m_connection.DbCultureInfo));
            sb.AppendFormat(", {0} = ", SqlCommandHelper.EscapeColumnName("ExtensionTypeCode"));
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.ExtensionTypeCode, m_connection.DbCultureInfo));
            sb.AppendFormat(", {0} = ", SqlCommandHelper.EscapeColumnName("Type"));
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.Type, m_connection.DbCultureInfo));
            sb.Append(" WHERE ");
            // The filter uses the table-qualified column name, while the SET list uses bare
            // escaped names.
            sb.AddTableColumnName("TORDENIA_EXTN", "Code");
            sb.Append(" = ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.Code, m_connection.DbCultureInfo));

            SboRecordsetHelper.RunQueryNoReturn(s_log, sb.ToString(), m_connection);
        }

        #endregion
    }
}
