/*
 * Acts as the static gateway for locating resource files, reading the XML hierarchy, building XML
 * documents for items and running SQL against the main, log and recorder databases. Start must run
 * before most other calls. It registers a client remoting channel, starts logging, sets remoting
 * lease times and reads app.config from the resources folder, and later database calls read their
 * connection strings from that configuration. GetDetails builds item documents by calling GetItem,
 * which calls CreateDataFromHierarchy; every sql element produced by the hierarchy transform is
 * run as a query and its rows are imported. Each new command first passes through the optional
 * databaseIsSafeChecker hook.
 */
using System;
using System.IO;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using log4net;
using log4net.Config;
using Tellera.Core;
using Tellera.Common.Hierarchy;

namespace Tellera.Common
{
	/// <summary>
	/// Has only static members; the private constructor keeps it from being instantiated.
	/// </summary>
	public class BackEnd
	{
		/// <summary>
		/// Null until ResourcesFolder is first read; after that it holds the path found by
		/// FindResources.
		/// </summary>
		private static string _resourcesFolder = null;

		private BackEnd()
		{
		
		}

			/// <summary>
			/// The name of the Resources folder
			/// </summary>
			public static string ResourcesFolder
			{
				get
				{
					// If FindResources throws, nothing is cached, so the next read searches again.
					if(_resourcesFolder == null)
						_resourcesFolder = FindResources();
					return _resourcesFolder;
				}
				
			}
			/// <summary>
			/// Map the location of a resource specified by file
			/// </summary>
			/// <param name="file">A file describing the requested resource</param>
			/// <returns>The file location as an absolute path</returns>
			public static string MapResource(string file)
			{
				// Joins the two parts with a backslash and does not check that the file exists, so
				// a folder X and "xslt\\SqlNavigate.xsl" give "X\xslt\SqlNavigate.xsl".
				return ResourcesFolder+"\\"+file;
			}
			/// <summary>
			/// Map a relative path to the application root
			/// </summary>
			/// <param name="path">A path to map</param>
			/// <returns></returns>
			public static string MapPath(string path)
			{
				// Trailing separators are removed so the "bin" test sees the last folder name:
				// "C:\app\bin\" becomes "C:\app\bin", then "C:\app\", then "C:\app".
				string mappedPath = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/','\\');
				// The comparison is case-sensitive, so a folder named "Bin" is kept.
				if (mappedPath.Substring(mappedPath.Length - 3).Equals("bin"))
					mappedPath = mappedPath.Substring(0,mappedPath.Length - 3);
				
				mappedPath = mappedPath.TrimEnd('/','\\');
				// The path is appended unchanged, so it must begin with a separator: "\\resources"
				// gives "C:\app\resources".
				mappedPath += path;
				
				return mappedPath;
			}

		/// <summary>
		/// CallSqlTemplate - overload.
		/// </summary>
		/// <param name="name">The name of the xslt without the 'Sql' prefix
		///  e.g. name = "Navigate" will call "~\resources\xslt\SqlNavigate.xsl"</param>
		/// <param name="doc">The other part of an argument 
		/// list that is passed to the xslt.</param>
		/// <returns>A bool which returns true unless the transformation or
		///  the execution of the resulting SQL fails</returns>
		public static bool CallSqlTemplate(
					string name, XmlNode doc)
		{
			return CallSqlTemplate(name, doc, null);
		}
		/// <summary>
		/// Holds the message of the latest failure in any CallSqlTemplate overload, shared by all
		/// callers. A successful call does not clear it, so it can describe an earlier call.
		/// </summary>
		private static string lastCallSqlError="";
		public static string LastCallSqlError
		{
			get
			{
				return BackEnd.lastCallSqlError;
			}
		}

