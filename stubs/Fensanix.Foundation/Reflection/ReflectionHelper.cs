// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
using System;

namespace Fensanix.Foundation.Reflection
{
    /// <summary>
    /// Contains the reflection support methods.
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// Gets the type name with its assembly name, as a type is loaded by name.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>"Full.Type.Name, AssemblyName"</returns>
        public static string GetTypeAndAssemblyName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }
    }
}
