/*
 * Keeps a finder that accepts only instances of one Type. It builds its objects from XML: each
 * element row's type attribute is instantiated, checked against that Type, and registered under
 * the keys read from the type attribute of each of the row's child nodes. It records which
 * instance each row produced. ConfigurationUpdated then uses that record to unregister the old
 * rows' objects before loading the new node.
 */
using System;
using System.Collections;
using System.Xml;

namespace Tellera.Core
{
	public class TypedFinder : FinderBase
	{
		private Type finderType = null;
		private XmlNode currentConfig = null;
		private Hashtable registeredInstances = new Hashtable();

		public TypedFinder(string finderType, XmlNode config)
		{
			Type finderT = Type.GetType(finderType);
			if (finderT == null)
			{
				if (Log.IsFatalEnabled)
					Log.Fatal("Could not find type " + finderType + " in loaded assemblies");
				throw new ArgumentException("Could not find type " + finderType + " in loaded assemblies", "finderType");
			}
			TypedFinderInit(finderT, config);
		}

		public TypedFinder(Type finderType, XmlNode config)
		{
			if (finderType == null)
			{
				if (Log.IsFatalEnabled)
					Log.Fatal("The finderType parameter cannot be null");
				throw new ArgumentNullException("finderType");
			}
			TypedFinderInit(finderType, config);
		}

		private void TypedFinderInit(Type finderType, XmlNode config)
		{
			this.finderType = finderType;
			// The name is the text after the last dot, so "Tellera.Core.IFoo" gives "IFoo". A name
			// with no dot gives LastIndexOf -1, which keeps the whole string.
			Name = finderType.ToString().Substring(finderType.ToString().LastIndexOf(".") + 1);
			LoadConfiguration(config);
		}

		private void LoadConfiguration(XmlNode config)
		{
			if (config == null)
				return;
			foreach (XmlNode row in config.ChildNodes)
			{
				if (row.NodeType != XmlNodeType.Element)
					continue;

				string type = XmlConfiguration.GetAttribute(row, "type");
				object instance = CreateInstance(type);
				// CreateInstance returns null on any failure, and IsInstanceOfType(null) is false,
				// so a failed row is skipped and logged as "<undefined>".
				if (finderType != null && !finderType.IsInstanceOfType(instance))
				{
					if (Log.IsWarnEnabled)
					{
						string instanceType = "<undefined>";
						if (instance != null)
							instanceType = instance.GetType().ToString();
						Log.Warn("Instance created from configuration is not of the type associated with this finder " +
							"[Finder type " + finderType.ToString() + ", instance type " + instanceType +
							" for finder " + this.Name + "]");
					}
					continue;
				}
				// There is one key per child node, so a row with three children registers the
				// instance under three keys.
				int c = row.ChildNodes.Count;
				string[] keys = new String[c];
				for (int i = 0; i < c; i++)
					keys[i] = XmlConfiguration.GetAttribute(row.ChildNodes[i], "type");
				// This call goes through the RegisterObject override below, which repeats the type
				// check.
				RegisterObject(instance, keys);
				// The map is keyed by the row node itself, so only the same node object passed to
				// UnloadConfiguration finds its instance again.
				registeredInstances[row] = instance;
			}
			currentConfig = config;
		}

		private void UnloadConfiguration(XmlNode config)
		{
			if (config == null)
				return;
			foreach (XmlNode row in config.ChildNodes)
			{
				if (row.NodeType != XmlNodeType.Element)
					continue;

				// The instance that this row registered is the one removed.
				object instance = registeredInstances[row];
				registeredInstances.Remove(row);
				int c = row.ChildNodes.Count;
				string[] keys = new String[c];
				for (int i = 0; i < c; i++)
					keys[i] = XmlConfiguration.GetAttribute(row.ChildNodes[i], "type");
				// A row skipped during loading has no entry, so the instance is null; no null was
				// ever registered, so nothing is removed.
				UnregisterObject(instance, keys);
			}
		}

		/// <summary>
		/// This method catches the Configuration file has been changed.
		/// </summary>
		/// <param name="newConfig">This parameter contains the new contents from the Configuration
		/// file for the finder.</param>
		public virtual void ConfigurationUpdated(System.Xml.XmlNode newConfig)
		{
			if (Log.IsInfoEnabled)
				Log.Info("Configuration updating for finder " + Name + " ...");
			// The old rows are unregistered first; otherwise their instances would stay in the key
			// lists, and Find, which returns the first entry, would keep returning them.
			UnloadConfiguration(currentConfig);
			LoadConfiguration(newConfig);
			if (Log.IsInfoEnabled)
				Log.Info("Configuration updated for finder " + Name + ".");
		}

		public override void RegisterObject(object instance, string[] keys)
		{
			// A null instance also fails this check and is logged and ignored.
			if (!finderType.IsInstanceOfType(instance))
			{
				if (Log.IsErrorEnabled)
					Log.Error("[Finder: " + Name + "] Attempt to register an object that is not of type " + finderType.ToString());
				return;
			}
			base.RegisterObject (instance, keys);
		}
	}
}
