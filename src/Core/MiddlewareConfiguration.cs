/*
 * Loads an XML configuration file into a process-wide object whose properties hold remoting,
 * derivative, download, Flash, messaging, service, security and database settings. ReadFromFile
 * builds a new instance and replaces the static Instance. The constructor finds the configuration
 * root, runs a loader on each tellera subsection, then reads databases. Each setting starts from a
 * field default and keeps it when its section or attribute is missing or reading throws, because
 * each loader catches and logs its own exceptions; only a missing databases section aborts
 * construction. Remoting servers read here are later published by StartRemotingServers and located
 * by type through GetServer.
 */
namespace Tellera.Core
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Xml;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Proxies;
    using Tellera.Common;

    /// <summary>
    /// A "close" representation of the importantant parts of the configuration file (which is XML, which I despise)
    /// in a fast, friendly CLR object... for the lazy...  </summary>
    [Serializable]
    public class MiddlewareConfiguration : LoggedClass
    {
        /// <summary>
        /// Null until ReadFromFile succeeds; each later call replaces it, and a call whose
        /// constructor throws leaves the previous instance in place.
        /// </summary>
        public static MiddlewareConfiguration Instance { get { return _instance; } }
        public static MiddlewareConfiguration ReadFromFile( string filePath )
        {
            _instance = new MiddlewareConfiguration(filePath );
            return _instance;
        }
        #region CONSTRUCTION
        private static MiddlewareConfiguration _instance;
        /// <summary>
        /// Load throws on a missing or malformed file. Each tellera subsection is optional and keeps
        /// its defaults when absent or unreadable; the databases section is mandatory.
        /// </summary>
        private MiddlewareConfiguration( string filePath )
        {
            XmlDocument document = new XmlDocument();
            document.Load( filePath );

            // SelectSingleNode on the document matches only a root element named configuration;
            // any other root leaves _config null, so every section reads as missing and the
            // databases check throws.
            _config = GetSection( document, "configuration" );

            // GetConfig reads a direct child of _config, so the tellera element must sit directly
            // under the root.
            XmlNode telleraSection = GetConfig( "tellera" );
            if( telleraSection != null )
            {
                // Each loader logs and skips a null section, so an absent subsection just keeps
                // its defaults.
                LoadDerivativeConfig( GetSection( telleraSection, "derivative" ) );
                LoadDownloadConfig( GetSection( telleraSection, "download" ) );            
                LoadFlashConfig( GetSection( telleraSection, "flash" ) );                       
                LoadMessagingConfig( GetSection( telleraSection, "messaging" ) );
                LoadServiceConfig( GetSection( telleraSection, "service" ) );
                LoadRemotingConfig( GetSection( telleraSection, "remoting" ) );     
                LoadSecurityConfig( GetSection( telleraSection, "security" ) );                
            }
            else if( Log.IsInfoEnabled ) Log.Info( "No Tellera Configuration section" );
            // Read even without an tellera section, and throws if the databases section is missing, so
            // the constructor fails.
            LoadDatabaseConfig( GetConfig( "databases" ) );
        }
        /// <summary>
        /// Returns a direct child of the configuration root by tag name, or null when absent; the
        /// tag is an XPath expression, so it is matched case-sensitively.
        /// </summary>
        public XmlNode GetConfig( string type ) { return GetSection( _config, type ); }
        #endregion
        #region XML READING HELPERS
        /// <summary>
        /// Tolerates a null parent so missing sections chain through: GetSection(null, x) is null.
        /// </summary>
        private static XmlNode GetSection( XmlNode section, string tag )
        {
            if( section == null ) return null;
            return section.SelectSingleNode( tag );
        }
        private static string GetAttribute( XmlAttributeCollection a, string key ) { return GetAttribute( a, key, null ); }
        /// <summary>
        /// Falls back to defaultValue.ToString() when the attribute is missing, so numeric and
        /// boolean defaults come back as text for the caller's Convert call; a missing port with
        /// default 32469 returns "32469". A null collection makes a[key] throw, which the catch
        /// turns into the same default.
        /// </summary>
        private static string GetAttribute( XmlAttributeCollection a, string key, object defaultValue ) { try { return ( a[ key ] == null ) ? ( defaultValue == null ? null : defaultValue.ToString() ) : a[ key ].Value; } catch { return defaultValue == null ? null : defaultValue.ToString();}}
        #endregion

        #region SERVER DISCOVERY
        public uint RemotingPort { get { return _remotingPort; } }

        /// <summary>
        /// Marshal all the servers for remoting
        /// </summary>
        public void StartRemotingServers()
        {
            if( Log.IsInfoEnabled ) Log.Info( "Starting remoting servers" );
            // Each server's object is created on first access to Server and published under its
            // Name as the object URI; a failure for one server is logged and the rest are still
            // published.
            foreach( RemotingServer server in _remotingServers )
            {
                try
                {
                    MarshalByRefObject serverObject = server.Server;
                    RemotingServices.Marshal( serverObject, server.Name  );
                    if( Log.IsInfoEnabled ) Log.Info( "Marshalled " + serverObject.GetType().ToString() + " as " + server.Url  );
                }
                catch( Exception e )
                {
                    if( Log.IsErrorEnabled ) Log.Error( "Exception", e );
                }
            }
            if( Log.IsInfoEnabled ) Log.Info( "Started remoting servers" );
        }

        /// <summary>
        /// Discover type for for a particularly implemented interface
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public object GetServer( Type type )
        {
            // Keys are exact Type objects registered by LoadRemotingConfig, either the server's
            // own type or a type named in an implements element; an unregistered type returns
            // null. Activator.GetObject only builds a proxy for the URL and contacts the server on
            // first call.
            RemotingServer server = _implementsTable[ type ] as RemotingServer;
            if( server != null ) return Activator.GetObject( type, server.Url );
            else return null;
        }

        /// <summary>
        /// Loads the information about remoting servers.
        /// </summary>
        /// <param name="remotingSection"></param>
        private void LoadRemotingConfig( XmlNode remotingSection )
        {
            if( remotingSection != null )
            {
                if( Log.IsInfoEnabled ) Log.Info( "Reading Remoting Configuration" );
                try
                {
                    // Read before the servers so that it becomes their default port. The field is
                    // uint but ToUInt16 limits it to 0 through 65535; a larger value throws and
                    // the catch below abandons the rest of the section.
                    _remotingPort = Convert.ToUInt16( GetAttribute( remotingSection.Attributes, "port", _remotingPort ) );
                    foreach( XmlNode node in remotingSection.ChildNodes )
                    {
                        // Element names match case-insensitively; other elements and non-element
                        // nodes are ignored.
                        if( node.NodeType == XmlNodeType.Element && node.Name.ToLower() == "server" )
                        {
                            // A server without a type attribute is skipped.
                            string type = GetAttribute( node.Attributes, "type" );
                            // Missing protocol and host default to tcp and localhost, and a
                            // missing port takes RemotingPort as read above.
                            string protocol = GetAttribute( node.Attributes, "protocol", "tcp" );
                            string host = GetAttribute( node.Attributes, "host", "localhost" );
                            ushort port = Convert.ToUInt16( GetAttribute( node.Attributes, "port", RemotingPort ) );
                            string name = GetAttribute( node.Attributes, "name", type == null ? null : type.Split(',')[0] ); // hack the type if no name
                            RemotingServer server = type == null ? null : new RemotingServer( type, protocol, host, port, name );
                            if( Log.IsInfoEnabled ) Log.Info( "Read remote server configuration for type " + type + ", name " + name );
                            if( server != null )
                            {
                                // Added before its types are registered, so a later failure in
                                // this server's implements list still leaves it to be published.
                                _remotingServers.Add( server );
                                // increased reliability by searching for own type first but might break on orthagonal names in an xml tellera configuration file
                                bool selfRegistered = false;
                                ArrayList registeredTypes = new ArrayList();
                                // Type.GetType returns null when the type or its assembly can't be
                                // reached, leaving the server reachable only through interfaces
                                // listed below.
                                Type anyType = Type.GetType( type );
                                if( anyType != null )
                                {
                                    // Hashtable.Add throws on a type already registered by any
                                    // server, which ends reading of the whole section; each type
                                    // maps to one server only.
                                    _implementsTable.Add( anyType, server );
                                    selfRegistered = true;
                                    if( Log.IsInfoEnabled ) Log.Info( "Server can implement itself (assembly is reachable)" );
                                }
                                foreach( XmlNode implementedInterfaceNode in node.ChildNodes )
                                    if( implementedInterfaceNode.NodeType == XmlNodeType.Element && implementedInterfaceNode.Name.ToLower() == "implements" )
                                    {
                                        string implementedInterface = GetAttribute( implementedInterfaceNode.Attributes, "type" );
                                        if( implementedInterface != null )
                                        {
                                            // An implements type that can't be resolved is logged
                                            // and skipped, and the server stays registered under
                                            // its other types.
                                            Type interfaceType = Type.GetType( implementedInterface );
                                            if( interfaceType != null )
                                            {
                                                _implementsTable.Add( interfaceType, server );
                                                registeredTypes.Add( interfaceType );
                                            }
                                            else if( Log.IsWarnEnabled ) Log.Warn( "Problem creating type '" + implementedInterface + "'while reading remoting config " );
                                        }
                                        else if( Log.IsDebugEnabled ) Log.Debug( "Implements Type was null reading remoting configuration" );
                                    }
                                // The else pairs with the inner count test, so nothing is logged
                                // when the server registered as its own type; otherwise the
                                // warning lists the interfaces through which it can still be
                                // found.
                                if( !selfRegistered && Log.IsWarnEnabled )
                                if( registeredTypes.Count < 1 ) Log.Warn( "Problem registering remote type implementation '" + type + "' as itself and no interfaces registered.\nThe type '" + type+ "' will not be accessible from this domain (" + AppDomain.CurrentDomain.FriendlyName + " running in " + AppDomain.CurrentDomain.BaseDirectory + ")" );
                                else
                                {
                                    string registeredInterfaces = "";
                                    foreach( Type descendent in registeredTypes ) registeredInterfaces += "\n\t" + descendent.FullName;
                                    Log.Warn( "Problem registering remote type implementation '" + type + "' as itself - must be 'very' remote or missing\nThe type '" + type+ "' will not be accessible from this domain (" + AppDomain.CurrentDomain.FriendlyName + " running in " + AppDomain.CurrentDomain.BaseDirectory + ") directly - only via the following shared interfaces:" + registeredInterfaces );
                                }

                            }
                            else if( Log.IsDebugEnabled ) Log.Debug( "Server Type was null reading remoting configuration" );
                        }
                    }
                }
                catch( Exception e )
                {
                    // Servers and types registered before the exception are kept.
                    if( Log.IsWarnEnabled ) Log.Warn( "Failed to read Remoting settings", e );
                }
            }
            else if( Log.IsInfoEnabled ) Log.Info( "No Remoting configuration section" );
        }
        /// <summary>
        /// Shared default for the section and for every server lacking a port attribute.
        /// </summary>
        private uint _remotingPort = 32469;
        /// <summary>
        /// Servers in file order for StartRemotingServers, and the Type-to-server map used by
        /// GetServer.
        /// </summary>
        private ArrayList _remotingServers = new ArrayList();
        private Hashtable _implementsTable = new Hashtable();
        #endregion

        #region DERIVATIVES
        public ExtraFormat Derivative { get { return _derivative; } }
        public bool DerivativeHierarchy { get { return _useDerivativeInHierarchy; } }


        /// <summary>
        /// Loads the information about which derivative should be used.
        /// </summary>
        /// <param name="derivativeSection"></param>
        private void LoadDerivativeConfig( XmlNode derivativeSection )
        {
            if( derivativeSection != null )
            { 
                if( Log.IsInfoEnabled ) Log.Info( "Reading Derivative Configuration" );               
                try
                {
                    // Parsed before the enum, so with useForHierarchy="false" and unknown text,
                    // DerivativeHierarchy becomes false while Derivative keeps GSOC.
                    _useDerivativeInHierarchy = Convert.ToBoolean( GetAttribute( derivativeSection.Attributes, "useForHierarchy", _useDerivativeInHierarchy ) );
                    // The element's inner text names the ExtraFormat member, matched
                    // case-insensitively.
                    _derivative = (ExtraFormat) Enum.Parse( typeof(ExtraFormat ), derivativeSection.InnerText, true );
                }
                catch( Exception e )
                {
                    if( Log.IsWarnEnabled ) Log.Warn( "Failed to read derivative settings", e );
                }
            }
            else if( Log.IsInfoEnabled ) Log.Info( "No Derivative configuration section" );
        }

        private ExtraFormat _derivative = ExtraFormat.GSOC;
        private bool _useDerivativeInHierarchy = true;
        #endregion

        #region STARTUP
        public bool HaltOnErrors { get { return _haltOnErrors; } }

        /// <summary>
        /// Loads the information about how downloads should be handled.
        /// </summary>
        /// <param name="downloadSection"></param>
        private void LoadDownloadConfig( XmlNode downloadSection )
        {
            if( downloadSection != null )
            { 
                if( Log.IsInfoEnabled ) Log.Info( "Reading Download Configuration" );               
                try
                {
                    // Only "true" or "false" in any case parse; anything else throws and keeps the
                    // default true.
                    _haltOnErrors = Convert.ToBoolean( GetAttribute( downloadSection.Attributes, "haltOnErrors", _haltOnErrors ) );
                }
                catch( Exception e )
                {
                    if( Log.IsWarnEnabled ) Log.Warn( "Failed to read download settings", e );
                }
            }
            else if( Log.IsInfoEnabled ) Log.Info( "No Download configuration section" );
        }
        private bool _haltOnErrors = true;
        #endregion
        #region SECURITY
        public bool GiveAllRoles { get { return _giveAllRoles; } }
        public bool BypassLoopSecurity { get { return _bypassLoopSecurity; } }
        public bool CaseSensitive { get { return _caseSensitive; } }

        /// <summary>
        /// Loads the information about which security should be used.
        /// </summary>
        /// <param name="downloadSection"></param>
        private void LoadSecurityConfig( XmlNode downloadSection )
        {
            if( downloadSection != null )
            { 
                if( Log.IsInfoEnabled ) Log.Info( "Reading Security Configuration" );               
                try
                {
                    // Read in order inside one try, so an invalid bypassLoopSecurity keeps the
                    // giveAllRoles already read but leaves itself and caseSensitive at their
                    // defaults.
                    _giveAllRoles = Convert.ToBoolean( GetAttribute( downloadSection.Attributes, "giveAllRoles", _giveAllRoles ) );
                    _bypassLoopSecurity = Convert.ToBoolean( GetAttribute( downloadSection.Attributes, "bypassLoopSecurity", _bypassLoopSecurity ) );
                    _caseSensitive = Convert.ToBoolean( GetAttribute( downloadSection.Attributes, "caseSensitive", _caseSensitive ) );
                }
                catch( Exception e )
                {
                    if( Log.IsWarnEnabled ) Log.Warn( "Failed to read security settings", e );
                }
            }
            else if( Log.IsInfoEnabled ) Log.Info( "No Security configuration section" );
        }
        /// <summary>
        /// All three security flags stay off when the section or an attribute is missing.
        /// </summary>
        private bool _giveAllRoles = false;
        private bool _bypassLoopSecurity = false;
        private bool _caseSensitive = false;
        #endregion
        #region FLASH RELATED
        public ushort FlashTreePort { get { return _flashTreePort; } }
        public ushort FlashRealtimePort { get { return _flashRealtimePort; } }
        public ushort FlashDownloadPort { get { return _flashDownloadPort; } }

        /// <summary>
        /// Loads the information about which Flash ports should be used.
        /// </summary>
        /// <param name="flashSection"></param>
        private void LoadFlashConfig( XmlNode flashSection )
        {
            if( flashSection != null )
            { 
                if( Log.IsInfoEnabled ) Log.Info( "Reading Flash Configuration" );               
                try
                {
                    // A non-numeric port or one above 65535 throws, leaving that port and the
                    // later ones at their defaults while earlier ones keep what was read;
                    // realtimePort="70000" keeps the tree port read, but 8001 and 8002 stay.
                    _flashTreePort = Convert.ToUInt16( GetAttribute( flashSection.Attributes, "treePort", _flashTreePort ) );
                    _flashRealtimePort = Convert.ToUInt16( GetAttribute( flashSection.Attributes, "realtimePort", _flashRealtimePort ) );
                    _flashDownloadPort = Convert.ToUInt16( GetAttribute( flashSection.Attributes, "downloadPort", _flashDownloadPort ) );
                }
                catch( Exception e )
                {
                    if( Log.IsWarnEnabled ) Log.Warn( "Failed to read Flash settings", e );
                }
            }
            else if( Log.IsInfoEnabled ) Log.Info( "No Flash configuration section" );
        }
        private ushort _flashTreePort = 8000;
        private ushort _flashRealtimePort = 8001;
        private ushort _flashDownloadPort = 8002;
        #endregion
        #region DATABASES
        public string DatabaseConnection { get { return _configDatabaseConnectionString; } }
        public string LogDBConnection { get { return _loggingDatabaseConnectionString; } }
        public string RecorderDBConnection { get { return _recorderDatabaseConnectionString; } }
        /// <summary>
        /// Loads the information about which databases should be used.
        /// </summary>
        /// <param name="databasesSection"></param>
        private void LoadDatabaseConfig( XmlNode databasesSection )
        {
            if( databasesSection != null )
            { 
                if( Log.IsInfoEnabled ) Log.Info( "Reading Databases Configuration" );               
                try
                {
                    // Each database has its own try: a missing child element makes GetSection
                    // return null, the Attributes access throws, and only that connection string
                    // keeps its default.
                    XmlNode config = GetSection( databasesSection, "configDatabase" );
                    _configDatabaseConnectionString = GetAttribute( config.Attributes, "connectionString", _configDatabaseConnectionString );
                }
                catch( Exception e )
                {
                    if( Log.IsWarnEnabled ) Log.Warn( "Failed to read configuration database settings", e );
                }
                try
                {
                    XmlNode log = GetSection( databasesSection, "logDatabase" );
                    _loggingDatabaseConnectionString = GetAttribute( log.Attributes, "connectionString", _loggingDatabaseConnectionString );
                }
                catch( Exception e )
                {
                    if( Log.IsWarnEnabled ) Log.Warn( "Failed to read log database settings", e );
                }
                try
                {
                    XmlNode recorder = GetSection( databasesSection, "recorderDatabase" );
                    _recorderDatabaseConnectionString = GetAttribute( recorder.Attributes, "connectionString", _recorderDatabaseConnectionString );
                }
                catch( Exception e )
                {
                    if( Log.IsWarnEnabled ) Log.Warn( "Failed to read configuration database settings", e );
                }
            }
            else 
            {
                if( Log.IsFatalEnabled ) Log.Fatal( "No Databases configuration section - aborting" );
                // Propagates out of the constructor, so ReadFromFile fails and Instance is not
                // replaced.
                throw new InvalidOperationException();
            }
        }

        private string _configDatabaseConnectionString = "Server=(local);Database=TELLERA;User ID=sa;Password=";
        private string _loggingDatabaseConnectionString = "Server=(local);Database=TELLERALog;User ID=sa;Password=";
        private string _recorderDatabaseConnectionString = "Server=(local);Database=TELLERARecorder;User ID=sa;Password=";
        #endregion

        #region Messaging
        public int NumberOfThreads { get { return _numberOfThreads; } }


        /// <summary>
        /// Loads the information about how messaging should be handled.
        /// </summary>
        /// <param name="messagingNode"></param>
        private void LoadMessagingConfig( XmlNode messagingNode )
        {
            if( messagingNode != null )
            { 
                if( Log.IsInfoEnabled ) Log.Info( "Reading Messaging Configuration" );               
                try
                {
                    // Parsed as ushort, so threads must be 0 to 65535; a negative or larger value
                    // throws and keeps the default 0.
                    _numberOfThreads = Convert.ToUInt16( GetAttribute( messagingNode.Attributes, "threads", _numberOfThreads ) );
                }
                catch( Exception e )
                {
                    if( Log.IsWarnEnabled ) Log.Warn( "Failed to read Messaging settings", e );
                }
            }
            else if( Log.IsInfoEnabled ) Log.Info( "No Messaging configuration section" );
        }
        /// <summary>
        /// Number of threads to use.
        /// </summary>
        private int _numberOfThreads = 0;
        #endregion        
        #region SERVICE
        public string LoggingConfigFile { get { return _loggingConfigFile; } }
        public string FindersConfigFile { get { return _findersConfigFile; } }
        public string PluginsConfigFile { get { return _pluginsConfigFile; } }


        /// <summary>
        /// Loads the information about files.
        /// </summary>
        /// <param name="serviceNode"></param>
        private void LoadServiceConfig( XmlNode serviceNode )
        {
            if( serviceNode != null )
            { 
                if( Log.IsInfoEnabled ) Log.Info( "Reading ServiceConfiguration" );               
                try
                {
                    // Each name, read or default, goes through BackEnd.MapResource; if the second
                    // call throws, FindersConfigFile is already updated while PluginsConfigFile
                    // keeps its previous value.
                    _findersConfigFile = BackEnd.MapResource( GetAttribute( serviceNode.Attributes, "finders", _findersConfigFile ) );
                    _pluginsConfigFile = BackEnd.MapResource( GetAttribute( serviceNode.Attributes, "plugins", _pluginsConfigFile ) );
                }
                catch( Exception e )
                {
                    if( Log.IsWarnEnabled ) Log.Warn( "Failed to read Service settings", e );
                }
            }
            else if( Log.IsInfoEnabled ) Log.Info( "No Service configuration section" );
        }
        private string _loggingConfigFile = "log4net.config";
        private string _findersConfigFile = "finders.config";        
        private string _pluginsConfigFile = "plugins.config";
        #endregion

        #region DATA MEMBERS
        private XmlNode _config;

        /// <summary>
        /// Class to implement the registration of remote servers
        /// </summary>
        private class RemotingServer
        {
            public string Name { get { return _name; } }
            public string Url { get { return _protocol + "://" + _host + ":" + _port + "/" + _name; } }
            public MarshalByRefObject Server 
            { 
                get 
                { 
                    // Created once and cached, so repeated reads and publishing return the same
                    // object.
                    if( _instance == null )
                    {
                        // An unresolvable type leaves serverType null and the next line throws;
                        // StartRemotingServers catches this per server.
                        Type serverType = Type.GetType( _type );
                        if( ! serverType.IsSubclassOf( typeof( MarshalByRefObject ) ) ) throw new RemotingException("Type " + serverType.FullName + " is not marshalable" );
                        else
                        {
                            _instance = (MarshalByRefObject) Activator.CreateInstance( serverType );
                            // An IRemoteServer supplies the object actually published through its
                            // Instance, which replaces the one just created.
                            if( _instance is IRemoteServer )
                            {
                                IRemoteServer remote = (IRemoteServer) _instance;
                                _instance = remote.Instance;
                            }
                        }
                    }
                    return _instance;
                }
            }

            public RemotingServer( string type, string protocol, string host, ushort port, string name  ) { _type = type; _protocol = protocol; _host = host; _port = port; _name = name; }
            string _type;
            string _protocol;
            string _host;
            string _name;
            ushort _port;
            MarshalByRefObject _instance = null;
        }

        #endregion
    }
}
