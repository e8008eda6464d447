// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
using System;

namespace Fensanix.Foundation.Data.Sbo.Attributes
{
    /// <summary>
    /// A valid value of an SBO user field, put on the field's converter class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SboColumnValueAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SboColumnValueAttribute"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="description">The description.</param>
        public SboColumnValueAttribute(string value, string description)
        {
            Value = value;
            Description = description;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description { get; }
    }
}
