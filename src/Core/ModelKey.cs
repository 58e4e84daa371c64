/*
 * Wraps a Guid as a key that compares, hashes and prints by that Guid. BuildGuid gives a random
 * Guid to each owner/type/index triple and stores it in a static table under a lock, so repeat
 * calls in one process return the same Guid. CreateModelKeyFromString reads an optional owner
 * prefix and an "-A"/"-B" suffix to pick which key type to build.
 */
using System;
using System.Collections;

namespace Tellera.Core
{
	[Serializable] public class ModelKey : IKey, IComparable
	{
		private Guid _id;
		/// <summary>
		/// Shared by all threads, keyed by the joined "owner::type::index" string.
		/// </summary>
		private static Hashtable _guidMap = new Hashtable();
		public static Guid BuildGuid(Guid owner, object type, object index)
		{
			return BuildGuid(owner, type.GetType(), index);
		}
		public static Guid BuildGuid(Guid owner, Type type, object index)
		{
			return BuildGuid(owner, type.Name, index);
		}
		public static Guid BuildGuid(Guid owner, string type, object index)
		{
			string key = owner + "::" + type + "::" + index.ToString();
			lock (_guidMap)
			{
				if (_guidMap[key] is Guid)
					return (Guid)_guidMap[key];
				Guid result = Guid.NewGuid();
				_guidMap[key] = result;
				return result;
			}
		}

		public ModelKey()
		{
		}

		public static ModelKey CreateModelKeyFromString(string objectGuid)
		{
			// A null input fails inside the try and returns null, like any malformed string.
			if (objectGuid == "") return new ModelKey(Guid.Empty);
			string first = "";
			string ownerGuid = "";
			string suffix = "";
			ModelKey modelKey = null;
			try
			{
				// Each Guid text is 36 characters; "owner::id-A" sets the owner, recurses on
				// "id-A" to get a GeminiKey, then wraps that in a DualKey.
				first = objectGuid.Substring(0, Guid.Empty.ToString().Length);
				suffix = objectGuid.Substring(first.Length);
				if (suffix.Length >= 2 && suffix.Substring(0, 2) == "::")
				{
					ownerGuid = first;
					suffix = suffix.Substring(2);
					first = suffix.Substring(0, Guid.Empty.ToString().Length);
					suffix = suffix.Substring(first.Length);
				}
				if (ownerGuid != "")
					modelKey = new DualKey(CreateModelKeyFromString(first + suffix), new Guid(ownerGuid));
				else
					if (suffix.ToUpper() == "-A") modelKey = new GeminiKey(true, new Guid(first));
					else if (suffix.ToUpper() == "-B") modelKey = new GeminiKey(false, new Guid(first));
					else if (suffix == "") modelKey = new ModelKey(new Guid(first));
					else throw new ArgumentException("oops");
			}
			catch { }
			return modelKey;
		}

		public ModelKey(Guid id)
		{
			_id = id;
		}

		public System.Guid Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		public override System.Boolean Equals(System.Object obj)
		{
			// The exact-type check means subclass instances never compare equal here.
			if (obj != null && obj.GetType() == typeof(ModelKey))
				return CompareTo(obj) == 0;
			return false;
		}

		public override System.Int32 GetHashCode()
		{
			return _id.GetHashCode();
		}

		public virtual System.Int32 CompareTo(System.Object obj)
		{
			// A non-ModelKey argument fails this cast; null raises ArgumentException.
			ModelKey mk = (ModelKey)obj;
			if (mk != null)
				return _id.CompareTo(mk.Id);
			throw new System.ArgumentException();
		}

		public static bool operator ==(ModelKey left, ModelKey right)
		{
			return ((object)left == null ? (object)right == null : left.Equals(right));
		}

		public static bool operator !=(ModelKey left, ModelKey right)
		{
			return ((object)left == null ? ((object)right != null) : !left.Equals(right));
		}

		public override string ToString()
		{
			return _id.ToString();
		}

		public virtual ModelKey Clone(Guid newGuid)
		{
			// Copies nothing from this instance; subclasses override to keep their extra state.
			return new ModelKey(newGuid);
		}
	}
}
