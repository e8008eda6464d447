using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;

namespace Fensanix.Sbo.Logex.Zaltano.BusinessObjects.Definitions.Tables
{
    /// <summary>
    /// Contains the business partner table (OCRD) extension definitions.
    /// </summary>
    public static class TordeniaBusinessPartnerTableZaltano
    {
        /// <summary>
        /// The name of the OCRD (business partner table).
        /// </summary>
        public const string NAME = "OCRD";

        /// <summary>
        /// Contains the OCRD business partner table's columns.
        /// </summary>
        public static class Columns
        {
            /// <summary>
            /// Contains the columns definition for the name of the report for the item label
            /// </summary>
            public static class ItemLabelReport
            {
                public const string NAME = "U_TORDENIA_LBL_REPORT";
            }

            /// <summary>
            /// Contains the columns definition for the name of the report for the item label print flag
            /// </summary>
            public static class PrintItemLabel
            {
                /// <summary>
                /// The name of the column.
                /// </summary>
                public const string NAME = "U_TORDENIA_PR_ITM_LBL";
            }
        }
    }
}
