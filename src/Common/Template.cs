/*
 * Exposes one fixed identifier as a string and, parsed anew on each read, a Guid.
 */
using System;

namespace Tellera.Common
{
	public class Template
	{
		public const string Id = "11111111-1111-1111-1111-111111111111";
	
		public static Guid ID
		{
			get { return new Guid(Id); }
		}
	}
}
