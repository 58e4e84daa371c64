/*
 * Holds one process-wide instance that reads the finders configuration file when it is built and
 * creates a TypedFinder for each element row, keyed by the Type named in that row. Each finder is
 * loaded from its own referenced XML file. A FileWatcher on that file is started with the finder's
 * ConfigurationUpdated as its callback. The public methods look up the finder for a given Type and
 * forward the call to it. For a Type with no finder, Find and FindObjects return null and the
 * register calls do nothing.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Principal;
using System.Xml;

namespace Tellera.Core
{
	public class ObjectFinder : UnmarshalledLoggedClass
	{
		private static readonly ObjectFinder _instance = new ObjectFinder();
		private Hashtable _finders = new Hashtable();

		XmlNode currentConfig = null;

		private ObjectFinder()
		{
			currentConfig = LoadConfiguration(MiddlewareConfiguration.Instance.FindersConfigFile);
			if (currentConfig != null)
				RegisterFindersFromConfig(currentConfig);
		}

		private void RegisterFindersFromConfig(XmlNode config)
		{
			foreach (XmlNode finderRow in config.ChildNodes)
			{
				if (finderRow.NodeType != XmlNodeType.Element)
					continue;

				string type = XmlConfiguration.GetAttribute(finderRow, "type");
				string reference = Tellera.Common.BackEnd.MapResource(XmlConfiguration.GetAttribute(finderRow, "reference"));

				// The single-argument Type.GetType returns null for an unknown name rather than
				// throwing, so an unknown name is logged and the row is skipped.
				Type finderType = Type.GetType(type);
				if (finderType == null)
				{
					if (Log.IsFatalEnabled)
						Log.Fatal("Could not find type " + type + " in loaded assemblies");
					continue;
				}
				// A missing finder file yields null here, and TypedFinder then starts with no
				// objects.
				XmlNode finderConfig = LoadConfiguration(reference);
				TypedFinder finder = new TypedFinder(finderType, finderConfig);
				FileWatcher localConfigWatcher = new FileWatcher();
				localConfigWatcher.Path = reference;
				localConfigWatcher.Callback = new WatcherChangedEventHandler(finder.ConfigurationUpdated);
				localConfigWatcher.Start();
				// Hashtable.Add throws on a key it already holds, so two rows naming the same type
				// make construction fail.
				_finders.Add(finderType, finder);
			}

		}

		private XmlNode LoadConfiguration(string configPath)
		{
			// A path not found as given is retried against the application base directory; for
			// example, "finders.xml" becomes BaseDirectory\finders.xml.
			if (!System.IO.File.Exists(configPath))
				configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configPath);

			if (!System.IO.File.Exists(configPath))
				return null;

			XmlDocument configDoc = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the file are not fetched.
			configDoc.XmlResolver = null;
			configDoc.Load(configPath);
			return configDoc.DocumentElement;
		}

		public static ObjectFinder Instance
		{
			get { return _instance; }
		}

		public object Find(Type finderType, string findKey)
		{
			// The Hashtable indexer yields null for a Type that was never registered, which gives
			// the null result below.
			IFinder finder = (IFinder)_finders[finderType];
			if (finder == null)
				return null;

			return finder.Find(findKey);
		}

		public object[] FindObjects(Type finderType, string findKey)
		{
			IFinder finder = (IFinder)_finders[finderType];
			if (finder == null)
				return null;

			return finder.FindObjects(findKey);
		}

		public void RegisterObject(Type finderType, object instance, string[] keys)
		{
			IFinder finder = (IFinder)_finders[finderType];
			if (finder == null)
				return;
			finder.RegisterObject(instance, keys);
		}

		public void UnregisterObject(Type finderType, object instance, string[] keys)
		{
			IFinder finder = (IFinder)_finders[finderType];
			if (finder == null)
				return;
			finder.UnregisterObject(instance, keys);
		}
	}
}
