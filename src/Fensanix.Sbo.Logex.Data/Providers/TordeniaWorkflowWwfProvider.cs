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
    /// Adds and updates the Tordenia windows workflows.
    /// </summary>
    public class TordeniaWorkflowWwfProvider
    {
        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly SboConnection m_connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="TordeniaWorkflowWwfProvider"/> class.
        /// </summary>
        /// <param name="connection">The open connection.</param>
        public TordeniaWorkflowWwfProvider(SboConnection connection)
        {
            m_connection = connection;
        }

        /// <summary>
        /// Gets a new windows workflow, not yet added.
        /// </summary>
        /// <returns>The business object.</returns>
        public TordeniaWorkflowWwf GetNewBO()
        {
            return new TordeniaWorkflowWwf();
        }

        #region AddBO ...

        /// <summary>
        /// Adds the windows workflow; the table numbers its internal key.
        /// </summary>
        /// <param name="bo">The business object.</param>
        public void AddBO(TordeniaWorkflowWwf bo)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("INSERT INTO {0} ( ", SqlCommandHelper.EscapeTableName("TORDENIA_WKFL"));
            sb.Append(SqlCommandHelper.EscapeColumnName("Name"));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.EscapeColumnName("TypeName"));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.EscapeColumnName("ExecutionType"));
            sb.Append(" ) VALUES ( ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.Name, m_connection.DbCultureInfo));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.TypeName, m_connection.DbCultureInfo));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.ExecutionType, m_connection.DbCultureInfo));
            sb.Append(" ) ");

            SboRecordsetHelper.RunQueryNoReturn(s_log, sb.ToString(), m_connection);
        }

        #endregion

        #region UpdateBO ...

        /// <summary>
        /// Updates the windows workflow.
        /// </summary>
        /// <param name="bo">The business object.</param>
        /// <param name="updateLines">Whether the lines are updated too; a workflow has no lines.</param>
        public void UpdateBO(TordeniaWorkflowWwf bo, bool updateLines)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("UPDATE {0} SET ", SqlCommandHelper.EscapeTableName("TORDENIA_WKFL"));
            sb.AppendFormat("{0} = ", SqlCommandHelper.EscapeColumnName("Name"));
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.Name, m_connection.DbCultureInfo));
            sb.AppendFormat(", {0} = ", SqlCommandHelper.EscapeColumnName("TypeName"));
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.TypeName, m_connection.DbCultureInfo));
            sb.AppendFormat(", {0} = ", SqlCommandHelper.EscapeColumnName("ExecutionType"));
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.ExecutionType, m_connection.DbCultureInfo));
            sb.Append(" WHERE ");
            sb.AddTableColumnName("TORDENIA_WKFL", "InternalKey");
            sb.Append(" = ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(bo.InternalKey, m_connection.DbCultureInfo));

            SboRecordsetHelper.RunQueryNoReturn(s_log, sb.ToString(), m_connection);
        }

        #endregion
    }
}
