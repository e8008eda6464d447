// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
using System;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;

namespace Fensanix.Foundation.Data.Sbo.Attributes
{
    /// <summary>
    /// Defines an SBO user field.
    /// </summary>
    public class SboColumnDefinitionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SboColumnDefinitionAttribute"/> class.
        /// </summary>
        /// <param name="name">The field name, without the U_ prefix.</param>
        /// <param name="description">The description.</param>
        /// <param name="fieldType">The type.</param>
        /// <param name="size">The size.</param>
        /// <param name="subType">The sub type.</param>
        public SboColumnDefinitionAttribute(string name, string description, SboFieldType fieldType, int size, SboFieldSubType subType)
        {
            Name = name;
            Description = description;
            FieldType = fieldType;
            Size = size;
            SubType = subType;
        }

        /// <summary>
        /// Gets the field name, without the U_ prefix.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public SboFieldType FieldType { get; }

        /// <summary>
        /// Gets the size.
        /// </summary>
        public int Size { get; }

        /// <summary>
        /// Gets the sub type.
        /// </summary>
        public SboFieldSubType SubType { get; }

        /// <summary>
        /// Gets or sets the converter type; its <see cref="SboColumnValueAttribute"/>s are the field's valid values.
        /// </summary>
        public Type SboBOColumnConverterType { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        public string DefaultValue { get; set; }
    }
}
