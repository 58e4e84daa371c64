using System;
using System.Xml;

namespace Tellera.Core
{
	/// <summary>
	/// Helpers for reading configuration files.
	/// </summary>
	public sealed class XmlConfiguration
	{
		private XmlConfiguration() {}

		/// <summary>
		/// The attribute's value, or null when the node has no such attribute.
		/// </summary>
		public static string GetAttribute(XmlNode node, string name)
		{
			if(node.Attributes == null || node.Attributes[name] == null)
				return null;
			return node.Attributes[name].Value;
		}
	}
}