		/// <summary>
		/// CallSqlTemplate - overload.
		/// </summary>
		/// <param name="name">The name of the xslt without the 'Sql' prefix
		///  e.g. name = "Navigate" will call "~\resources\xslt\SqlNavigate.xsl"</param>
		/// <param name="doc">The other part of an argument 
		/// list that is passed to the xslt.</param>
		/// <param name="args">Usually null but allows the xslt to be given 
		/// some parameters</param>
		/// <returns>A bool which returns true unless the transformation or
		///  the execution of the resulting SQL fails</returns>
		public static bool CallSqlTemplate(
			string name, XmlNode doc, System.Xml.Xsl.XsltArgumentList args)
		{
			// Wraps the input node so the stylesheet runs with it as its source document.
			XmlDocumentBuilder xml= new XmlDocumentBuilder(doc);

			bool result = true;
			try
			{
				// The transform's root element is dropped, and its inner XML is sent as one SQL
				// batch on a new main-database connection.
				ExecuteSql(xml.TransformToDoc(MapResource("xslt\\Sql"+name+".xsl"), args)
					.DocumentElement.InnerXml);
			}
			catch (Exception e)
			{
				// Any exception from the transform or from executing the SQL becomes a false
				// result, and its message is kept.
				lastCallSqlError=e.Message;
				result = false;
			}
			return result;
		}

		/// <summary>
		/// CallSqlTemplate - overload.
		/// </summary>
		/// <param name="name">The name of the xslt without the 'Sql' prefix
		///  e.g. name = "Navigate" will call "~\resources\xslt\SqlNavigate.xsl"</param>
		/// <param name="xml">The other part of an argument 
		/// list that is passed to the xslt.</param>
		/// <returns>A bool which returns true unless the transformation or
		///  the execution of the resulting SQL fails</returns>
		public static bool CallSqlTemplate(
			string name, string xml)
		{	
			return CallSqlTemplate(name, xml, null);
		}

		/// <summary>
		/// CallSqlTemplate - overload.
		/// </summary>
		/// <param name="name">The name of the xslt without the 'Sql' prefix
		///  e.g. name = "Navigate" will call "~\resources\xslt\SqlNavigate.xsl"</param>
		/// <param name="xml">The other part of an argument 
		/// list that is passed to the xslt.</param>
		/// <param name="args">Usually null but allows the xslt to be given 
		/// some parameters</param>
		/// <returns>A bool which returns true unless the transformation or
		///  the execution of the resulting SQL fails</returns>
		public static bool CallSqlTemplate(string name, string xml, System.Xml.Xsl.XsltArgumentList args)
		{	
			System.Xml.XmlDocument doc= new System.Xml.XmlDocument();
			// A malformed string throws here, outside the try in the called overload, so parse
			// errors propagate instead of returning false.
			doc.LoadXml(xml);

			return CallSqlTemplate(name, doc, args);
		}
		
		public static XmlDocument GetTreePath(string type, string id)
		{
			// Holds the current {type, id} pair; the walk moves up one ancestor per pass and ends
			// when GetParent returns an empty type.
			string[] parent = new string[2];
			parent[0]=type;
			parent[1]=id;

			XmlDocumentBuilder xml;
			xml = new XmlDocumentBuilder("path");
			try
			{
				while(parent[0]!="")
				{
					xml.AddHeadElement("pathElement");
					xml.AddAttribute("type", parent[0]);
					xml.AddAttribute("id", parent[1]);
					xml.AddAttribute("name", GetItem(parent[0], parent[1]).SelectSingleNode("/*/*").Attributes["name"].Value);
					xml.EndElement();
					parent=GetParent(parent[0], parent[1]);
				}
			}
			catch
			{
				// Any failure, such as a missing name attribute or a failed lookup, replaces the
				// whole partial path with a single error element.
				xml = new XmlDocumentBuilder("path");
				xml.AddElement("pathElement");
				xml.AddAttribute("type", "net");
				xml.AddAttribute("name", "Error occurred - Reload");
			}
			return xml;
		}

		public static XmlDocument GetNewChildList(string parentType)
		{
			System.Xml.Xsl.XsltArgumentList args = new System.Xml.Xsl.XsltArgumentList();
			
			// The parent type reaches createnewmenublock.xsl as its context parameter, and the
			// stylesheet is run against the hierarchy document.
			args.AddParam("context", "", parentType);
			return Hierarchy.TransformToDoc(MapResource("xslt\\createnewmenublock.xsl"), args);
		}

