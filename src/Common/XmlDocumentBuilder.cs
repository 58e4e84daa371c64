using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Tellera.Common
{
	/// <summary>
	/// An XmlDocument that is built through a cursor: elements and attributes are added at the
	/// current node, and EndElement steps back to its parent.
	/// </summary>
	public class XmlDocumentBuilder : XmlDocument
	{
		private XmlNode _current;

		public XmlDocumentBuilder() : this("root") {}

		public XmlDocumentBuilder(string root)
		{
			_current = AppendChild(CreateElement(root));
		}

		/// <summary>
		/// Starts from a copy of the node, or of a document's element.
		/// </summary>
		public XmlDocumentBuilder(XmlNode doc)
		{
			if(doc is XmlDocument)
				doc = ((XmlDocument)doc).DocumentElement;
			_current = AppendChild(ImportNode(doc, true));
		}

		public XmlNode Root
		{
			get { return DocumentElement; }
		}

		/// <summary>
		/// Moves the cursor to the first node the xpath selects, null when there is none.
		/// </summary>
		public XmlNode Select(string xpath)
		{
			_current = SelectSingleNode(xpath);
			return _current;
		}

		public void AddElement(string name)
		{
			_current = _current.AppendChild(CreateElement(name));
		}

		/// <summary>
		/// Adds the element as the first child of the current node and moves into it.
		/// </summary>
		public void AddHeadElement(string name)
		{
			_current = _current.PrependChild(CreateElement(name));
		}

		public void AddAttribute(string name, string value)
		{
			((XmlElement)_current).SetAttribute(name, value);
		}

		public void EndElement()
		{
			_current = _current.ParentNode;
		}

		/// <summary>
		/// Copies the node's attributes onto the current node; a null node copies nothing.
		/// </summary>
		public void ImportAttributes(XmlNode node)
		{
			if(node == null)
				return;
			foreach(XmlAttribute attribute in node.Attributes)
				AddAttribute(attribute.Name, attribute.Value);
		}

		/// <summary>
		/// Copies the node's children, or a document's element's children, under the current node.
		/// </summary>
		public void ImportInner(XmlNode node)
		{
			if(node is XmlDocument)
				node = ((XmlDocument)node).DocumentElement;
			foreach(XmlNode child in node.ChildNodes)
				ImportChild(child);
		}

		public void ImportChild(XmlNode node)
		{
			ImportChild(node, true, false);
		}

		/// <summary>
		/// Copies the node under the current node; with enter the copy becomes the current node.
		/// </summary>
		public void ImportChild(XmlNode node, bool deep, bool enter)
		{
			XmlNode imported = _current.AppendChild(ImportNode(node, deep));
			if(enter)
				_current = imported;
		}

		public XmlDocument TransformToDoc(string xslFile, XsltArgumentList args)
		{
			XmlDocument xsl = new XmlDocument();
			xsl.Load(xslFile);
			return TransformToDoc(xsl, args);
		}

		public XmlDocument TransformToDoc(XmlDocument xsl, XsltArgumentList args)
		{
			XslCompiledTransform transform = new XslCompiledTransform();
			transform.Load(xsl);
			StringWriter output = new StringWriter();
			transform.Transform(this, args, output);
			XmlDocument result = new XmlDocument();
			result.LoadXml(output.ToString());
			return result;
		}
	}
}
