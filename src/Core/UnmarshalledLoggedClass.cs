/*
 * Gives each subclass a log4net logger named after its runtime type, created once at construction.
 */
using log4net;

namespace Tellera.Core
{
    public class UnmarshalledLoggedClass
    {
        private ILog _log;

        protected UnmarshalledLoggedClass() => _log = LogManager.GetLogger(GetType());

        protected ILog Log
        {
            get => _log;
        }
    }
}
