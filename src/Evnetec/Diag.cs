/*
 * Shared DiagnosticUtility over a "Pulse" TraceSource that lets through only Error and Critical
 * events, so Information events are dropped.
 */
using Neudesic.Diagnostics;
using System.Diagnostics;

namespace Pulse.Apps.Tasks
{
    class Diag
    {
        static DiagnosticUtility _utility = new DiagnosticUtility(new TraceSource("Pulse", SourceLevels.Error));
        public static DiagnosticUtility Utility {get{return _utility;}}
    }
}
