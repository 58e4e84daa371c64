using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.Xsl;
using System.Data.SqlClient;

namespace Tellera.Common
{
	//This class is used for retrieving XML locations from the database.
	//It performs a SQL query, fills a DataSet using a SqlDataAdapter, and then
	//loads the concatenated XML results into this document.
	public class XmlSqlDocument : XmlDocument
	{
		/// <summary>
		/// Each result row's first column is XML text; all rows are joined under a single element
		/// named by root.
		/// </summary>
		public XmlSqlDocument(SqlCommand sql) : this(sql, "root", false) {}
		public XmlSqlDocument(SqlCommand sql, string root) : this(sql, root, false) {}
		bool _expectErrors = false;
		/// <summary>
		/// When expectErrors is true, a failed query is not logged and yields an empty root
		/// element.
		/// </summary>
		public XmlSqlDocument(SqlCommand sql, string root, bool expectErrors) {
			_expectErrors = expectErrors;
			LoadSql(sql, root);
		}

		void LoadSql(string sql, SqlConnection conn, string root) 
		{ LoadSql(new SqlCommand(sql, conn), root); }
		/// <summary>
		/// The document is cleared before loading, so a failed load leaves no earlier content
		/// behind.
		/// </summary>
		void LoadSql(SqlCommand command, string root)
		{
			//Create the adapter used to fill the DataSet
			SqlDataAdapter adapter = new SqlDataAdapter();
			adapter.SelectCommand = command;
			// The default first table name is mapped to "table"; later result sets keep their
			// default names.
			adapter.TableMappings.Add("Table", "table");
			DataSet ds = new DataSet();
			//We need to get rid of everything else before we do a LoadXml
			RemoveAll();
			//The xml declaration is embedded as a string so it doesn't get lost
			string s = "<?xml version='1.0' encoding='utf-8'?>";

			//Attempt to call Fill, catch database errors and log them
			try 
				{ adapter.Fill(ds); }
			catch(Exception ex)
				{ if(!_expectErrors) BackEnd.LogError(ex); }
			//now actually create the entire document, wrapped in an outer root node
			s += "<" + root + ">";
			// Rows from every result set are appended in order, so a query returning several
			// tables produces one combined body.
			foreach(DataTable dt in ds.Tables)
				foreach(DataRow dr in dt.Rows)
					s += dr[0];
			s += "</" + root + ">";
			ds.Dispose();
			adapter.Dispose();
			//Whitespace is preserved while loading, then the previous setting is restored
			bool pw = PreserveWhitespace;
			PreserveWhitespace = true;
			// Throws if the joined fragments are not well-formed XML or root is not a valid
			// element name.
			LoadXml(s); 
			PreserveWhitespace = pw;
		}
		
		public string Transform(string filename)
		{ return Transform(filename, null); }
		/// <summary>
		/// The stylesheet is loaded from disk on every call; args may be null.
		/// </summary>
		public string Transform(string filename, XsltArgumentList args)
		{
			XslTransform t = new XslTransform();
			t.Load(filename);
			StringWriter sw = new StringWriter();
			t.Transform(this, args, sw);
			return sw.ToString();
		}
	}
}
