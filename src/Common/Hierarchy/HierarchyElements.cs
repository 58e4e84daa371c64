/*
 * Wraps elements of an XML hierarchy description so that attributes are read once at construction
 * and type references are resolved in a later pass. Child and Member read their type attribute
 * through the shared Read helpers. Their Parse looks that type up in the owning Hierarchy's Nodes
 * and stores the result as Node, which stays null until Parse runs.
 */
namespace Tellera.Common.Hierarchy
{
    using System;
    using System.Collections;
    using System.Xml;
    using Tellera.Core;
    public abstract class HierarchyElement
    {
        private XmlNode _xml;
        public HierarchyElement( XmlNode xml ) { _xml = xml; }
        public XmlNode Xml { get {return _xml; } }
        internal abstract void Parse( Hierarchy top ); 
        protected static string ReadStringAttribute( XmlNode node, string attributeName ) { return ReadStringAttribute( node, attributeName, null ); }
        /// <summary>
        /// Returns valueIfNull when the node has no attribute collection, as with text or comment
        /// nodes, or when the named attribute is absent; otherwise it returns the attribute's text
        /// as written.
        /// </summary>
        protected static string ReadStringAttribute( XmlNode node, string attributeName, string valueIfNull )
        { 
            if( node.Attributes == null ) return valueIfNull;
            else if( node.Attributes[ attributeName ] == null ) return valueIfNull;
            else return node.Attributes[ attributeName ].Value;
        }
        protected static bool ReadBooleanAttribute( XmlNode node, string attributeName ) { return ReadBooleanAttribute( node, attributeName, false ); }
        /// <summary>
        /// Convert.ToBoolean accepts only "true" or "false" in any case, so create="yes" or "1"
        /// throws inside and yields valueIfNull, which is false for the two-argument form.
        /// </summary>
        protected static bool  ReadBooleanAttribute( XmlNode node, string attributeName, bool valueIfNull )
        { 
            if( node.Attributes == null ) return valueIfNull;
            else if( node.Attributes[ attributeName ] == null ) return valueIfNull;
            else { try { return Convert.ToBoolean( node.Attributes[ attributeName ].Value ); }
                    catch{ return valueIfNull; } }
        }
    }

    public class Child : HierarchyElement
    {
        public Child( XmlNode node ) : base (node)
        {
            _type = ReadStringAttribute( node, "type" );
            _parent = ReadStringAttribute( node, "parent" );
            _create = ReadBooleanAttribute( node, "create" );
        }
        public class Collection : CollectionBase
        {
            public Collection( Hashtable underlyingTable ) : base( underlyingTable ) {}
            /// <summary>
            /// Lowercases the key before lookup, so ["Site"] and ["site"] reach the same entry only
            /// if it was stored under "site"; a null type throws.
            /// </summary>
            public Child this[ string type ] { get { return (Child) _underlyingTable[ type.ToLower() ]; }  }
        }

        internal override void Parse( Hierarchy top ) 
        {
            // The lookup uses the type attribute exactly as read, with no lowercasing here, and
            // Node stays null until this runs.
            _node = top.Nodes[ _type ];
        }
        string _type;
        string _parent;
        bool _create;
        Node _node;
        public string Type { get { return _type; } }
        public string Parent { get { return _parent; } }
        public bool Create { get { return _create; } }
        public Node Node { get { return _node; } }
    }

    public class Member : HierarchyElement
    {
        public Member( XmlNode node ) : base (node)
        {
            _type = ReadStringAttribute( node, "type" );
        }
        public class Collection : CollectionBase
        {
            public Collection( Hashtable underlyingTable ) : base( underlyingTable ) {}
            public Member this[ string type ] { get { return ( Member ) _underlyingTable[ type.ToLower() ]; }  } 
        }
        internal override void Parse( Hierarchy top ) { _node = top.Nodes[ _type ]; }
        string _type;
        Node _node;
        public string Type { get { return _type; } }
        public Node Node { get { return _node; } }
    }

    public class Folder : HierarchyElement
    {
        public Folder( XmlNode node ) : base (node)
        {
        }
        public class Collection : CollectionBase
        {
            public Collection( Hashtable underlyingTable ) : base( underlyingTable ) {}
            public Folder this[ string type ] { get { return (Folder) _underlyingTable[ type.ToLower() ]; }  }
        }
        internal override void Parse( Hierarchy top )
        {
        }
    }
}
