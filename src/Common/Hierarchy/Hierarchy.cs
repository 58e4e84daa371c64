/*
 * Loads hierarchy definitions from the element children of the builder's root XML node. Each
 * "node" or "folder" element goes into one of two tables, keyed by its lowercased type attribute.
 * Parse runs on every Node and Folder only after both tables are filled, so each one sees the
 * complete hierarchy. A stylesheet is loaded once and reused for every data transform of the
 * builder's document. CollectionBase wraps a table as a read-only dictionary whose plain
 * enumeration yields values.
 */
using System;
using System.Data;
using System.Collections;

namespace Tellera.Common.Hierarchy
{
	public class Hierarchy
	{
		XmlDocumentBuilder _xml;
		System.Xml.XmlDocument _dataTransformer;
		Hashtable _nodes = new Hashtable();
		Hashtable _folders = new Hashtable();

		public Hierarchy(XmlDocumentBuilder xml)
		{
			_xml=xml;
			// Text, comment and other non-element children are skipped. Element names match
			// case-insensitively, and any other name is ignored.
			foreach(System.Xml.XmlNode node in Xml.ChildNodes)
			{
				if(node.NodeType!=System.Xml.XmlNodeType.Element)
					continue;
				switch(node.Name.ToLower())
				{
					case "node":
						// Hashtable.Add throws ArgumentException on a duplicate type within one
						// table. A missing type attribute fails with NullReferenceException.
						_nodes.Add(node.Attributes["type"].Value.ToLower(),
							new Node(node));
						break;
					case "folder":
						_folders.Add(node.Attributes["type"].Value.ToLower(),
							new Folder(node));
						break;
				}
			}
			foreach(Node node in Nodes)
				node.Parse(this);
			foreach(Folder folder in Folders)
				folder.Parse(this);

			_dataTransformer = new System.Xml.XmlDocument();
			_dataTransformer.Load(BackEnd.MapResource("/hierarchy/hierarchydata.xsl"));
		}

		public System.Xml.XmlNode Xml
		{
			get{return _xml.Root;}
		}

		public Node.Collection Nodes
		{
			get{return new Node.Collection(_nodes);}
		}

		public Folder.Collection Folders
		{
			get{return new Folder.Collection(_folders);}
		}

		/// <summary>
		/// Stored keys are lowercase, so a mixed-case type finds nothing. Nodes win over a folder
		/// with the same type, and null means neither matched.
		/// </summary>
		public HierarchyElement GetElement(string nodetype)
		{
			if(Nodes[nodetype]!=null)
				return Nodes[nodetype];
			else if(Folders[nodetype]!=null)
				return Folders[nodetype];
			return null;
		}

		public System.Xml.XmlDocument PerformDataTransform(System.Xml.Xsl.XsltArgumentList args)
		{
			return _xml.TransformToDoc(_dataTransformer, args);
		}
	}

	public class CollectionBase : IDictionary
	{
		/// <summary>
		/// The constructor keeps the caller's table reference, so the owner's later changes show
		/// through.
		/// </summary>
		protected Hashtable _underlyingTable;
		
		public CollectionBase(Hashtable underlyingTable)
		{
			_underlyingTable=underlyingTable;
		}
		///<summary>
		/// Determines if a collection contains the key
		///</summary>
		public bool Contains(object key)
		{
			return  _underlyingTable.Contains(key);
		}
	
		public void Add(object key, object value)
		{
			// Every mutator, including the indexer setter, throws ReadOnlyException.
			throw new ReadOnlyException();
		}

		public void Clear()
		{
			throw new ReadOnlyException();
		}

		IDictionaryEnumerator IDictionary.GetEnumerator()
		{
			return _underlyingTable.GetEnumerator(); 
		}

		public void Remove(object key)
		{
			throw new ReadOnlyException();
		}
	
		public ICollection Keys
		{
			get{return _underlyingTable.Keys;}
		}

		public ICollection Values
		{
			get{return _underlyingTable.Values;}
		}
		
		public bool IsReadOnly
		{
			get{return true;}
		}

		public bool IsFixedSize
		{
			get{return true;}
		}

		public object this[object key]
		{
			get{return _underlyingTable[key];}
			set{throw new ReadOnlyException();}
		}

		public void CopyTo(Array array, int index)
		{
			_underlyingTable.CopyTo(array,index);
		}

		public int Count
		{
			get{return _underlyingTable.Count;}
		}

		public object SyncRoot
		{
			get {return _underlyingTable.SyncRoot;}
		}

		public bool IsSynchronized
		{
			get {return _underlyingTable.IsSynchronized;}
		}

		/// <summary>
		/// This yields bare values, while the explicit IDictionary enumerator yields key/value
		/// entries.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _underlyingTable.Values.GetEnumerator();
		}
	}
}
