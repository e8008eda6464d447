using System;

namespace Fensanix.Sbo.Logex.Data.BusinessObjects
{
    /// <summary>
    /// A Tordenia extension (table TORDENIA_EXTN).
    /// </summary>
    public class TordeniaExtension : IDisposable
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the extension type code.
        /// </summary>
        public string ExtensionTypeCode { get; set; }

        /// <summary>
        /// Gets or sets the extension's type and assembly name.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Releases the business object; it holds nothing in this build.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
