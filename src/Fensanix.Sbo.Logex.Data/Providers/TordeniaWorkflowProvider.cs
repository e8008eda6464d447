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
    /// Reads the Tordenia workflows.
    /// </summary>
    public class TordeniaWorkflowProvider
    {
        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly SboConnection m_connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="TordeniaWorkflowProvider"/> class.
        /// </summary>
        /// <param name="connection">The open connection.</param>
        public TordeniaWorkflowProvider(SboConnection connection)
        {
            m_connection = connection;
        }

        #region GetWorkflowByTypeName ...

        /// <summary>
        /// Gets the workflow of a type.
        /// </summary>
        /// <param name="typeName">The workflow type name.</param>
        /// <returns>The workflow with its key, or null when there is none.</returns>
        public TordeniaWorkflow GetWorkflowByTypeName(string typeName)
        {
            var sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.AddTableColumnName("TORDENIA_WKFL", "InternalKey");
            sb.AppendFormat(" FROM {0}", SqlCommandHelper.EscapeTableName("TORDENIA_WKFL"));
            sb.Append(" WHERE ");
            sb.AddTableColumnName("TORDENIA_WKFL", "TypeName");
            sb.Append(" = ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(typeName, m_connection.DbCultureInfo));

            using (ISboRecordset recordset = SboRecordsetHelper.RunQuery(s_log, sb.ToString(), m_connection))
            {
                return recordset.EoF ? null : new TordeniaWorkflow { InternalKey = recordset.GetTypedValue<int>("InternalKey") };
            }
        }

        #endregion

        #region GetSpecializedWorkflow ...

        /// <summary>
        /// Gets a workflow as its specialized business object.
        /// </summary>
        /// <param name="internalKey">The internal key.</param>
        /// <returns>The windows workflow, or null when there is none.</returns>
        public TordeniaWorkflow GetSpecializedWorkflow(int internalKey)
        {
            var sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.AddTableColumnName("TORDENIA_WKFL", "Name");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_WKFL", "TypeName");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_WKFL", "ExecutionType");
            sb.AppendFormat(" FROM {0}", SqlCommandHelper.EscapeTableName("TORDENIA_WKFL"));
            sb.Append(" WHERE ");
            sb.AddTableColumnName("TORDENIA_WKFL", "InternalKey");
            sb.Append(" = ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(internalKey, m_connection.DbCultureInfo));

            using (ISboRecordset recordset = SboRecordsetHelper.RunQuery(s_log, sb.ToString(), m_connection))
            {
                if (recordset.EoF)
                {
                    return null;
                }
                return new TordeniaWorkflowWwf
                {
                    InternalKey = internalKey,
                    Name = recordset.GetTypedValue<string>("Name"),
                    TypeName = recordset.GetTypedValue<string>("TypeName"),
                    ExecutionType = recordset.GetTypedValue<string>("ExecutionType"),
                };
            }
        }

        #endregion
    }
}
