// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
namespace Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions
{
    /// <summary>
    /// The type of an SBO user field.
    /// </summary>
    public enum SboFieldType
    {
        /// <summary>Text of the field's size.</summary>
        Alphanumeric,
        /// <summary>A decimal number.</summary>
        Float,
    }

    /// <summary>
    /// The sub type of an SBO user field.
    /// </summary>
    public enum SboFieldSubType
    {
        /// <summary>No sub type.</summary>
        None,
        /// <summary>A price.</summary>
        Price,
    }
}