		public static XmlDocument GetItem(string type, string id)
		{
			return GetItem(type,id,"");
		}

		public static XmlDocument GetItem(string type, string id, string context)
		{
			XmlDocumentBuilder xml = new XmlDocumentBuilder();
 
			// The type is matched without regard to case.
			switch(type.ToLower())
			{
				case "card":
				{
					CreateDataFromHierarchy(xml, type, id, context);
					// The card element's classname attribute, defaulting to "none", picks the
					// table "card-<classname>" whose row is read for this id.
					string classname=XmlAttributeConverter.ToString(xml.Select("//card"), "classname","none");
					// Brackets in the class name and quotes in the id are doubled, so an id of a'b
					// becomes 'a''b' in the query.
					XmlSqlDocument dataxml = new XmlSqlDocument(NewSqlCommand(
						"select * from [card-"+SqlName(classname)+"] where id='"+SqlText(id)+"' for xml raw"));
					xml.ImportAttributes(dataxml.SelectSingleNode("//row"));
					break;
				}
				default:
				{
					CreateDataFromHierarchy(xml, type, id, context);
					//Let's just make sure the data was loaded
					xml.Select("//"+type);
					// The type attribute goes onto whatever element the preceding Select leaves
					// current.
					xml.AddAttribute("type", type);
					break;
				}
			} 
			return xml;
		}

		public static Guid OtherCard(Guid Card)
		{
			// The guid is quoted into a stored-procedure call, and a null scalar result (no row)
			// maps to Guid.Empty.
			object otherid = Execute(
				"[Tellera-other-card] '"+Card.ToString()+"'");
			if(otherid != null)
				return (Guid)otherid;
			return System.Guid.Empty;
		}

		public static string GetElementName(string type, string Default)
		{
			// Reads the name attribute of the hierarchy node whose type matches, and returns
			// Default when it is absent. Each call reloads the hierarchy file.
			return XmlAttributeConverter.ToString(
				Hierarchy.Select("//node [@type='"+type+"']"),
				"name", Default);
		}

		public static string GetElementName(string type)
		{
			return GetElementName(type, type);
		}

		public static string GetElementButtonName(string type, string Default)
		{
			// When no default is given, the element's name, or failing that the type itself, is
			// used if no button-name attribute exists.
			if(Default == null)
				Default=GetElementName(type);

			return XmlAttributeConverter.ToString(
				Hierarchy.Select("//node [@type='"+type+"']"),
				"button-name", Default);
		}

		public static string GetElementButtonName(string type)
		{
			return GetElementButtonName(type, null);
		}

		public static void StartButtonElement(XmlDocumentBuilder xml,
			string type, string name, string tabName)
		{
			xml.AddElement(type);
			xml.AddAttribute("name", name);
			xml.AddAttribute("tab-name", tabName);
		}

		public static void StartButtonElement(
			XmlDocumentBuilder xml, string type, string Default)
		{
			// With no entity-class row for this code, Default serves as both name and tab-name;
			// otherwise the first row supplies code, name and tab-name.
			DataTable tab = GetTable(
				"select * from [entity-class] where code='"+SqlText(type)+"'");
			if(tab.Rows.Count < 1)
				StartButtonElement(xml, type, Default, Default);
			else
				StartButtonElement(xml, tab.Rows[0]);
		}

		public static void StartButtonElement(XmlDocumentBuilder xml, DataRow row)
		{
			StartButtonElement(xml,
				row["code"].ToString(),
				row["name"].ToString(),
				row["tab-name"].ToString());
		}

		public static void CreateDataFromHierarchy(XmlDocumentBuilder xml,
			string nodetype, string nodedata, string context)
		{
			CreateDataFromHierarchy(xml, nodetype, nodedata, context, null);
		}

