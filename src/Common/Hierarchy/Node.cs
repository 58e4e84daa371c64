/*
 * Builds one hierarchy node from an XML element. It reads the node's attributes and sorts its
 * "child" and "member" sub-elements into two hashtables keyed by lowercased type. The Children and
 * Members properties wrap those tables in a new collection on each call. Parse passes the whole
 * hierarchy to every child and member, so it must run after construction.
 */
namespace Tellera.Common.Hierarchy
{
	using System;
	using System.Xml;
	using System.Collections;

	using log4net;

	public class Node : HierarchyElement
	{
		private string _type;
		private string _name;
		private bool _edit;
		private string _table;
		private string _image;
		private string _editPage;
		private string _buttonName;
		private Hashtable _children = new Hashtable();   // child entries by type
		private Hashtable _members  = new Hashtable();   // member entries by type

		public Node(XmlNode node)
			: base(node)
		{
			this._type = ReadStringAttribute(node, "type");
			this._name = ReadStringAttribute(node, "name");
			this._edit = ReadBooleanAttribute(node, "edit");
			this._table = ReadStringAttribute(node, "table", this._type);
			this._image = ReadStringAttribute(node, "image");
			this._editPage = ReadStringAttribute(node, "edit-page");
			this._buttonName = ReadStringAttribute(node, "button-name", this._name);

			// All child entries.
			foreach (XmlNode child in node.ChildNodes)
				if (child.NodeType == XmlNodeType.Element)
				switch (child.Name.ToLower())
				{
					case "child":
						// Hashtable.Add throws on a duplicate key, so two sub-elements of the same
						// type fail, even if they differ only in case, such as "Task" and "task".
						// An element with no type attribute fails too, because Attributes["type"]
						// is null.
						this._children.Add(child.Attributes["type"].Value.ToLower(),
										   new Child(child));
						break;

					case "member":
						this._members.Add(child.Attributes["type"].Value.ToLower(),
										  new Member(child));
						break;
				}
		}

		public string Type
		{
			get { return this._type; }
		}

		public string Name
		{
			get { return this._name; }
		}

		public bool Edit
		{
			get { return this._edit; }
		}

		public string Table
		{
			get { return this._table; }
		}

		public string Image
		{
			get { return this._image; }
		}

		public string EditPage
		{
			get { return this._editPage; }
		}

		public string ButtonName
		{
			get { return this._buttonName; }
		}

		public Child.Collection Children
		{
			get { return new Child.Collection(this._children); }
		}

		public Member.Collection Members
		{
			get { return new Member.Collection(this._members); }
		}

		/// <summary>
		/// Walks the children first, then the members, through the same wrappers the public
		/// properties return.
		/// </summary>
		internal override void Parse(Hierarchy top)
		{
			// Parse the children.
			foreach (Child child in this.Children)
				child.Parse(top);

			// Parse the members.
			foreach (Member member in this.Members)
				member.Parse(top);
		}

		public class Collection : CollectionBase
		{
			public Collection(Hashtable underlyingTable)
				: base(underlyingTable)
			{}

			public Node this[string type]
			{
				// The key is lowercased to match how entries were stored, so "Task" finds "task".
				// A type that is not present gives null, not an exception.
				get { return (Node)this._underlyingTable[type.ToLower()]; }
			}
		}
	}
}
