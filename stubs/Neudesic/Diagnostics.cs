// Stands in for the maker's Neudesic.Diagnostics library: only the members that Pulse.Apps.Tasks calls.
using System;
using System.Diagnostics;

namespace Neudesic.Diagnostics
{
    public class DiagnosticUtility
    {
        TraceSource _source;

        public DiagnosticUtility(TraceSource source)
        {
            _source = source;
        }

        /// <summary>
        /// Traces the exception at the given level and returns it, for the caller to throw.
        /// </summary>
        public Exception HelpThrow(TraceEventType eventType, Exception exception)
        {
            _source.TraceData(eventType, 0, exception);
            return exception;
        }
    }
}
