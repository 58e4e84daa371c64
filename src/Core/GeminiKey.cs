/*
 * A model key that adds a boolean flag to the base key. Ordering compares the base key first, and
 * ties are broken by the flag, with false before true. Equality needs the exact GeminiKey type and
 * a zero comparison. Hashing uses only Id.
 */
using System;

namespace Tellera.Core
{
    [Serializable]
	public class GeminiKey : ModelKey
	{
		private bool _preferredMain;

		public GeminiKey()
		{}

		public GeminiKey(bool preferredMain, Guid id) : base(id)
		{
			_preferredMain=preferredMain;
		}

		public bool PreferredMain
		{
			get{return _preferredMain;}
			set{_preferredMain=value;}
		}

		public override bool Equals(object obj)
		{
			return obj != null
				&& obj.GetType() == typeof(GeminiKey)
				&& CompareTo(obj) == 0;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		/// <summary>
		/// Any argument that is not a GeminiKey, null included, throws ArgumentException.
		/// </summary>
		public override int CompareTo(object obj)
		{
			GeminiKey key = obj as GeminiKey;

			if(key != null)
			{
				int result = base.CompareTo(obj);
				if(result==0)
					return _preferredMain.CompareTo(key._preferredMain);
				else
					return result;
			}
			else
				throw new ArgumentException();
		}
		public override ModelKey Clone(Guid newGuid)
		{
			return new GeminiKey(_preferredMain, newGuid);
		}

		public override string ToString()
		{
			// The suffix is "-A" for true and "-B" for false.
			return base.ToString()+"-"+(_preferredMain?"A":"B");
		}
	}
}