		/// <summary>
		/// Runs the hierarchy data transform with nodetype, nodedata, context and an optional
		/// hijacker parameter. Each child of the result root is imported: sql children are run as
		/// queries and their results imported, while other children are copied as they are.
		/// </summary>
		public static void CreateDataFromHierarchy(XmlDocumentBuilder xml,
			string nodetype, string nodedata, string context, string hijacker)
		{
			bool hadContext=false;
			// Empty and "new" contexts add no wrapper element, but they are still passed to the
			// transform.
			if(context != "" && context != "new")
			{
				xml.AddElement(context);
				hadContext=true;
			}

			System.Xml.Xsl.XsltArgumentList args =
				new System.Xml.Xsl.XsltArgumentList();
			args.AddParam("nodetype","",nodetype);
			args.AddParam("nodedata","",nodedata);
			args.AddParam("context","",context);
			if(hijacker != null)
				args.AddParam("hijacker", "", hijacker);

			XmlDocument datatransform =
				HierarchyNode.PerformDataTransform(args);

			foreach(XmlNode child in datatransform.DocumentElement.ChildNodes)
			{
				if(child.LocalName=="sql")
					xml.ImportInner(new XmlSqlDocument(NewSqlCommand(child.InnerText)));
				else
					xml.ImportInner(child);
			}
			// The wrapper is closed only if it was opened, which keeps the builder's nesting
			// balanced.
			if(hadContext)
				xml.EndElement();
		}

		public static XmlDocument GetDetails(string context, string action, string nodetype, string nodedata)
		{
			return GetDetails(context, action, nodetype, nodedata, null);
		}

		public static XmlDocument GetDetails(string context, string action, string nodetype, string nodedata, string hijacker)
		{
			// A null or empty context becomes "root", which names the document's root element.
			if(context==null || context=="")
				context="root";
			XmlDocumentBuilder xml = new XmlDocumentBuilder(context);
			xml.AddAttribute("type", nodetype);
			xml.AddAttribute("action", action);
			xml.AddAttribute("builder", "true");
			
			// Copies the fixed attributes of the type's hierarchy element, not the derived data,
			// onto the root.
			XmlNode elementNode = HierarchyNode.GetElement(nodetype).Xml;
			
			//Import fixed attributes from Node Element (not Derived Data Element)
			xml.ImportAttributes(elementNode);

			XmlDocument itemdoc;
			// For "new", the action is passed as GetItem's context, so the transform sees "new"
			// but no wrapper element is added.
			if(action=="new")
				itemdoc = GetItem(nodetype, nodedata, action);
			else 
				itemdoc = GetItem(nodetype, nodedata);
			xml.ImportChild(itemdoc.SelectSingleNode("root/*"), true,true);

			// Children are skipped for the template item and for new items; in tree context they
			// are also skipped for types marked treeleaf, and otherwise they are gathered under a
			// "children" element.
			if(nodedata!=Template.Id && action != "new")
			{
				//Number of Children - but for a tree item check whether it is a leaf
				if(context!="tree" || !XmlAttributeConverter.ToBoolean(elementNode,"treeleaf"))
					CreateDataFromHierarchy(xml, nodetype, nodedata, "children", hijacker);
			}

			//Now add anchors xml
			XmlDocument anchors = new XmlDocument(); 
			// Eight fixed anchor entries, named anchor_2 to anchor_9, each carrying a lower-case
			// and an upper-case group of letters.
			anchors.LoadXml(
				"\r\n\t\t\t\t<anchors>"+
			 	"\r\n\t\t\t\t\t<a lower='abc' upper='ABC' name='anchor_2'/>"+
				"\r\n\t\t\t\t\t<a lower='def' upper='DEF' name='anchor_3'/>"+
				"\r\n\t\t\t\t\t<a lower='ghi' upper='GHI' name='anchor_4'/>"+
				"\r\n\t\t\t\t\t<a lower='jkl' upper='JKL' name='anchor_5'/>"+
				"\r\n\t\t\t\t\t<a lower='mno' upper='MNO' name='anchor_6'/>"+
				"\r\n\t\t\t\t\t<a lower='pqrs' upper='PQRS' name='anchor_7'/>"+
				"\r\n\t\t\t\t\t<a lower='tuv' upper='TUV' name='anchor_8'/>"+
				"\r\n\t\t\t\t\t<a lower='wxyz' upper='WXYZ' name='anchor_9'/>"+
				"\r\n\t\t\t\t</anchors>\r\n\t\t\t\t");
			xml.EndElement(); //predicted ending for context element
			
			xml.ImportChild(anchors.SelectSingleNode("//anchors"));
			
			return xml;
		}

