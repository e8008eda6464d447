using System;

namespace Fensanix.Sbo.Logex.Data.BusinessObjects
{
    /// <summary>
    /// A Tordenia workflow (table TORDENIA_WKFL).
    /// </summary>
    public class TordeniaWorkflow : IDisposable
    {
        /// <summary>
        /// Gets or sets the internal key.
        /// </summary>
        public int InternalKey { get; set; }

        /// <summary>
        /// Releases the business object; it holds nothing in this build.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
