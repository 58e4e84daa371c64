using System;
using System.Xml;

namespace Tellera.Common
{
	/// <summary>
	/// Reads typed values from the attributes of an XML node.
	/// </summary>
	public sealed class XmlAttributeConverter
	{
		private XmlAttributeConverter() {}

		public static string ToString(XmlNode node, string attribute)
		{
			return ToString(node, attribute, null);
		}

		/// <summary>
		/// A null node or a missing attribute gives the default.
		/// </summary>
		public static string ToString(XmlNode node, string attribute, string Default)
		{
			if(node == null || node.Attributes == null || node.Attributes[attribute] == null)
				return Default;
			return node.Attributes[attribute].Value;
		}

		/// <summary>
		/// A null node or a missing attribute gives false.
		/// </summary>
		public static bool ToBoolean(XmlNode node, string attribute)
		{
			return Convert.ToBoolean(ToString(node, attribute, "false"));
		}
	}
}