		private static Tellera.Common.Hierarchy.Hierarchy _hierarchy;
		/// <summary>
		/// Every read reloads the hierarchy file from disk and rebuilds _hierarchy, so
		/// HierarchyNode always reflects the latest read. When derivative hierarchies are enabled,
		/// "&lt;Derivative&gt;hierarchy.xml" is tried first; any failure there, including
		/// configuration not yet loaded, falls back to hierarchy.xml.
		/// </summary>
		public static XmlDocumentBuilder Hierarchy
		{
			get
			{
				_hierarchyXml = new XmlDocumentBuilder();
				try
				{
					if(Configuration.DerivativeHierarchy)
						_hierarchyXml.Load(MapResource("hierarchy\\"+Configuration.Derivative+"hierarchy.xml"));
					else
						_hierarchyXml.Load(MapResource("hierarchy\\hierarchy.xml"));
				}
				catch
				{
					_hierarchyXml.Load(MapResource("hierarchy\\hierarchy.xml"));
				}

				_hierarchyXml.Select("/*");
							
				_hierarchy = new Tellera.Common.Hierarchy.Hierarchy(_hierarchyXml);

				return _hierarchyXml;
			}
		}

		static XmlDocumentBuilder _hierarchyXml = null;
		
		public static Tellera.Common.Hierarchy.Hierarchy HierarchyNode
		{
			get
			{
				// If the hierarchy has never been read, reading Hierarchy (and printing it) builds
				// _hierarchy before it is returned.
				if(_hierarchy == null) System.Console.WriteLine(Hierarchy.ToString());
				return _hierarchy;
			}
		}

		public static string GetParentType(string type)
		{
			string retval = null;

			XmlDocument doc = Hierarchy;

			XmlElement el = (XmlElement)doc.SelectSingleNode(
				"//child [@type='"+type+"']");
			XmlElement typeElement = (XmlElement)doc.SelectSingleNode(
				"//hierarchy/* [@type='"+type+"']");

			// A child element with this type takes precedence over the top-level hierarchy
			// element; the result is null when neither exists or neither has a parent attribute.
			if(el == null)
				el = typeElement;
			if(el != null && el.Attributes["parent"] != null)
				retval = el.Attributes["parent"].Value;

			return retval;
		}

		//Returns the parent's type and id pair
		public static string[] GetParent(string type, string id)
		{
			string result = null;
			string[] twoply = new string[2];
			twoply[0]="";
			twoply[1]=id;

			XmlDocument doc = Hierarchy;

			XmlElement el = (XmlElement)doc.SelectSingleNode(
				"//child [@type='"+type+"']");
			XmlElement typeElement = (XmlElement)doc.SelectSingleNode(
				"//hierarchy/* [@type='"+type+"']");



			// A type with no child entry is a root, and the empty type ends the walk in
			// GetTreePath.
			if(el == null)
				return twoply; //parent type = twoply[0] = nothing
			
			result = XmlAttributeConverter.ToString(el.ParentNode, "type", "");
			string parentagecolumn = XmlAttributeConverter.ToString(el,"parent");
			string table = XmlAttributeConverter.ToString(typeElement,"table");
			// The parentage column defaults to the parent type, and the table defaults to the
			// item's type.
			if(parentagecolumn == null)
				parentagecolumn = result;
			if(table == null)
				table = type;

			XmlSqlDocument xml;
			try
			{

				xml = new XmlSqlDocument(
					NewSqlCommand("select ["+SqlName(parentagecolumn)+"_id] from ["+
					SqlName(table)+"] where id='"+SqlText(id)+"'")
					, "root" , true);
			}
			catch
			{
				//When the item is owned by temporary stuff - e.g. a file in an examlet
				//that is already examined - we probably haven't tied the items up
				twoply[1]="";
				// A failed query returns an empty type and an empty id, which also ends the walk.
				return twoply;
			}
			// When a value comes back, the document's whole text, upper-cased, becomes the parent
			// id. With no value and parentage "none" the id is emptied; otherwise the item's own
			// id stays in place.
			if(xml.SelectSingleNode("/*").ChildNodes.Count != 0)
				twoply[1]=xml.SelectSingleNode("/").InnerText.ToUpper();
			else if(parentagecolumn=="none")
				twoply[1]="";
			twoply[0]=result;
			return twoply;
		}

