// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
namespace Fensanix.Foundation.Data.Sbo.BusinessObjects
{
    /// <summary>
    /// Converts a business object property to its column value and back.
    /// </summary>
    public interface ISboBOPropertyColumnConvertor
    {
        /// <summary>
        /// Converts the column value to the property value.
        /// </summary>
        /// <param name="columnValue">The column value.</param>
        /// <returns>The property value.</returns>
        object ConvertColumnToBOProperty(object columnValue);

        /// <summary>
        /// Converts the property value to the column value.
        /// </summary>
        /// <param name="propertyValue">The property value.</param>
        /// <returns>The column value.</returns>
        object ConvertBOPropertyToColumn(object propertyValue);
    }
}
