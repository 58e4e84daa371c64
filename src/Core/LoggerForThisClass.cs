/*
 * Creates log4net loggers named after the class being constructed by inspecting the call stack.
 * Logging.PreviousConstructor walks the frames above its caller and returns the outermost of the
 * unbroken run of constructors there. LoggerForThisClass uses that constructor's declaring type as
 * the logger name and then forwards each ILog call unchanged. Logging.MakeLogger falls back to the
 * calling method's type when no constructor is found, and Logging.Start configures log4net once
 * from an XML file that is then watched for changes.
 */
namespace Tellera.Core
{
    using System;
    using System.IO;
    using System.Reflection;
    using log4net;
    using log4net.Config;
    using log4net.Core;

    /// <summary>
    /// Adapts the ILog interface to something easier to use, looks at the caller to
    /// determine which logger to use
    /// </summary>
	public class LoggerForThisClass : ILog, ILoggerWrapper
	{
        #region CONSTRUCTION
        /// <summary>
        /// Names the logger "&lt;full type name&gt;::&lt;subLoggerIdentifier&gt;"; for example,
        /// identifier "Reader" in Tellera.Core.Foo gives "Tellera.Core.Foo::Reader". Must be
        /// created while a constructor is running, otherwise PreviousConstructor is null and
        /// reading DeclaringType throws.
        /// </summary>
        public LoggerForThisClass( string subLoggerIdentifier ) { _logger = LogManager.GetLogger( Logging.PreviousConstructor.DeclaringType.ToString() + "::" + subLoggerIdentifier ) ; }
		/// <summary>
		/// When Bar's constructor chains to base Foo's constructor, PreviousConstructor returns
		/// Bar's constructor, the outermost in the chain, so the logger is named for Bar.
		/// </summary>
		public LoggerForThisClass() { _logger = LogManager.GetLogger( Logging.PreviousConstructor.DeclaringType ); }

        #endregion
        #region INTERFACE

        /// <summary>
        /// ILog interface.
        /// </summary>
        public void Info(object message, Exception t ){ _logger.Info( message, t ); }
        public void Info(object message ){ _logger.Info( message ); }
        public void Debug(object message, Exception t )   { _logger.Debug( message, t ); }
        public void Debug(object message )   { _logger.Debug( message ); }
        public bool IsErrorEnabled{ get { return _logger.IsErrorEnabled; } }
        public bool IsFatalEnabled{ get { return _logger.IsFatalEnabled; } }
        public bool IsWarnEnabled{ get { return _logger.IsWarnEnabled; } }
        public void Warn(object message, Exception t )   { _logger.Warn( message, t ); }
        public void Warn(object message )   { _logger.Warn( message ); }
        public bool IsInfoEnabled{ get { return _logger.IsInfoEnabled; } }
        public bool IsDebugEnabled{ get { return _logger.IsDebugEnabled; } }
        public void Fatal(object message, Exception t )   { _logger.Fatal( message, t); }
        public void Fatal(object message )   { _logger.Fatal( message ); }
        public void Error(object message, Exception t )   { _logger.Error( message, t); }
        public void Error(object message )   { _logger.Error( message ); }
        public void DebugFormat(string format, params object[] args )   { _logger.DebugFormat( format, args ); }
        public void DebugFormat(string format, object arg0 )   { _logger.DebugFormat( format, arg0 ); }
        public void DebugFormat(string format, object arg0, object arg1 )   { _logger.DebugFormat( format, arg0, arg1 ); }
        public void DebugFormat(string format, object arg0, object arg1, object arg2 )   { _logger.DebugFormat( format, arg0, arg1, arg2 ); }
        public void DebugFormat(IFormatProvider provider, string format, params object[] args )   { _logger.DebugFormat( provider, format, args ); }
        public void InfoFormat(string format, params object[] args )   { _logger.InfoFormat( format, args ); }
        public void InfoFormat(string format, object arg0 )   { _logger.InfoFormat( format, arg0 ); }
        public void InfoFormat(string format, object arg0, object arg1 )   { _logger.InfoFormat( format, arg0, arg1 ); }
        public void InfoFormat(string format, object arg0, object arg1, object arg2 )   { _logger.InfoFormat( format, arg0, arg1, arg2 ); }
        public void InfoFormat(IFormatProvider provider, string format, params object[] args )   { _logger.InfoFormat( provider, format, args ); }
        public void WarnFormat(string format, params object[] args )   { _logger.WarnFormat( format, args ); }
        public void WarnFormat(string format, object arg0 )   { _logger.WarnFormat( format, arg0 ); }
        public void WarnFormat(string format, object arg0, object arg1 )   { _logger.WarnFormat( format, arg0, arg1 ); }
        public void WarnFormat(string format, object arg0, object arg1, object arg2 )   { _logger.WarnFormat( format, arg0, arg1, arg2 ); }
        public void WarnFormat(IFormatProvider provider, string format, params object[] args )   { _logger.WarnFormat( provider, format, args ); }
        public void ErrorFormat(string format, params object[] args )   { _logger.ErrorFormat( format, args ); }
        public void ErrorFormat(string format, object arg0 )   { _logger.ErrorFormat( format, arg0 ); }
        public void ErrorFormat(string format, object arg0, object arg1 )   { _logger.ErrorFormat( format, arg0, arg1 ); }
        public void ErrorFormat(string format, object arg0, object arg1, object arg2 )   { _logger.ErrorFormat( format, arg0, arg1, arg2 ); }
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args )   { _logger.ErrorFormat( provider, format, args ); }
        public void FatalFormat(string format, params object[] args )   { _logger.FatalFormat( format, args ); }
        public void FatalFormat(string format, object arg0 )   { _logger.FatalFormat( format, arg0 ); }
        public void FatalFormat(string format, object arg0, object arg1 )   { _logger.FatalFormat( format, arg0, arg1 ); }
        public void FatalFormat(string format, object arg0, object arg1, object arg2 )   { _logger.FatalFormat( format, arg0, arg1, arg2 ); }
        public void FatalFormat(IFormatProvider provider, string format, params object[] args )   { _logger.FatalFormat( provider, format, args ); }

