// Stand-in for the core service, a separate server program that isn't here. Published over
// remoting from the remoting section of app.config, it logs each download it is told of and keeps
// the last key and flag that it received; sign-in always refuses.
using System;
using log4net;
using Tellera.Common;
using Tellera.Core;

namespace Tellera.Stubs
{
	public class CoreServerStandIn : MarshalByRefObject, ICoreServer
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(CoreServerStandIn));
		private ModelKey _lastKey = null;
		private bool _lastTriggerOnNextReset = false;

		public void BreakPoint()
		{
			Log.Info("Break point");
		}

		public string Test(string arg)
		{
			return "Core server stand-in: " + arg;
		}

		public string BinariesPath
		{
			get { return BackEnd.BinariesPath; }
		}

		public void InformServiceOfDownload(ModelKey key, bool triggerOnNextReset)
		{
			Log.Info("Download completed for " + key + " (" + key.GetType().Name + "), trigger on next reset: " + triggerOnNextReset);
			_lastKey = key;
			_lastTriggerOnNextReset = triggerOnNextReset;
		}

		public bool Authenticate(string username, string password)
		{
			return false;
		}

		public bool Starting
		{
			get { return false; }
		}

		public ModelKey LastKey
		{
			get { return _lastKey; }
		}

		public bool LastTriggerOnNextReset
		{
			get { return _lastTriggerOnNextReset; }
		}
	}
}
