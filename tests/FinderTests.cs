using System;
using System.IO;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Tellera.Common;
using Tellera.Core;
using Xunit;

namespace Tellera.Tests
{
	public class FinderTests
	{
		public FinderTests()
		{
			// ObjectFinder reads the finders file that the current configuration names
			BackEnd.Start();
		}

		[Fact]
		public void FindTriesTheExactKeyThenWildcards()
		{
			object configured = ObjectFinder.Instance.Find(typeof(IFinder), "Tellera.Services");

			Assert.IsType<GenericFinder>(configured);
			// A key below the configured one with no entry of its own resolves to the same
			// configured instance.
			Assert.Same(configured, ObjectFinder.Instance.Find(typeof(IFinder), "Tellera.Services.Download"));
			// The parent of the configured key matches nothing; matching never runs upward.
			Assert.Null(ObjectFinder.Instance.Find(typeof(IFinder), "Tellera"));
			// Objects are kept per type, so the same key under another type finds nothing.
			Assert.Null(ObjectFinder.Instance.Find(typeof(string), "Tellera.Services"));
		}

		[Fact]
		public void RegisteredObjectsAreFoundUntilUnregistered()
		{
			GenericFinder extra = new GenericFinder();
			string[] keys = { "Tellera.Services.Extra" };
			object configured = ObjectFinder.Instance.Find(typeof(IFinder), "Tellera.Services");

			ObjectFinder.Instance.RegisterObject(typeof(IFinder), extra, keys);
			// FindObjects lists the exact-key registration before the configured finder matched by
			// wildcard.
			Assert.Equal(new object[] { extra, configured }, ObjectFinder.Instance.FindObjects(typeof(IFinder), "Tellera.Services.Extra"));
			Assert.Same(extra, ObjectFinder.Instance.Find(typeof(IFinder), "Tellera.Services.Extra"));

			ObjectFinder.Instance.UnregisterObject(typeof(IFinder), extra, keys);
			Assert.Equal(new object[] { configured }, ObjectFinder.Instance.FindObjects(typeof(IFinder), "Tellera.Services.Extra"));

			// An object not of the requested type is never returned, even when registered under
			// that type.
			ObjectFinder.Instance.RegisterObject(typeof(IFinder), "not a finder", new string[] { "Tellera.Text" });
			Assert.Empty(ObjectFinder.Instance.FindObjects(typeof(IFinder), "Tellera.Text"));
		}

		[Fact]
		public void WildcardsMatchShortestPrefixFirstAndMergeWithoutDuplicates()
		{
			GenericFinder finder = new GenericFinder();
			object all = new object(), a = new object(), star = new object();
			finder.RegisterObject(all, new string[] { "*" });
			finder.RegisterObject(a, new string[] { "a.*", "a.b" });
			finder.RegisterObject(star, new string[] { "a*" });

			// "a.b.c" matches both "*" and "a.*"; the shortest prefix, "*", comes first.
			Assert.Same(all, finder.Find("a.b.c"));
			Assert.Same(a, finder.Find("a.b"));
			// A star is a wildcard only as the whole key or after a dot, so "a*" matches just the
			// literal "a*".
			Assert.Same(all, finder.Find("ab"));
			Assert.Same(star, finder.Find("a*"));
			// a is registered under both "a.b" and "a.*" but is listed once.
			Assert.Equal(new object[] { a, all }, finder.FindObjects("a.b"));

			MemoryAppender log = new MemoryAppender();
			Logger logger = (Logger)LogManager.GetLogger(typeof(GenericFinder)).Logger;
			logger.Level = Level.Debug;
			logger.AddAppender(log);
			finder.FindObjects("a.b");
			logger.RemoveAppender(log);
			// A null level lets the logger inherit its level again, so other tests are not left at
			// Debug.
			logger.Level = null;
			// The second debug event carries the count of merged objects.
			Assert.Contains("Found 2 objects", log.GetEvents()[1].RenderedMessage);

			finder.UnregisterObject(all, new string[] { "*" });
			Assert.Same(a, finder.Find("a.b.c"));
			Assert.Null(finder.Find("b"));
		}

		[Fact]
		public void EditingTheReferenceFileReloadsItsFinder()
		{
			string reference = BackEnd.MapResource("ifinder.config");
			string original = File.ReadAllText(reference);
			object before = ObjectFinder.Instance.Find(typeof(IFinder), "Tellera.Services");
			try
			{
				// Rewriting the file reloads it, and the new finder answers only for the renamed
				// key.
				File.WriteAllText(reference, original.Replace("Tellera.Services", "Tellera.Recorders"));
				object after = WaitToFind("Tellera.Recorders.Main");

				Assert.IsType<GenericFinder>(after);
				Assert.NotSame(before, after);
				Assert.Null(ObjectFinder.Instance.Find(typeof(IFinder), "Tellera.Services"));
				Assert.Null(ObjectFinder.Instance.Find(typeof(IFinder), "Tellera.Services.Download"));
			}
			finally
			{
				// changes within a second of the last one are ignored
				Thread.Sleep(1100);
				// Restored so later tests see the original keys.
				File.WriteAllText(reference, original);
				// Waiting for the reload keeps later tests from seeing the renamed configuration.
				WaitToFind("Tellera.Services");
			}
		}

		/// <summary>
		/// Polls up to 100 times at 100 ms, about 10 seconds, and returns null if nothing is found
		/// by then.
		/// </summary>
		private static object WaitToFind(string key)
		{
			object found = null;
			for(int wait = 0; wait < 100 && found == null; wait++)
			{
				Thread.Sleep(100);
				found = ObjectFinder.Instance.Find(typeof(IFinder), key);
			}
			return found;
		}
	}
}
