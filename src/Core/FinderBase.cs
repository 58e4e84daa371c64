using System;
using System.Collections;
using System.Security;
using System.Security.Permissions;
using System.Globalization;

namespace Tellera.Core
{
	/// <summary>
	/// The FinderBase provides common functionality that can be utilized by all finders.  All finders should
	/// inherit from FinderBase as a common practice for building well defined classes that can be easily found.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Finders supports keys that are associated to objects that are registered within it.  Object instances can
	/// be registered with multiple keys.
	/// </para>
	/// <para>
	/// You can use multiple wildcard keys when registering objects.  Wildcard keys are keys that contain the asterisk(*)
	/// or wildcard at the end of the key - "namespace.type.dev.*" or "namespace.type.*" or "namespace.*".
	/// Wildcard keys will be found when a Find is done whose key pattern matches completely or partially to the registered
	/// wildcard key. Wildcards can only be used at the end of the key being registered.  Wildcard registration
	/// will take the first matching key from the tree so it is possible for a Find to return an unexpected object whose key
	/// is something completely different from what is used. There is great potential with wildcard Finds to override
	/// Configuration or Services that the developer is not aware of. More than one object with the same key can be
	/// registered within the Finder. Unregistering objects only works with the actual instance and keys of the object.
	/// </para>
	/// </remarks>
	public abstract class FinderBase : UnmarshalledLoggedClass, IFinder
	{
		protected FinderBase() : this("Unnamed Finder") {}

		private Hashtable objectMap = new Hashtable();
		private string finderName = "";
		private WildcardMap wildcardMap = new WildcardMap();

		protected FinderBase(string name)
		{
			finderName = name;
		}

		protected Hashtable ObjectMap
		{
			get { return this.objectMap; }

		}

		public string Name
		{
			get { return this.finderName; }
			set { this.finderName = value; }
		}

		public virtual void RegisterObject(object instance, string[] keys)
		{
			IList list;

			foreach (string key in keys)
			{
				list = null;

				if (!objectMap.ContainsKey(key))
				{
					list = new ArrayList();
					objectMap.Add(key, list);
				}
				else
					list = objectMap[key] as IList;

				if (WildcardMap.IsWildcard(key))
					wildcardMap.Add(key);

				// An instance is stored at most once per key, so registering the same object under
				// the same key again adds nothing.
				if (list.Contains(instance))
					continue;

				list.Add(instance);
			}
		}

		public virtual void UnregisterObject(object instance, string[] keys)
		{
			IList list;

			foreach (string key in keys)
			{
				if (!objectMap.ContainsKey(key))
					continue;
				list = objectMap[key] as IList;
				list.Remove(instance);
				// The wildcard entry is dropped only when the key's list is empty, so a wildcard
				// still backed by another instance keeps matching.
				if (WildcardMap.IsWildcard(key) && list.Count == 0)
					wildcardMap.Remove(key);
			}
		}

		/// <summary>
		/// This is the main method for locating an object instance in a generically typed way.  The object
		/// instance needs to be cast or unboxed to the actual type being searched for.
		/// </summary>
		public virtual object Find(string findKey)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("[Finder: " + this.Name + "] Finding object for key " + findKey);

			IList instances = ObjectMap[findKey] as IList;
			if (instances == null || instances.Count == 0)
			{
				// The exact key is tried first; wildcards are consulted only when it has no
				// instances, checked from the shortest prefix up, so "*" wins over "a.*" for key
				// "a.b".
				string[] keys = wildcardMap.GetWildcards(findKey);
				foreach (string key in keys)
				{
					instances = ObjectMap[key] as IList;
					if (instances == null || instances.Count == 0)
						continue;
					if (Log.IsDebugEnabled)
						Log.Debug("[Finder: " + this.Name + "] Found object for key " + findKey + " using wildcard match " + key + " [Object: " + instances[0].ToString() + "]");
					// Only the first instance registered under the first non-empty matching key is
					// returned, even if other instances share that key.
					return instances[0];
				}
				if (Log.IsWarnEnabled)
					Log.Warn("[Finder: " + this.Name + "] No object found for key " + findKey);
				return null;
			}
			if (Log.IsDebugEnabled)
				Log.Debug("[Finder: " + this.Name + "] Found object for key " + findKey + " [Object: " + instances[0].ToString() + "]");
			return instances[0];
		}

