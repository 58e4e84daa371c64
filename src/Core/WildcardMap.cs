using System;
using System.Collections;

namespace Tellera.Core
{
	/// <summary>
	/// WildcardMap is use to track all of the wildcard keys registered in the Finders.
	/// This helps improve performance when doing lookups in the Finders.
	/// </summary>
	internal class WildcardMap
	{
		private Hashtable wildcardMap = new Hashtable();

		public WildcardMap() {}

		public void Add(string wildcardKey)
		{
			if (!IsWildcard(wildcardKey))
				return;
			if (wildcardMap.ContainsKey(wildcardKey))
				return;
			wildcardMap.Add(wildcardKey, null);
		}

		public void Remove(string wildcardKey)
		{
			if (!IsWildcard(wildcardKey))
				return;
			wildcardMap.Remove(wildcardKey);
		}

		public static bool IsWildcard(string key)
		{
			// Only a trailing ".*" or a bare "*" counts; "a*" is an ordinary key.
			return key.EndsWith(".*") || key.Equals("*");
		}

		public string[] GetWildcards(string key)
		{
			IList results = new ArrayList();
			string shortKey = "";
			// For "a.b.c" the prefixes checked are "*", "a.*" and "a.b.*"; the full key itself is
			// never checked as a wildcard.
			string[] levelTokens = key.Split('.');
			for (int i = 0; i < levelTokens.Length; i++)
			{
				switch (i)
				{
					case 0:
						shortKey = "";
						break;
					case 1:
						shortKey = levelTokens[0] + ".";
						break;
					default:
						shortKey = shortKey + levelTokens[i - 1] + ".";
						break;
				}
				if (wildcardMap.ContainsKey(shortKey + "*"))
					results.Add(shortKey + "*");
			}
			string[] result = new string[results.Count];
			results.CopyTo(result, 0);
			return result;
		}
	}
}
