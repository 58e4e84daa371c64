/*
 * Tests FileWatcher and the Watchers singleton in a fresh temporary folder. It checks that
 * callbacks receive the XML of a changed file, that half-written saves are skipped, that Stop ends
 * notifications, and that missing or locked files count as unavailable. Received stores what a
 * callback delivers, and WaitForCallback polls for it.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Tellera.Core;
using Xunit;

namespace Tellera.Tests
{
	public class WatcherTests
	{
		/// <summary>
		/// The folder is created per instance, so each test gets its own.
		/// </summary>
		private string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		private string _received = null;

		private void Received(XmlNode config)
		{
			_received = config.OuterXml;
		}

		private string WaitForCallback()
		{
			// Polls up to 100 times at 100 ms, about ten seconds, and returns null if no callback
			// came.
			for(int wait = 0; wait < 100 && _received == null; wait++)
				Thread.Sleep(100);
			return _received;
		}

		[Fact]
		public void FileWatcherCallsBackWithTheWrittenFilesXml()
		{
			string file = Path.Combine(_folder, "watched.config");
			FileWatcher watcher = new FileWatcher();
			watcher.Path = file;
			watcher.Callback = new WatcherChangedEventHandler(Received);
			watcher.Start();

			File.WriteAllText(Path.Combine(_folder, "other.config"), "<other/>");
			File.WriteAllText(file, "<settings a=\"1\" />");

			Assert.Equal("<settings a=\"1\" />", WaitForCallback());

			// A save read while half written is passed over, and its end, within the second, is loaded
			_received = null;
			// Pausing over a second first keeps this save apart from the earlier write before the
			// broken one.
			Thread.Sleep(1100);
			File.WriteAllText(file, "<settings");
			Thread.Sleep(700);
			File.WriteAllText(file, "<settings a=\"2\" />");
			Assert.Equal("<settings a=\"2\" />", WaitForCallback());
			watcher.Stop();
		}

		[Fact]
		public void WatchersStartAndStopTheWatchersAdded()
		{
			string current = Environment.CurrentDirectory;
			Environment.CurrentDirectory = _folder;
			// The test relies on the current directory at this call to decide which folder the
			// added watcher covers.
			Watchers.Instance.AddWatcher(typeof(FileWatcher), new WatcherChangedEventHandler(Received));
			Environment.CurrentDirectory = current;

			Watchers.Instance.Start();
			File.WriteAllText(Path.Combine(_folder, "first.config"), "<first/>");
			// The expected "<first />" differs from the written text, so the callback gets a
			// parsed node serialized again.
			Assert.Equal("<first />", WaitForCallback());

			Watchers.Instance.Stop();
			_received = null;
			Thread.Sleep(1100);
			File.WriteAllText(Path.Combine(_folder, "second.config"), "<second/>");
			Thread.Sleep(1000);
			// After Stop, a new file draws no callback within a second.
			Assert.Null(_received);
		}

		[Fact]
		public void FileIsUnavailableWhenMissingOrLocked()
		{
			string file = Path.Combine(_folder, "locked.config");
			Assert.False(Watchers.Instance.IsFileAvailable(file));

			// Holding the file open for writing, even while sharing reads, makes it unavailable
			// until the stream closes.
			using(FileStream stream = File.Open(file, FileMode.Create, FileAccess.Write, FileShare.Read))
				Assert.False(Watchers.Instance.IsFileAvailable(file));
			Assert.True(Watchers.Instance.IsFileAvailable(file));
		}
	}
}
