/*
 * Adapts a log4net ILog so that calls carrying an exception are written as separate entries. Each
 * two-argument level method logs the message, then the exception's Message, then its StackTrace,
 * all at that level, instead of passing the exception along. The single-argument forms and the
 * Format methods forward unchanged, and the Is...Enabled properties report the wrapped logger's
 * state.
 */
namespace Tellera.Core
{
    using System;
    using log4net;
    using log4net.Config;
    using log4net.Core;

    #region Logger adapter class
    public class TelleraLogger : ILog, ILoggerWrapper
    {
        private ILog _underlyingLog;

        /// <summary>
        /// Every member dereferences underlyingLog, so it must not be null.
        /// </summary>
        public TelleraLogger( ILog underlyingLog ) { _underlyingLog = underlyingLog; }

        /// <summary>
        /// t must be non-null, since its Message and StackTrace are read directly; for an exception
        /// that was never thrown, StackTrace is null and the third entry logs a null message.
        /// </summary>
        public void Info( object message, Exception t ){ _underlyingLog.Info( message ); _underlyingLog.Info( t.Message ); _underlyingLog.Info( t.StackTrace ); }
        /// <summary>
        /// Explicit interface implementation: the one-argument Info is reachable only through an
        /// ILog reference, such as LoggedClass.Log, not through a TelleraLogger variable.
        /// </summary>
        void ILog.Info( object message ){ _underlyingLog.Info( message ); }
        /// <summary>
        /// Same three-entry pattern at Debug level; the entries are separate calls, so entries from
        /// other threads can fall between them.
        /// </summary>
        public void Debug( object message, Exception t ){ _underlyingLog.Debug( message ); _underlyingLog.Debug( t.Message ); _underlyingLog.Debug( t.StackTrace ); }
        void ILog.Debug( object message ){ _underlyingLog.Debug( message ); }

        /// <summary>
        /// Callers use these to skip building messages for disabled levels; each reads the wrapped
        /// logger's current state.
        /// </summary>
        public bool IsErrorEnabled{ get { return _underlyingLog.IsErrorEnabled; } }
        public bool IsFatalEnabled{ get { return _underlyingLog.IsFatalEnabled; } }
        public bool IsWarnEnabled{ get { return _underlyingLog.IsWarnEnabled; } }

        /// <summary>
        /// Warn, Fatal and Error repeat the three-entry pattern at their own levels with no check
        /// of their own, so level filtering is left to the wrapped log.
        /// </summary>
        public void Warn( object message, Exception t ){ _underlyingLog.Warn( message ); _underlyingLog.Warn( t.Message ); _underlyingLog.Warn( t.StackTrace ); }
        void ILog.Warn( object message ){ _underlyingLog.Warn( message ); }
        
        public bool IsInfoEnabled{ get { return _underlyingLog.IsInfoEnabled; } }
        public bool IsDebugEnabled{ get { return _underlyingLog.IsDebugEnabled; } }

        public void Fatal( object message, Exception t ){ _underlyingLog.Fatal( message ); _underlyingLog.Fatal( t.Message ); _underlyingLog.Fatal( t.StackTrace ); }
        void ILog.Fatal( object message ){ _underlyingLog.Fatal( message ); }

        public void Error( object message, Exception t ){ _underlyingLog.Error( message ); _underlyingLog.Error( t.Message ); _underlyingLog.Error( t.StackTrace ); }
        void ILog.Error( object message ){ _underlyingLog.Error( message ); }

        /// <summary>
        /// Format methods pass their arguments straight through, so formatting and its errors are
        /// handled by the wrapped log.
        /// </summary>
        public void DebugFormat( string format, params object[] args ){ _underlyingLog.DebugFormat( format, args ); }
        public void DebugFormat( string format, object arg0 ){ _underlyingLog.DebugFormat( format, arg0 ); }
        public void DebugFormat( string format, object arg0, object arg1 ){ _underlyingLog.DebugFormat( format, arg0, arg1 ); }
        public void DebugFormat( string format, object arg0, object arg1, object arg2 ){ _underlyingLog.DebugFormat( format, arg0, arg1, arg2 ); }
        public void DebugFormat( IFormatProvider provider, string format, params object[] args ){ _underlyingLog.DebugFormat( provider, format, args ); }
        public void InfoFormat( string format, params object[] args ){ _underlyingLog.InfoFormat( format, args ); }
        public void InfoFormat( string format, object arg0 ){ _underlyingLog.InfoFormat( format, arg0 ); }
        public void InfoFormat( string format, object arg0, object arg1 ){ _underlyingLog.InfoFormat( format, arg0, arg1 ); }
        public void InfoFormat( string format, object arg0, object arg1, object arg2 ){ _underlyingLog.InfoFormat( format, arg0, arg1, arg2 ); }
        public void InfoFormat( IFormatProvider provider, string format, params object[] args ){ _underlyingLog.InfoFormat( provider, format, args ); }
        public void WarnFormat( string format, params object[] args ){ _underlyingLog.WarnFormat( format, args ); }
        public void WarnFormat( string format, object arg0 ){ _underlyingLog.WarnFormat( format, arg0 ); }
        public void WarnFormat( string format, object arg0, object arg1 ){ _underlyingLog.WarnFormat( format, arg0, arg1 ); }
        public void WarnFormat( string format, object arg0, object arg1, object arg2 ){ _underlyingLog.WarnFormat( format, arg0, arg1, arg2 ); }
        public void WarnFormat( IFormatProvider provider, string format, params object[] args ){ _underlyingLog.WarnFormat( provider, format, args ); }
        public void ErrorFormat( string format, params object[] args ){ _underlyingLog.ErrorFormat( format, args ); }
        public void ErrorFormat( string format, object arg0 ){ _underlyingLog.ErrorFormat( format, arg0 ); }
        public void ErrorFormat( string format, object arg0, object arg1 ){ _underlyingLog.ErrorFormat( format, arg0, arg1 ); }
        public void ErrorFormat( string format, object arg0, object arg1, object arg2 ){ _underlyingLog.ErrorFormat( format, arg0, arg1, arg2 ); }
        public void ErrorFormat( IFormatProvider provider, string format, params object[] args ){ _underlyingLog.ErrorFormat( provider, format, args ); }
        public void FatalFormat( string format, params object[] args ){ _underlyingLog.FatalFormat( format, args ); }
        public void FatalFormat( string format, object arg0 ){ _underlyingLog.FatalFormat( format, arg0 ); }
        public void FatalFormat( string format, object arg0, object arg1 ){ _underlyingLog.FatalFormat( format, arg0, arg1 ); }
        public void FatalFormat( string format, object arg0, object arg1, object arg2 ){ _underlyingLog.FatalFormat( format, arg0, arg1, arg2 ); }
        public void FatalFormat( IFormatProvider provider, string format, params object[] args ){ _underlyingLog.FatalFormat( provider, format, args ); }

        /// <summary>
        /// The wrapped log4net logger.
        /// </summary>
        public log4net.Core.ILogger Logger { get { return ((ILoggerWrapper)_underlyingLog).Logger; } }
    }
    #endregion
}
