// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
using System;
using System.Diagnostics;

namespace Fensanix.Foundation.Diagnostics
{
    /// <summary>
    /// Gives the loggers; they write to <see cref="Trace"/>.
    /// </summary>
    public static class LogProvider
    {
        /// <summary>
        /// Gets the logger for a type.
        /// </summary>
        /// <param name="type">The type that logs.</param>
        /// <returns>The logger.</returns>
        public static ILog GetLogger(Type type)
        {
            return new TraceLog(type.FullName);
        }

        private class TraceLog : ILog
        {
            private readonly string m_category;

            public TraceLog(string category)
            {
                m_category = category;
            }

            public void Debug(string message)
            {
                Trace.WriteLine(message, m_category);
            }
        }
    }
}