		/// <summary>
		/// This is the method for locating objects from the Finder in a generically typed way.  Each object
		/// instance contained in the object array needs to be cast or unboxed to the actual type being requested.
		/// </summary>
		public virtual object[] FindObjects(string findKey)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("[Finder: " + this.Name + "] Finding objects for key " + findKey);

			IList instances = new ArrayList();
			// Unlike Find, this always merges exact matches with every matching wildcard, exact
			// matches first, with duplicates removed.
			string[] keys = wildcardMap.GetWildcards(findKey);

			IList objectList = ObjectMap[findKey] as IList;
			if (objectList != null && objectList.Count > 0)
			{
				foreach (object o in objectList)
				{
					if (instances.Contains(o))
						continue;
					instances.Add(o);
				}
			}

			foreach (string key in keys)
			{
				objectList = ObjectMap[key] as IList;
				if (objectList != null && objectList.Count > 0)
				{
					foreach (object o in objectList)
					{
						if (instances.Contains(o))
							continue;
						instances.Add(o);
					}
				}
			}
			if (instances.Count == 0)
			{
				if (Log.IsWarnEnabled)
					Log.Warn("[Finder: " + this.Name + "] No objects found for key " + findKey);
				return new object[0];
			}
			else
			{
				if (Log.IsDebugEnabled)
					Log.Debug("[Finder: " + this.Name + "] Found " + instances.Count + " objects for key " + findKey + " [Object: " + instances.ToString() + "]");

				object[] o_array = new object[instances.Count];
				instances.CopyTo(o_array, 0);
				return o_array;
			}
		}

		protected virtual object CreateInstance(string type)
		{
			if (type == null || type.Length == 0)
			{
				if (Log.IsErrorEnabled)
					Log.Error("Type string passed in to CreateInstance is null or empty");

				return null;
			}

			try
			{
				ReflectionPermission rp = new ReflectionPermission(ReflectionPermissionFlag.TypeInformation);
				// Without reflection permission no type is resolved and null is returned instead
				// of throwing.
				rp.Demand();
			}
			catch (SecurityException se)
			{
				if (Log.IsFatalEnabled)
					Log.Fatal("Insufficent permissions to perform Reflection action.", se);

				return null;
			}

			Type classType = null;
			try
			{
				// Passing false makes an unknown type return null rather than throw; the type name
				// must be assembly-qualified unless it lives in a loaded core assembly.
				classType = Type.GetType(type, false);
				if (classType == null)
				{
					if (Log.IsWarnEnabled)
						Log.Warn(string.Format(CultureInfo.CurrentUICulture,
							"CreateInstance [Finder: {1}]: Could not find type '{0}' in loaded assemblies.", type, finderName));

					return null;
				}
				// This needs a public parameterless constructor; exceptions other than
				// TypeLoadException from here escape to the caller.
				object instance = System.Activator.CreateInstance(classType);
				if (instance == null)
				{
					if (Log.IsWarnEnabled)
						Log.Warn(string.Format(CultureInfo.CurrentUICulture,
							"CreateInstance [Finder: {1}]: Could not create an instance of type '{0}'.", type, finderName));

					return null;
				}
				return instance;
			}
			catch (TypeLoadException e)
			{
				if (Log.IsErrorEnabled)
					Log.Error(string.Format(CultureInfo.CurrentUICulture,
						"CreateInstance [Finder: {1}]: Could not return a valid object instance for type '{0}'", type, finderName),
						e);
			}

			return null;
		}
	}
}
