/*
 * Identifies a model object by its id together with a parent key, so one id under two parents
 * gives two distinct keys. It is serializable for use across remoting.
 */
using System;

namespace Tellera.Core
{
    [Serializable]
	public class DualKey : ModelKey
	{
		private ModelKey _parentKey;

		public DualKey()
		{}

		public DualKey(ModelKey parentKey, Guid id) : base(id)
		{
			_parentKey=parentKey;
		}

		public ModelKey ParentKey
		{
			get{return _parentKey;}
			set{_parentKey=value;}
		}

		public override bool Equals(object obj)
		{
			// Only exact DualKey instances can be equal; subclasses never are.
			return obj != null
				&& obj.GetType() == typeof(DualKey)
				&& CompareTo(obj) == 0;
		}

		public override int GetHashCode()
		{
			// Hashes the id alone, so keys that differ only in parent share a hash, which still
			// fits Equals.
			return Id.GetHashCode();
		}

		public override int CompareTo(object obj)
		{
			DualKey key = obj as DualKey;

			if(key != null)
			{
				// Orders by the base comparison first. On a tie, parents equal under == give 0, a
				// null parent sorts first, and otherwise the lower parent hash comes first.
				int result = base.CompareTo(obj);
				
				if(result==0)
				{
					if(_parentKey==key._parentKey)
						return 0;
					else if(_parentKey==null || key._parentKey!=null && _parentKey.GetHashCode() < key._parentKey.GetHashCode())
						return -1;
					else
						return 1;
				}
				else
					return result;
			}
			else
				throw new ArgumentException();
		}

		public override ModelKey Clone(Guid newGuid)
		{
			return new DualKey(_parentKey, newGuid);
		}

		public override string ToString()
		{
			// Appends "::" and the parent's text; a null parent leaves just a trailing "::".
			return base.ToString()+"::"+_parentKey;
		}
	}
}
