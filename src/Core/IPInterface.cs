namespace Tellera.Core
{
    using System;
    using System.Net;

    /// <summary>
    /// Lightweight object to hold IP addresses to eliminate the need for including all auxillary objects.
    /// </summary>
    [ Serializable, System.ComponentModel.TypeConverter( typeof( System.ComponentModel.ExpandableObjectConverter ) ) ]
    public class IPInterface
    {
        #region CONSTRUCTION
        /// <summary>
        /// Takes an ip address, mask and default gateway
        /// </summary>
        public IPInterface( IPAddress ipAddress, IPAddress netMask, IPAddress defaultGateway )
        {
            // ipAddress must not be null when netMask is null, because the default mask is derived
            // from its first byte.
            _ipAddress = ipAddress;
            // A missing mask is derived from the top two bits of the first octet and multiplied by
            // 255; the second bit counts only when the first is set.
            if( netMask == null )
                _netMask = new IPAddress( ( 0x1 | ( 0x80 & ipAddress.GetAddressBytes()[0] )<< 1 | ( 0x40 & ipAddress.GetAddressBytes()[0] & ipAddress.GetAddressBytes()[0] >> 1 ) << 10 ) * 255 ); // ack!
            else
            _netMask = netMask;
            // A missing gateway is stored as the all-ones address rather than left null.
            if( defaultGateway == null ) 
            _defaultGateway = new IPAddress( 0xFFFFFFFF );
            else 
            _defaultGateway = defaultGateway;
        }
        /// <summary>
        /// Takes an ip address and default gateway
        /// </summary>
        public IPInterface( IPAddress ipAddress, IPAddress defaultGateway ) : this ( ipAddress, null, defaultGateway ) { }
        /// <summary>
        /// Takes an ip address
        /// </summary>
        public IPInterface( IPAddress ipAddress ) : this ( ipAddress, null ) { }
        /// <summary>
        /// Takes nothing
        /// </summary>
        public IPInterface() : this ( System.Net.IPAddress.Any ) { }
        #endregion
        #region PROPERTIES
        /// <summary>
        /// Setters replace the value without recomputing the derived mask or gateway.
        /// </summary>
        public IPAddress Address { set { _ipAddress = value; } get { return _ipAddress; } }
        public IPAddress NetMask { set { _netMask = value; } get { return _netMask; } }
        public IPAddress DefaultGateway { set { _defaultGateway = value; } get { return _defaultGateway; } }
        #endregion
        #region DATA MEMBERS
        private IPAddress _ipAddress;
        private IPAddress _netMask;
        private IPAddress _defaultGateway;
        #endregion
    }
}
