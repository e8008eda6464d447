// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
using System;

namespace Fensanix.Foundation.Data.Sbo
{
    /// <summary>
    /// The rows of a query, read from the first.
    /// </summary>
    public interface ISboRecordset : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether there is no row to read.
        /// </summary>
        bool EoF { get; }

        /// <summary>
        /// Gets a column of the current row.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="column">The column name.</param>
        /// <returns>The value; a NULL gives default(T).</returns>
        T GetTypedValue<T>(string column);
    }
}
