// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
namespace Fensanix.Foundation.Diagnostics
{
    /// <summary>
    /// A logger for one type.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Writes a debug message.
        /// </summary>
        /// <param name="message">The message.</param>
        void Debug(string message);
    }
}
