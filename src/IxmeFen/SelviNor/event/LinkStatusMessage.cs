namespace IxmeFen.SelviNor.@event
{
    /// <summary>
    /// Link Status messages. Prefix value indicates message type.
    /// </summary>
    public static class LinkStatusMessage
    {
        /// <summary>
        /// Response from dive computer timeout.
        /// </summary>
        public const string RESPONSE_TIMEOUT_ERROR = "50,Wait for dive computer response timed out.";

        /// <summary>
        /// Command line not recognized.
        /// </summary>
        public const string COMMAND_FORMAT_ERROR = "55,Command format not recognized.";

        /// <summary>
        /// Connecting.
        /// </summary>
        public const string CONNECTING = "100,Connecting to dive computer...";

        /// <summary>
        /// Connected to dive computer.
        /// </summary>
        public const string CONNECTED_TORDEFEN = "105,Tordefen connection to dive computer.";

        /// <summary>
        /// Connected to dive computer.
        /// </summary>
        public const string CONNECTED_DIVE_CAN = "106,Dive CAN connection to dive computer.";

        /// <summary>
        /// Connected to [(name)] dive computer
        /// where {0} = name
        /// </summary>
        public const string CONNECT_DETAILS = "120,Connected to [{0}]";

        /// <summary>
        /// Connecting to previous dive computer.
        /// </summary>
        public const string CONNECT_PREVIOUS = "125,Connecting to previous dive computer.";

        /// <summary>
        /// IRDA adapter not available.
        /// </summary>
        public const string NO_IRDA_ADAPTER = "150,IrDA adapter not available.";

        /// <summary>
        /// Bluetooth radio not available.
        /// </summary>
        public const string NO_BLUETOOTH_RADIO = "151,Bluetooth radio not available.";

        /// <summary>
        /// Connect failed.
        /// </summary>
        public const string CONNECT_ERROR = "160,Connect to dive computer failed.";

        /// <summary>
        /// Connect timeout.
        /// </summary>
        public const string CONNECT_TIMEOUT_ERROR = "170,Connect to dive computer timed out.";

        /// <summary>
        /// Connect when already connected.
        /// </summary>
        public const string ALREADY_CONNECTED = "180,Dive computer already connected.";

        /// <summary>
        /// Scanning.
        /// </summary>
        public const string SCANNING = "110,Scanning for dive computer...";

        /// <summary>
        /// Found a dive computer.
        /// </summary>
        public const string FOUND_DEVICE = "115,Scan found dive computer.";

        /// <summary>
        /// Scan found no devices;
        /// </summary>
        public const string SCAN_FOUND_NO_DEVICES_ERROR = "175,Scan found no dive computers.";

        /// <summary>
        /// Scan failed.
        /// </summary>
        public const string SCAN_ERROR = "190,Scan for dive computer failed.";

        /// <summary>
        /// Receiving data.
        /// </summary>
        public const string RECEIVING = "200,Downloading from dive computer...";

        /// <summary>
        /// Receive complete.
        /// </summary>
        public const string RECEIVE_COMPLETE = "205,Download from dive computer complete.";

        /// <summary>
        /// Receive failed.
        /// </summary>
        public const string RECEIVE_ERROR = "255,Download from dive computer failed.";

        /// <summary>
        /// Receive file write failed.
        /// </summary>
        public const string RECEIVE_FILE_WRITE_ERROR = "265,Write download data to file failed.";

        /// <summary>
        /// Receive checksum failed.
        /// </summary>
        public const string RECEIVE_CHECKSUM_ERROR = "270,Download data failed checksum.";

        /// <summary>
        /// Receive timeout.
        /// </summary>
        public const string RECEIVE_TIMEOUT = "275,Download from dive computer timed out.";

        /// <summary>
        /// Sending data.
        /// </summary>
        public const string SENDING = "305,Sending to dive computer...";

        /// <summary>
        /// Send complete.
        /// </summary>
        public const string SEND_COMPLETE = "310,Send to dive computer complete.";

        /// <summary>
        /// Send failed.
        /// </summary>
        public const string SEND_ERROR = "350,Send to dive computer failed.";

        /// <summary>
        /// Send begin error.
        /// </summary>
        public const string SEND_BEGIN_ERROR = "355,Send rejected by dive computer.";

        /// <summary>
        /// Error with firmware image size .
        /// </summary>
        public const string SEND_SIZE_ERROR = "360,Send data size rejected by dive computer.";

        /// <summary>
        /// Error with CRC.
        /// </summary>
        public const string SEND_CRC_ERROR = "365,Send data failed CRC check.";

        /// <summary>
        /// Send file read failed.
        /// </summary>
        public const string SEND_FILE_READ_ERROR = "370,Read send data from file failed.";

        /// <summary>
        /// Send firmware image version error.
        /// </summary>
        public const string SEND_FILE_VERSION_ERROR = "375,Send data version rejected by dive computer.";

        /// <summary>
        /// Listing device.
        /// </summary>
        public const string DEVICELISTING = "400,Listing Dive CAN devices...";

        /// <summary>
        /// Device list a result
        /// </summary>
        public const string DEVICELIST_RESULT =
            "405,{0}, {1}, {2} {3}, {4}, DF={5} {6} {7}, UL={8} {9} {10} HT={11} LANG={12}";

        /// <summary>
        /// Device list a summary
        /// </summary>
        public const string DEVICELIST_END = "410,{0} device(s) found.";

        /// <summary>
        /// Device list failed.
        /// </summary>
        public const string DEVICELIST_ERROR = "425,Could not retrive device list.";

        /// <summary>
        /// UDS message sent.
        /// </summary>
        public const string UDS_SENT = "500,UDS message sent.";

        /// <summary>
        /// UDS message response
        /// </summary>
        public const string UDS_RESPONSE = "501,{0}";

        /// <summary>
        /// UDS Error
        /// </summary>
        public const string UDS_ERROR = "505,UDS message error.";

        /// <summary>
        /// UDS Negative Response error
        /// </summary>
        public const string UDS_NEG_RES_ERROR = "506,{0}";

        /// <summary>
        /// WDBI message sent.
        /// </summary>
        public const string WDBI_SENT = "510,WDBI message sent.";

        /// <summary>
        /// WDBI response.
        /// </summary>
        public const string WDBI_RESPONSE = "511,WDBI returned successfully.";

        /// <summary>
        /// WDBI error
        /// </summary>
        public const string WDBI_ERROR = "515,WDBI message error.";

        /// <summary>
        /// WDBI Negative Response error
        /// </summary>
        public const string WDBI_NEG_RES_ERROR = "516,WDBI returned a negative response.";

        /// <summary>
        /// RDBI message sent.
        /// </summary>
        public const string RDBI_SENT = "520,RDBI message sent.";

        /// <summary>
        /// RDBI response {0}
        /// </summary>
        public const string RDBI_RESPONSE = "521,{0}";

        /// <summary>
        /// RDBI error.
        /// </summary>
        public const string RDBI_ERROR = "525,RDBI message error.";

        /// <summary>
        /// RDBI Negative Response error
        /// </summary>
        public const string RDBI_NEG_RES_ERROR = "526,RDBI returned a negative response.";
    }
}
