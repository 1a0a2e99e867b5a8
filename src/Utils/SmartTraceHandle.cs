/*
 * Brackets a stretch of work in a System.Diagnostics activity. Construction saves the caller's
 * CorrelationManager.ActivityId, traces a Transfer to the new id, switches to that id and traces
 * Start. Dispose traces Stop, traces a Transfer back and restores the saved id. Nested handles
 * must therefore be disposed in the reverse order of their creation.
 */
using System;
using System.Diagnostics;

namespace Utils
{
    /// <summary>
    /// Handle kontextu trasování: po dobu své existence převádí zdroj na activityId (Start), Dispose
    /// vrací předchozí aktivitu (Stop).
    /// </summary>
    public class SmartTraceHandle : IDisposable
    {
        private readonly SmartTraceSource _source;
        private readonly Guid _previousActivityId;
        private readonly string _context;

        internal SmartTraceHandle(SmartTraceSource source, object activitySymbol, Guid activityId, string contextName,
            string contextParamsFormat, object[] contextParams)
        {
            _source = source;
            _previousActivityId = Trace.CorrelationManager.ActivityId;
            // For example, contextName "Load" with activitySymbol 7 gives "Load [7]", followed by
            // the formatted parameters when a format is given.
            _context = string.Format("{0} [{1}]", contextName, activitySymbol);
            if (contextParamsFormat != null)
                _context += " " + string.Format(contextParamsFormat, contextParams);

            // Traced before the id changes, so the transfer is recorded under the caller's
            // activity.
            _source.TraceTransfer(activityId, "{0}", _context);
            Trace.CorrelationManager.ActivityId = activityId;
            _source.TraceEvent(TraceEventType.Start, "{0}", _context);
        }

        public void Dispose()
        {
            _source.TraceEvent(TraceEventType.Stop, "{0}", _context);
            _source.TraceTransfer(_previousActivityId, "{0}", _context);
            Trace.CorrelationManager.ActivityId = _previousActivityId;
        }
    }
}
