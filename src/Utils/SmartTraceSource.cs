using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.IO;
using Welvetix.SmartTracing;

namespace Utils
{
    /// <summary>
    /// Třída je wrapper nad TraceSource, doplňující zápis chyb do logu.
    /// </summary>
    public class SmartTraceSource
    {
        /// <summary>
        /// Interní zdroj trasování
        /// </summary>
        private readonly TraceSource _traceSource;

        /// <summary>
        /// Kontext uživatele, kterého náleží chyby pokud používá aplikaci
        /// </summary>
        private readonly ILoggedUserContext _userContext;

        /// <summary>
        /// Zámek pro synchronizaci
        /// </summary>
        private readonly Object _lock = new object();

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name">Název zdroje trasování. Pokud je roven "BusinessComponent", 
        /// je v názvu složky v profilpath použit adresář "Traces",
        /// kam je nastaven listener typu SmartTraceListener. </param>
        /// <param name="userContext">Kontext přihlášeného uživatele. </param>
        public SmartTraceSource(string name, SourceLevels defaultLevel, ILoggedUserContext userContext = null)
        {
            // The defaultLevel given here applies to every source name except "BusinessComponent"
            // with a user context, which is overridden below.
            _traceSource = new TraceSource(name, defaultLevel);
            _userContext = userContext;
            if (name == "BusinessComponent")
            {
                if (userContext != null)
                {
                    // Verbose combined with ActivityTracing lets every event type and transfer
                    // through, so the per-user trace folder gets the full trace regardless of
                    // configuration.
                    _traceSource.Switch.Level = SourceLevels.Verbose | SourceLevels.ActivityTracing;
                    // Only a listener named "Default" in the first slot is removed; other
                    // configured listeners stay alongside the new one. Listeners[0] assumes at
                    // least one listener is present.
                    if (_traceSource.Listeners[0].Name == "Default")
                    {
                        _traceSource.Listeners.RemoveAt(0);
                    }
                    // Traces are written to a "Traces" subfolder of the logged user's profile
                    // directory.
                    _traceSource.Listeners.Add(new SmartTraceListener(Path.Combine(userContext.ProfileDirPath, "Traces", name + ".log")));
                }
            }
        }

        /// <summary>
        /// Vytvoří kontext trasování SmartTraceHandle.
        /// </summary>
        /// <returns>Handle kontextu trasování, jež může obsluhující funkce používat na zvláštní účely.</returns>
        public SmartTraceHandle CreateTraceContext(object activitySymbol, Guid activityId, string contextName,
            string contextParamsFormat = null, params object[] contextParams)
        {
            return new SmartTraceHandle(this, activitySymbol, activityId, contextName, contextParamsFormat, contextParams);
        }

        /// <summary>
        /// Trasování chyb na podkladě povolené úrovně trasování
        /// </summary>
        public void TraceEventEx(TraceEventType type, string sourceName, string format, params object[] parameters)
        {
            // The lock serialises log writes and listener calls, so events from concurrent threads
            // never interleave inside one listener.
            lock (_lock)
            {
                // Error, Information and Warning always go to Logger, even when the switch level
                // filters them out for the listeners. Verbose and other types reach only the
                // listeners.
                if (type == TraceEventType.Error || type == TraceEventType.Information || type == TraceEventType.Warning)
                {
                    if (_userContext == null)
                        Logger.WriteText(format, parameters);
                    else
                        Logger.WriteText(_userContext, format, parameters);
                }
                // The switch and listener checks come after the Logger write, so a disabled level
                // never suppresses the log entry.
                if (!_traceSource.Switch.ShouldTrace(type) || _traceSource.Listeners == null || _traceSource.Listeners.Count == 0)
                    return;
                foreach (TraceListener listener in _traceSource.Listeners)
                {
                    // With null parameters the format is passed through untouched, so braces in
                    // plain text don't throw a FormatException. An empty params array still goes
                    // through string.Format.
                    listener.TraceEvent(new TraceEventCache(), sourceName, type, 0,
                                        parameters != null ? string.Format(format, parameters) : format);
                    // Flushing after each event only when Trace.AutoFlush is set keeps buffered
                    // listeners cheap by default.
                    if (Trace.AutoFlush) listener.Flush();
                }
            }
        }

        /// <summary>
        /// Trasování vyjimky. Vyjimka je vždy zapsána do logu, listenerům je odeslána s úrovní TraceEventType.Error, pokud je tato úroveň povolena.
        /// </summary>
        public void TraceException(Exception e)
        {
            lock (_lock)
            {
                // The exception is logged before the level check, so it is recorded even when
                // Error tracing is switched off.
                if (_userContext == null)
                    Logger.WriteException(e);
                else
                    Logger.WriteException(_userContext, e);
                if (!_traceSource.Switch.ShouldTrace(TraceEventType.Error))
                    return;
                foreach (TraceListener listener in _traceSource.Listeners)
                {
                    // The event is sent with an empty source name and the full exception text,
                    // including the stack trace.
                    listener.TraceEvent(new TraceEventCache(), string.Empty, TraceEventType.Error, 0, e.ToString());
                    if (Trace.AutoFlush) listener.Flush();
                }
            }
        }

        /// <summary>
        /// Trasování chyb na podkladě povolené úrovně trasování
        /// </summary>
        public void TraceEvent(TraceEventType type, string format, params object[] parameters)
        {
            // Only this overload passes the source's own name; the Information and Verbose helpers
            // pass an empty source name.
            TraceEventEx(type, _traceSource.Name, format, parameters);
        }

        /// <summary>
        /// Trasování informací na podkladě povolené úrovně trasování
        /// </summary>
        public void TraceInformation(string format, params object[] parameters)
        {
            TraceEventEx(TraceEventType.Information, string.Empty, format, parameters);
        }

        /// <summary>
        /// Trasování na podkladě povolené úrovně trasování 
        /// </summary>
        public void TraceVerbose(string format, params object[] parameters)
        {
            TraceEventEx(TraceEventType.Verbose, string.Empty, format, parameters);
        }

        /// <summary>
        /// Trasování přenosů
        /// </summary>
        public void TraceTransferEx(Guid newActivity, string sourceName, string format, params object[] parameters)
        {
            lock (_lock)
            {
                // Transfers never go to Logger; they exist only for listeners and activity
                // tracing.
                if (!_traceSource.Switch.ShouldTrace(TraceEventType.Transfer)) return;
                if (_traceSource.Listeners == null || _traceSource.Listeners.Count == 0)
                    return;
                foreach (TraceListener listener in _traceSource.Listeners)
                {
                    listener.TraceTransfer(new TraceEventCache(), sourceName, 0,
                                           parameters != null ? string.Format(format, parameters) : format, newActivity);
                    if (Trace.AutoFlush) listener.Flush();
                }
            }
        }

        /// <summary>
        /// Trasování přenosu
        /// </summary>
        public void TraceTransfer(Guid newActivity, string format, params object[] parameters)
        {
            TraceTransferEx(newActivity, string.Empty, format, parameters);
        }

        /// <summary>
        /// Vyflushne odkladný buffer.
        /// </summary>
        public void Flush()
        {
            lock (_lock)
            {
                // Flushes every listener under the same lock, so a flush cannot run in the middle
                // of a trace write.
                foreach (TraceListener listener in _traceSource.Listeners)
                {
                    listener.Flush();
                }
            }
        }
    }
}
