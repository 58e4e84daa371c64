using System;

using Tellera.Common;

namespace Tellera.Common
{
	//This delegate checks to see if a service is in a safe condition to change.
	public delegate void IsSafeChecker();
}

namespace Tellera.Core
{
	/// <summary>
	/// Keys must be comparable and give equal hash codes when Equals is true.
	/// </summary>
	public interface IKey : IComparable
	{
		bool Equals(object obj);
		int GetHashCode();
		string ToString();
	}

	public interface IFinder
	{
		object Find(string key);

		/// <summary>
		/// Returns all objects registered under the key, which may be several.
		/// </summary>
		object[] FindObjects(string key);

		// A single object may have multiple keys to be found under, hence string[]
		void RegisterObject(object instance, string[] keys);
		/// <summary>
		/// The keys passed here should match those given at registration.
		/// </summary>
		void UnregisterObject(object instance, string[] keys);
		
		string Name { get; set; }
	}
}
