// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
// The SBO company database is a PostgreSQL database here (stubs/sbo-db.sh).
using System;
using System.Data.Common;
using System.Globalization;
using Npgsql;

namespace Fensanix.Foundation.Data.Sbo
{
    /// <summary>
    /// A connection to the SBO company database.
    /// </summary>
    public class SboConnection : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SboConnection"/> class.
        /// </summary>
        /// <param name="connectionString">The SBO connection string: Server, CompanyDB, DbUserName, DbPassword and DBCultureInfo are read.</param>
        public SboConnection(string connectionString)
        {
            var sboSettings = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var dbSettings = new NpgsqlConnectionStringBuilder
            {
                Host = (string)sboSettings["Server"],
                Database = (string)sboSettings["CompanyDB"],
                Username = (string)sboSettings["DbUserName"],
                Password = (string)sboSettings["DbPassword"],
            };
            DbConnection = new NpgsqlConnection(dbSettings.ConnectionString);
            DbCultureInfo = CultureInfo.GetCultureInfo((string)sboSettings["DBCultureInfo"]);
        }

        /// <summary>
        /// Gets the culture of the database.
        /// </summary>
        public CultureInfo DbCultureInfo { get; }

        internal NpgsqlConnection DbConnection { get; }

        /// <summary>
        /// Opens the connection; it takes part in the ambient transaction.
        /// </summary>
        public void Open()
        {
            DbConnection.Open();
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Dispose()
        {
            DbConnection.Dispose();
        }
    }
}