		private static string SqlText(string value)
		{
			// Doubles single quotes for SQL string literals, so O'Neil becomes O''Neil; null stays
			// null.
			return value == null ? null : value.Replace("'", "''");
		}

		private static string SqlName(string value)
		{
			// Doubles closing brackets so that a value placed inside [...] remains one identifier.
			return value == null ? null : value.Replace("]", "]]");
		}

		/// <summary>
		/// The connection is returned unopened, so the caller must open and close it. The checker
		/// runs first and may throw to refuse access.
		/// </summary>
		public static SqlCommand NewSqlCommand(string statement)
		{
			if(databaseIsSafeChecker != null)
				databaseIsSafeChecker();
			System.Data.SqlClient.SqlConnection thisConnection = new System.Data.SqlClient.SqlConnection(Configuration.DatabaseConnection);
			return new SqlCommand(statement, thisConnection);
			
		}
		private static SqlConnection logConnection=null;
		public static SqlCommand newLogSqlCommand(string statement)
		{
			if(databaseIsSafeChecker != null)
				databaseIsSafeChecker();
			// Each call replaces the shared static connection and returns a command whose
			// connection is already open.
			logConnection=new SqlConnection(Configuration.LogDBConnection);
			if(logConnection.State != ConnectionState.Open)
				logConnection.Open();
			return new SqlCommand(statement, logConnection);
		}

		public static SqlCommand newRecorderSqlCommand(string statement)
		{
			if(databaseIsSafeChecker != null)
				databaseIsSafeChecker();
			System.Data.SqlClient.SqlConnection thisConnection = new System.Data.SqlClient.SqlConnection(Configuration.RecorderDBConnection);
			// The connection is opened here, and the callers close it in their finally blocks.
			thisConnection.Open();
			return new SqlCommand(statement, thisConnection);

		}
		public static void ExecuteSql(string statement)
		{
			SqlCommand thisCommand = NewSqlCommand(statement);
			thisCommand.Connection.Open();
			try
			{
				thisCommand.ExecuteNonQuery();
			}
			finally
			{
				// Closing in finally releases the connection even when the statement throws.
				thisCommand.Connection.Close();
			}
		}

		public static void ExecuteRecorderSql(string statement)
		{ 
			SqlCommand thisCommand = newRecorderSqlCommand(statement);
			try
			{
				thisCommand.ExecuteNonQuery();
			}
			finally
			{
				thisCommand.Connection.Close();
			}
		}

		/// <summary>
		/// Failures in creating, opening or executing are logged and returned as false rather than
		/// thrown.
		/// </summary>
		public static bool ExecuteQuietly(string statement)
		{
			try
			{
				SqlCommand thisCommand = NewSqlCommand(statement);
				thisCommand.Connection.Open();
				try
				{
					thisCommand.ExecuteNonQuery();
				}
				finally
				{
					thisCommand.Connection.Close();
				}
				return true;
			}
			catch (Exception e)
			{
				if (Log.IsErrorEnabled) Log.Error("Exception in ExecuteQuietly", e);
			}
			return false;
		}
		public static object ExecuteRecorder(string statement)
		{
			SqlCommand thisCommand = newRecorderSqlCommand(statement);
			try
			{
				return thisCommand.ExecuteScalar();
			}
			finally
			{
				thisCommand.Connection.Close();
			}
		}

