/*
 * Gives each derived class a protected Log named after its runtime type, wrapped in TelleraLogger
 * and created in the constructor.
 */
using System;
using log4net;
namespace Tellera.Core
{
    /// <summary>
    /// Class that logs
    /// </summary>
    public class LoggedClass : MarshalByRefObject
    {
        protected log4net.ILog Log { get { return _log; } }
        protected LoggedClass() { _log = new TelleraLogger( LogManager.GetLogger( this.GetType() )); }
        
        private TelleraLogger _log;
    }
}
