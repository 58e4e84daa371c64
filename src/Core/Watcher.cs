/*
 * Defines a startable, stoppable watcher contract, set up by directory and filter, whose callback
 * delegate receives an XmlNode.
 */
using System.IO;
using System.Timers;
using System.Xml;


namespace Tellera.Core
{
	public interface IWatcher
	{
		void Start();
		void Stop();
		string Directory{ get; set; }
		string Filter { get; set; }
		WatcherChangedEventHandler Callback { get; set; }
	}

	public delegate void WatcherChangedEventHandler(XmlNode config);
}