		public static bool ExecuteRecorderQuietly(string statement)
		{
			try
			{
				ExecuteRecorderSql(statement);
				return true;
			}
			catch
			{
			}
			// Recorder failures are swallowed without logging and reported only as false.
			return false;
		}
		
		public static object Execute(string statement)
		{
			SqlCommand thisCommand = NewSqlCommand(statement);
			thisCommand.Connection.Open();
			try
			{
				// Returns the first column of the first row, or null when there are no rows.
				return thisCommand.ExecuteScalar();
			}
			finally
			{
				thisCommand.Connection.Close();
			}
		}

		public static object ExecuteLog(string statement)
		{
			SqlCommand thisCommand = newLogSqlCommand(statement);
			// newLogSqlCommand already opened the connection, so this branch normally does
			// nothing.
			if(thisCommand.Connection.State != ConnectionState.Open)
				thisCommand.Connection.Open();
			try
			{
				return thisCommand.ExecuteScalar();
			}
			finally
			{
				thisCommand.Connection.Close();
			}
		}

		private static int queryNumbers=0;

		public static DataTable GetTable(string sql)
		{
			// The sequence number links each query's start and finish debug lines.
			int queryNumber=queryNumbers++;
			if(Log.IsDebugEnabled) Log.Debug("Start Query ["+queryNumber+"] \""+sql+"\"");	
			DataSet ds = new DataSet();
			SqlCommand myCommand = NewSqlCommand(sql);
			
			SqlDataAdapter da = new SqlDataAdapter(myCommand);
			// Fill opens and closes a closed connection by itself. Only the first result table is
			// returned, so for a batch with several results the later ones are dropped.
			da.Fill(ds);
			myCommand.Connection.Close();
			if(Log.IsDebugEnabled) Log.Debug("Finished Query ["+queryNumber+"]");	
			return ds.Tables[0];
		}
		public static DataTable GetLogTable(string sql)
		{
			SqlConnection thisConnection = new System.Data.SqlClient.SqlConnection(Configuration.LogDBConnection);
			thisConnection.Open();
			SqlCommand myCommand = new SqlCommand(sql, thisConnection);
			
			SqlDataAdapter da = new SqlDataAdapter(myCommand);
			DataSet ds = new DataSet();
			try
			{
				da.Fill(ds);
			}
			finally
			{
				thisConnection.Close();
			}
			return ds.Tables[0];
		}

		/// <summary>
		/// Channel registration uses port 0 and needs no configuration; Configuration stays null
		/// until the last line, so other calls that read it must wait until Start returns.
		/// </summary>
		public static void Start()
		{
			RegisterClientRemotingChannel();
			Tellera.Core.Logging.Start(MapResource("log4net.config"));
			if(Log.IsInfoEnabled) Log.Info("Configuring lifetime services");
			// 365 × 15 = 5475 days, applied both as the initial lease and as the renewal on each
			// call.
			TimeSpan span=TimeSpan.FromDays(365*15);
			System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseTime=span;
			System.Runtime.Remoting.Lifetime.LifetimeServices.RenewOnCallTime=span;
			if(Log.IsInfoEnabled) Log.Info("Found resources - '"+ResourcesFolder);
			config=MiddlewareConfiguration.ReadFromFile(MapResource("app.config"));
		}

		private static MiddlewareConfiguration config=null;

		public static MiddlewareConfiguration Configuration
		{
			get { return config; }
		}

		public static void LogError(string message)
		{
			System.Console.WriteLine("1");
			LogError(new Exception(message));
		}

		public static void LogError(Exception e)
		{
			System.Console.WriteLine("2");
			if(Log.IsErrorEnabled) Log.Error("Exception",e);
			return;
		}

