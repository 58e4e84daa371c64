/*
 * Wraps an int as a key that compares, hashes and prints by that value.
 */
namespace Tellera.Core
{
	using System;
	using System.Globalization;

	public class IndexKey : IKey, IComparable
	{
		private readonly int _index;

		public IndexKey(int key)
		{ this._index = key; }

		public int Index
		{ get { return this._index; } }


		#region IComparable members.

		override public bool Equals(object obj)
		{
			// The exact type check means a subclass instance is never equal, even with the same
			// index.
			if (obj != null && obj.GetType() == typeof(IndexKey))
				return this.CompareTo(obj) == 0;
			else return false;
		}

		override public int GetHashCode()
		{ return this._index.GetHashCode(); }

		public int CompareTo(object obj)
		{
			// Null or non-IndexKey arguments throw ArgumentException.
			IndexKey key = obj as IndexKey;
			if (key != null)
				return this._index.CompareTo(key._index);
			else throw new ArgumentException();
		}

		override public string ToString()
		{
			return this._index.ToString(CultureInfo.CurrentUICulture);
		}

		#endregion
	}
}
