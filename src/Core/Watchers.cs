using System;
using System.Collections;
using System.IO;

namespace Tellera.Core
{
	public sealed class Watchers : UnmarshalledLoggedClass
	{
		private static Watchers instance = new Watchers();
		private ArrayList watchersList = new ArrayList();

		private Watchers() {}

		public static Watchers Instance
		{
			get { return instance; }
		}

		public void Start()
		{
			foreach (IWatcher watcher in watchersList)
				watcher.Start();
		}

		public void Stop()
		{
			foreach (IWatcher watcher in watchersList)
				watcher.Stop();
		}

		/// <summary>
		/// Creates a watcher of the given IWatcher type that calls back on changes, and keeps it
		/// for Start and Stop.
		/// </summary>
		public void AddWatcher(System.Type watcherType, WatcherChangedEventHandler callback)
		{
			IWatcher watcher = (IWatcher)Activator.CreateInstance(watcherType);
			watcher.Callback = callback;
			watchersList.Add(watcher);
		}

		/// <summary>
		/// Returns true only if the file can be opened for reading with no sharing, so any other
		/// open handle makes it report false.
		/// </summary>
		public bool IsFileAvailable(string filePath)
		{
			try
			{
				// This will TryOpen the file and check if it is available.
				// If locked or still being edited an error will be thrown. 
				using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					stream.Close();
					return true;
				}
			}
			catch (ArgumentException e) { Log.Debug(null, e); }
			catch (PathTooLongException e) { Log.Debug(null, e); }
			catch (DirectoryNotFoundException e) { Log.Debug(null, e); }
			catch (IOException e) { Log.Debug(null, e); }
			catch (UnauthorizedAccessException e) { Log.Debug(null, e); }
			catch (NotSupportedException e) { Log.Debug(null, e); }

			// Each listed failure is logged at debug level and reported as unavailable; other
			// exceptions propagate.
			return false;
		}
	}
}
