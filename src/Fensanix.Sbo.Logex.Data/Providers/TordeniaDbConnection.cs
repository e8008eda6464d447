using System.Transactions;

namespace Fensanix.Sbo.Logex.Data.Providers
{
    /// <summary>
    /// The Tordenia database connection support.
    /// </summary>
    public class TordeniaDbConnection
    {
        /// <summary>
        /// Gets a new transaction scope: joins the ambient transaction, else starts one (read committed).
        /// </summary>
        /// <returns>The transaction scope.</returns>
        public static TransactionScope GetNewTransactionScope()
        {
            return new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted });
        }
    }
}