		public static void LogError(string message, string stack)
		{
			try
			{
				// The message is logged first; an exception in the steps after it is written to
				// the console rather than rethrown.
				if(Log.IsErrorEnabled) Log.Error(message+" - Stack:\n"+stack);
				// A one-character string holding a double quote, so every single quote becomes a
				// double quote.
				string quote='"'+"";
				message=message.Replace("'",quote);
				stack="'"+stack.Replace("'",quote)+"'";
				// The result is cut to 250 characters, including the "<Truncated> " prefix.
				if(message.Length>250)
					message=("<Truncated> "+message).Substring(0,250);
			}
			catch(Exception e)
			{
				System.Console.WriteLine("3");
				System.Console.WriteLine(e.ToString());
			}
		}

		public static string FindResources()
		{
			return FindResources("*");
		}

		/// <summary>
		/// Starting at the binaries folder, each folder checks for a subfolder matching name+".res"
		/// ("*" accepts any), then moves to its parent. The first match in GetDirectories order
		/// wins; if none is found before the loop ends, it throws.
		/// </summary>
		public static string FindResources(string name)
		{
			DirectoryInfo cwd = new System.IO.DirectoryInfo(BinariesPath);
			while(cwd.Parent!=null)
			{
				DirectoryInfo[] matches = cwd.GetDirectories(name+".res");
				if(matches.Length > 0)
					return matches[0].FullName;
				cwd=cwd.Parent;
			}
			throw new Exception("Resources directory missing");
		}
		

		public static string BinariesPath
		{
			get
			{
				return System.AppDomain.CurrentDomain.BaseDirectory;
			}
		}

		protected static ICoreServer CoreServer
		{
			get
			{
				// The server comes from configuration; the as-cast yields null when the object is
				// not an ICoreServer.
				return Configuration.GetServer(typeof(ICoreServer)) as ICoreServer;
			}
		}

		public static void InformServiceOfDownload(Tellera.Core.ModelKey key)
		{
			InformServiceOfDownload(key, false);
		}

		public static void InformServiceOfDownload(Tellera.Core.ModelKey key, bool triggerOnNextReset)
		{
			CoreServer.InformServiceOfDownload(key, triggerOnNextReset);
		}
		
		public static void RegisterWebRoot(string root)
		{
			_webRoot = root;
		}

		static string _webRoot = null;

		public static string WebRoot
		{
			get 
			{
				return _webRoot;
			}
		}
		
		public static SqlConnection GetLogDatabaseConnection()
		{
			if(databaseIsSafeChecker != null)
				databaseIsSafeChecker();
			return new SqlConnection(Configuration.LogDBConnection);
		}
		
		public static void RegisterClientRemotingChannel()
		{
			// Port 0 lets the system pick a free port, so a client never competes with the
			// server's configured port.
			RegisterRemotingChannel(0);
		}

		public static void RegisterServerRemotingChannel()
		{
			RegisterRemotingChannel(Configuration.RemotingPort);
		}

		protected static void RegisterRemotingChannel(uint port)
		{
			BinaryServerFormatterSinkProvider binaryServerSinkProvider =
				new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
			//Deserialize only the types that remoting calls need, not any type a peer names
			binaryServerSinkProvider.TypeFilterLevel =  TypeFilterLevel.Low;
			System.Collections.Hashtable chanProps = new System.Collections.Hashtable();
			chanProps.Add("port", port);
			TcpChannel channel =
				new TcpChannel(
					chanProps,
					null,
					binaryServerSinkProvider);
			// A channel already registered under the same name is removed first, because
			// registering a duplicate name throws.
			IChannel[] channels = ChannelServices.RegisteredChannels;
			foreach(IChannel regcdChannel in channels)
				if(regcdChannel.ChannelName == channel.ChannelName)
			{
				Log.Info("Unregistering channel '"+regcdChannel.ChannelName+"' ("
					+regcdChannel.ToString()+
					") in favour of ours ("+
					channel.ToString()+")");
				ChannelServices.UnregisterChannel(regcdChannel);
			}
			ChannelServices.RegisterChannel(channel);
		}

		/// <summary>
		/// An optional hook that runs before a main, log or recorder command or connection is
		/// created; when it is null, no check runs.
		/// </summary>
		public static IsSafeChecker databaseIsSafeChecker=null;

			private static readonly ILog Log = new LoggerForThisClass();

	}
}
