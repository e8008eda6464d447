// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
using System.Data;
using Fensanix.Foundation.Diagnostics;
using Npgsql;

namespace Fensanix.Foundation.Data.Sbo.Utilities
{
    /// <summary>
    /// Runs SQL statements on the SBO company database.
    /// </summary>
    public static class SboRecordsetHelper
    {
        /// <summary>
        /// Runs a query.
        /// </summary>
        /// <param name="log">The log that gets the statement.</param>
        /// <param name="sql">The statement.</param>
        /// <param name="connection">The open connection.</param>
        /// <returns>The rows.</returns>
        public static ISboRecordset RunQuery(ILog log, string sql, SboConnection connection)
        {
            log.Debug(sql);
            using (var command = new NpgsqlCommand(sql, connection.DbConnection))
            using (var reader = command.ExecuteReader())
            {
                var table = new DataTable();
                table.Load(reader);
                return new SboRecordset(table);
            }
        }

        /// <summary>
        /// Runs a statement that returns no rows.
        /// </summary>
        /// <param name="log">The log that gets the statement.</param>
        /// <param name="sql">The statement.</param>
        /// <param name="connection">The open connection.</param>
        public static void RunQueryNoReturn(ILog log, string sql, SboConnection connection)
        {
            log.Debug(sql);
            using (var command = new NpgsqlCommand(sql, connection.DbConnection))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