        /// <summary>
        /// Exposes the wrapped log4net ILogger; the cast relies on the ILog from LogManager also
        /// implementing ILoggerWrapper.
        /// </summary>
        public log4net.Core.ILogger Logger { get { return ((ILoggerWrapper)_logger).Logger; } }
        #endregion
        #region DATA MEMBERS
        private ILog _logger;
        #endregion
    }

    /// <summary>
    /// Static class to generate loggers.
    /// </summary>
    public sealed class Logging
    {
        /// <summary>
        /// Start up the logging library
        /// </summary>
        public static void Start( string log4netConfigPath )
        {
            log4net.Repository.ILoggerRepository repository = LogManager.GetLoggerRepository();
            // Only an unconfigured repository is set up, so later calls do nothing; a missing file
            // returns quietly and leaves log4net unconfigured.
            if( ! repository.Configured ) 
            {
                if( ! File.Exists( log4netConfigPath ) ) return;
                // ConfigureAndWatch also reloads the configuration whenever the file changes on
                // disk.
                DOMConfigurator.ConfigureAndWatch( new FileInfo( log4netConfigPath ) );
                if( Log.IsDebugEnabled ) Log.Debug( "Logging Started" );
            }
        }

        static private ILog Log = LogManager.GetLogger( typeof( Logging ) );
        static public ILog MakeLogger()
        {
            MethodBase caller = PreviousConstructor;
            // Fallback when the caller isn't a constructor: with frame 0 being GetPreviousMethod
            // and frame 1 MakeLogger, adjustment 0 yields the method that called MakeLogger.
            if( caller == null ) caller = GetPreviousMethod( 0 );
            // A stack too shallow for either lookup gives a logger named "BROKEN LOGGER".
            if( caller != null ) return LogManager.GetLogger( caller.DeclaringType );
            else return LogManager.GetLogger( "BROKEN LOGGER" );
        }
        /// <summary>
        /// Adjustment 1 skips this property getter, so the result is the caller of whichever method
        /// reads PreviousMethod.
        /// </summary>
        public static MethodBase PreviousMethod { get { return GetPreviousMethod( 1 ); } }
        public static MethodBase GetPreviousMethod( int adjustment )
        {
            // Frame 0 is this method and frame 1 its caller, so depth 2 is the caller's caller;
            // adjustment adds one frame per extra wrapper. Returns null when the stack has no
            // frame at that index.
            int normalFrameDepth = 2;
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            if( st.FrameCount > normalFrameDepth + adjustment )
                return  st.GetFrame( normalFrameDepth + adjustment ).GetMethod();
            else return null;
        }
        public static MethodBase PreviousConstructor
        {
            get
            {
                MethodBase bestconstructor = null;
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                // Starts at frame 2, skipping this getter and its immediate caller, and stops at
                // the first frame that isn't a constructor. The last constructor recorded is
                // therefore the outermost of a contiguous chain, and a non-constructor at frame 2
                // gives null.
                for( int i = 2; i < st.FrameCount; i++ )
                {
                    //Use a loop to move up the stack properly
                    MethodBase frameMethod = st.GetFrame( i ).GetMethod();

                    //for each parent method in the stack, record the latest constructor
                    if( frameMethod.IsConstructor || frameMethod.Name == ".cctor")
                        bestconstructor = frameMethod;
                    else
                        break;
                }
                return bestconstructor;
            }
        }

        /// <summary>
        /// Private so the class is used only through its static members.
        /// </summary>
        private Logging() { }
    }
}
