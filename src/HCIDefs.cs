/*
 * Collects the Bluetooth HCI vocabulary the program uses over a UART link. It holds command
 * opcodes built as a group base plus a command number, event and LE sub-event codes, status codes,
 * packet-type prefix bytes, loader housekeeping codes, and byte-packed structs that mirror whole
 * command and event frames. The group constants are group numbers already shifted into the top six
 * bits of a 16-bit opcode, so HCI_OGF and HCI_OCF take apart exactly what the opcode constants put
 * together. Every struct starts with the UART prefix byte, so a frame can be built or read as one
 * block, and the two index constants give byte offsets into such raw frames. The only value that
 * can change at run time is the assignable static HCI_VENDOR_RX_TEST_STATISTICS_EVT_LEN; nothing
 * else holds state, and no call order is needed.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace BravoNix
{
	/// <summary>
	/// Holds only constants, nested types and three small bit-field helpers. It has no fields of
	/// its own, so the default constructor is enough to get an instance for the two non-static
	/// helpers, HCI_OGF and HCI_OCF.
	/// </summary>
	public class HCIDefs
	{
        /// <summary>
        /// Each group constant is a 6-bit group number shifted left by 10, leaving the low 10 bits
        /// free for the command number. Here 0x0400 is 1 &lt;&lt; 10, so HCI_OGF(0x0400) returns 1.
        /// </summary>
        public const UInt16 HCI_GRP_LINK_CONTROL_CMDS = 0x0400; 	/* Group for link control commands */
        public const UInt16 HCI_GRP_LINK_POLICY_CMDS = 0x0800; 	/* Group for link policy commands */
        public const UInt16 HCI_GRP_HOST_CONT_BASEBAND_CMDS = 0x0C00;	/* Group for host control and baseband commands */
        public const UInt16 HCI_GRP_INFORMATIONAL_PARAMS = 0x1000;	/* Group for informational parameters */
        public const UInt16 HCI_GRP_STATUS_PARAMS = 0x1400; 	/* Group for status parameters */
        public const UInt16 HCI_GRP_TESTING_CMDS = 0x1800;	/* Group for testing commands */
        /// <summary>
        /// 0xFC00 is 63 &lt;&lt; 10, the highest group number that fits in six bits, so vendor
        /// opcodes fill 0xFC00 through 0xFFFF.
        /// </summary>
        public const UInt16 HCI_GRP_VENDOR_SPECIFIC = 0xfc00;    /* Vendor Specific group */

        /// <summary>
        /// Opcode 0 splits into group 0 and command 0, which lies outside every group range defined
        /// below.
        /// </summary>
        public const UInt16 HCI_COMMAND_NONE = 0x0000;

        /* LINK CONTROL COMMANDS */
        public const UInt16 HCI_INQUIRY = (HCI_GRP_LINK_CONTROL_CMDS + 0x0001);
        public const UInt16 HCI_INQUIRY_CANCEL = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0002 );
        public const UInt16 HCI_PERIODIC_INQUIRY_MODE = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0003 );
        public const UInt16 HCI_EXIT_PERIODIC_INQUIRY_MODE = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0004 );
        /// <summary>
        /// Every opcode here is the group base plus a 10-bit command number. For example
        /// HCI_CREATE_CONNECTION is 0x0400 + 0x0005 = 0x0405, for which HCI_OGF returns 1 and
        /// HCI_OCF returns 5.
        /// </summary>
        public const UInt16 HCI_CREATE_CONNECTION = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0005 );
        public const UInt16 HCI_DISCONNECT = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0006 );
        public const UInt16 HCI_ADD_SCO_CONNECTION = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0007 );
        public const UInt16 HCI_CREATE_CONNECTION_CANCEL = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0008 );
        public const UInt16 HCI_ACCEPT_CONNECTION_REQUEST = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0009 );
        public const UInt16 HCI_REJECT_CONNECTION_REQUEST = ( HCI_GRP_LINK_CONTROL_CMDS + 0x000a );
        public const UInt16 HCI_LINK_KEY_REQUEST_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x000b );
        public const UInt16 HCI_LINK_KEY_REQUEST_NEG_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x000c );
        public const UInt16 HCI_PIN_CODE_REQUEST_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x000d );
        public const UInt16 HCI_PIN_CODE_REQUEST_NEG_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x000e );
        public const UInt16 HCI_CHANGE_CONN_PACKET_TYPE = ( HCI_GRP_LINK_CONTROL_CMDS + 0x000f );
        /// <summary>
        /// Command numbers are not contiguous: 0x0010 and 0x0012 are skipped here. A value inside a
        /// group's FIRST..LAST range is therefore not always a defined opcode.
        /// </summary>
        public const UInt16 HCI_AUTHENTICATION_REQUESTED = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0011 );
        public const UInt16 HCI_SET_CONN_ENCRYPTION = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0013 );
        public const UInt16 HCI_CHANGE_CONN_LINK_KEY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0015 );
        public const UInt16 HCI_MASTER_LINK_KEY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0017 );
        public const UInt16 HCI_RMT_NAME_REQUEST = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0019 );
        public const UInt16 HCI_RMT_NAME_REQUEST_CANCEL = ( HCI_GRP_LINK_CONTROL_CMDS + 0x001a );
        public const UInt16 HCI_READ_RMT_FEATURES = ( HCI_GRP_LINK_CONTROL_CMDS + 0x001b );
        public const UInt16 HCI_READ_RMT_EXT_FEATURES = ( HCI_GRP_LINK_CONTROL_CMDS + 0x001C );
        public const UInt16 HCI_READ_RMT_VERSION_INFO = ( HCI_GRP_LINK_CONTROL_CMDS + 0x001d );
        public const UInt16 HCI_READ_RMT_CLOCK_OFFSET = ( HCI_GRP_LINK_CONTROL_CMDS + 0x001f );
        public const UInt16 HCI_READ_LMP_HANDLE = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0020 );
        public const UInt16 HCI_SETUP_ESCO_CONNECTION = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0028 );
        public const UInt16 HCI_ACCEPT_ESCO_CONNECTION = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0029 );
        public const UInt16 HCI_REJECT_ESCO_CONNECTION = ( HCI_GRP_LINK_CONTROL_CMDS + 0x002a );
        public const UInt16 HCI_IO_CAPABILITY_RESPONSE = ( HCI_GRP_LINK_CONTROL_CMDS + 0x002B );
        public const UInt16 HCI_USER_CONF_REQUEST_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x002C );
        public const UInt16 HCI_USER_CONF_VALUE_NEG_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x002D );
        public const UInt16 HCI_USER_PASSKEY_REQ_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x002E );
        public const UInt16 HCI_USER_PASSKEY_REQ_NEG_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x002F );
        public const UInt16 HCI_REM_OOB_DATA_REQ_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0030 );
        public const UInt16 HCI_REM_OOB_DATA_REQ_NEG_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0033 );
        public const UInt16 HCI_IO_CAP_REQ_NEG_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0034 );
        public const UInt16 HCI_CREATE_PHYSICAL_LINK = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0035 );
        public const UInt16 HCI_ACCEPT_PHYSICAL_LINK = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0036 );
        public const UInt16 HCI_DISCONNECT_PHYSICAL_LINK = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0037 );
        public const UInt16 HCI_CREATE_LOGICAL_LINK = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0038 );
        public const UInt16 HCI_ACCEPT_LOGICAL_LINK = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0039 );
        public const UInt16 HCI_DISCONNECT_LOGICAL_LINK = ( HCI_GRP_LINK_CONTROL_CMDS + 0x003A );
        public const UInt16 HCI_LOGICAL_LINK_CANCEL = ( HCI_GRP_LINK_CONTROL_CMDS + 0x003B );
        public const UInt16 HCI_FLOW_SPEC_MODIFY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x003C );
        public const UInt16 HCI_ENH_SETUP_ESCO_CONNECTION = ( HCI_GRP_LINK_CONTROL_CMDS + 0x003D );
        public const UInt16 HCI_ENH_ACCEPT_ESCO_CONNECTION = ( HCI_GRP_LINK_CONTROL_CMDS + 0x003E );
        public const UInt16 HCI_TRUNCATED_PAGE = ( HCI_GRP_LINK_CONTROL_CMDS + 0x003F );
        public const UInt16 HCI_TRUNCATED_PAGE_CANCEL = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0040 );
        public const UInt16 HCI_SET_CLB = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0041 );
        public const UInt16 HCI_RECEIVE_CLB = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0042 );
        public const UInt16 HCI_START_SYNC_TRAIN = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0043 );
        public const UInt16 HCI_RECEIVE_SYNC_TRAIN = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0044  );
        public const UInt16 HCI_REM_OOB_EXT_DATA_REQ_REPLY = ( HCI_GRP_LINK_CONTROL_CMDS + 0x0045 );
        /// <summary>
        /// This pair bounds the link control opcodes as 0x0401..0x0445, matching the lowest and
        /// highest entries above. A range test such as FIRST &lt;= op &amp;&amp; op &lt;= LAST
        /// keeps the group but still admits the gaps.
        /// </summary>
        public const UInt16 HCI_LINK_CTRL_CMDS_FIRST	=	(HCI_GRP_LINK_CONTROL_CMDS + 0x0001);
        public const UInt16 HCI_LINK_CTRL_CMDS_LAST	=	( HCI_GRP_LINK_CONTROL_CMDS + 0x0045 );

        /*****************LINK POLICY COMMANDS*****************/
        public const UInt16 HCI_HOLD_MODE = ( HCI_GRP_LINK_POLICY_CMDS + 0x0001 );
        /// <summary>
        /// Link policy opcodes start from 0x0800, so HCI_SNIFF_MODE is 0x0803 and HCI_OGF returns 2
        /// for it.
        /// </summary>
        public const UInt16 HCI_SNIFF_MODE = ( HCI_GRP_LINK_POLICY_CMDS + 0x0003 );
        public const UInt16 HCI_EXIT_SNIFF_MODE = ( HCI_GRP_LINK_POLICY_CMDS + 0x0004 );
        public const UInt16 HCI_PARK_MODE = ( HCI_GRP_LINK_POLICY_CMDS + 0x0005 );
        public const UInt16 HCI_EXIT_PARK_MODE = ( HCI_GRP_LINK_POLICY_CMDS + 0x0006 );
        public const UInt16 HCI_QOS_SETUP = ( HCI_GRP_LINK_POLICY_CMDS + 0x0007 );
        public const UInt16 HCI_ROLE_DISCOVERY = ( HCI_GRP_LINK_POLICY_CMDS + 0x0009 );
        public const UInt16 HCI_SWITCH_ROLE = ( HCI_GRP_LINK_POLICY_CMDS + 0x000b );
        public const UInt16 HCI_READ_POLICY_SETTINGS = ( HCI_GRP_LINK_POLICY_CMDS + 0x000c );
        public const UInt16 HCI_WRITE_POLICY_SETTINGS = ( HCI_GRP_LINK_POLICY_CMDS + 0x000d );
        public const UInt16 HCI_READ_DEF_POLICY_SETTINGS = ( HCI_GRP_LINK_POLICY_CMDS + 0x000e );
        public const UInt16 HCI_WRITE_DEF_POLICY_SETTINGS = ( HCI_GRP_LINK_POLICY_CMDS + 0x000f );
        public const UInt16 HCI_FLOW_SPECIFICATION = ( HCI_GRP_LINK_POLICY_CMDS + 0x0010 );
        public const UInt16 HCI_SNIFF_SUB_RATE = ( HCI_GRP_LINK_POLICY_CMDS + 0x0011 );
        /// <summary>
        /// Bounds the link policy group as 0x0801..0x0811, with the same gaps as the list above
        /// (for example 0x0802 and 0x0808 are not defined).
        /// </summary>
        public const UInt16 HCI_LINK_POLICY_CMDS_FIRST =(HCI_GRP_LINK_POLICY_CMDS + 0x0001);
        public const UInt16 HCI_LINK_POLICY_CMDS_LAST	=	( HCI_GRP_LINK_POLICY_CMDS + 0x0011 );

        /***********CONTROL & BASEBAND ************/
        public const UInt16 HCI_SET_EVENT_MASK = (HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0001);
        /// <summary>
        /// Worked split: HCI_RESET is 0x0C00 + 3 = 0x0C03. HCI_OGF gives (0x0C03 &amp; 0xFC00)
        /// &gt;&gt; 10 = 3, and HCI_OCF gives 0x0C03 &amp; 0x03FF = 3.
        /// </summary>
        public const UInt16 HCI_RESET = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0003 );
        public const UInt16 HCI_SET_EVENT_FILTER = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0005 );
        public const UInt16 HCI_FLUSH = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0008 );
        public const UInt16 HCI_READ_PIN_TYPE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0009 );
        public const UInt16 HCI_WRITE_PIN_TYPE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x000A );
        public const UInt16 HCI_CREATE_NEW_UNIT_KEY = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x000b );
        public const UInt16 HCI_READ_STORED_LINK_KEY = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x000d );
        public const UInt16 HCI_WRITE_STORED_LINK_KEY = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0011 );
        public const UInt16 HCI_DELETE_STORED_LINK_KEY = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0012 );
        public const UInt16 HCI_CHANGE_LOCAL_NAME = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0013 );
        public const UInt16 HCI_READ_LOCAL_NAME = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0014 );
        public const UInt16 HCI_READ_CONN_ACCEPT_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0015 );
        public const UInt16 HCI_WRITE_CONN_ACCEPT_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0016 );
        public const UInt16 HCI_READ_PAGE_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0017 );
        public const UInt16 HCI_WRITE_PAGE_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0018 );
        public const UInt16 HCI_READ_SCAN_ENABLE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0019 );
        public const UInt16 HCI_WRITE_SCAN_ENABLE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x001a );
        public const UInt16 HCI_READ_PAGESCAN_CFG = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x001B );
        public const UInt16 HCI_WRITE_PAGESCAN_CFG = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x001C );
        public const UInt16 HCI_READ_INQUIRYSCAN_CFG = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x001D );
        public const UInt16 HCI_WRITE_INQUIRYSCAN_CFG = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x001e );
        public const UInt16 HCI_READ_AUTHENTICATION_ENABLE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x001f );
        public const UInt16 HCI_WRITE_AUTHENTICATION_ENABLE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0020 );
        public const UInt16 HCI_READ_ENCRYPTION_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0021 );
        public const UInt16 HCI_WRITE_ENCRYPTION_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0022 );
        public const UInt16 HCI_READ_CLASS_OF_DEVICE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0023 );
        public const UInt16 HCI_WRITE_CLASS_OF_DEVICE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0024 );
        public const UInt16 HCI_READ_VOICE_SETTINGS = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0025 );
        public const UInt16 HCI_WRITE_VOICE_SETTINGS = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0026 );
        public const UInt16 HCI_READ_AUTO_FLUSH_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0027 );
        public const UInt16 HCI_WRITE_AUTO_FLUSH_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0028 );
        public const UInt16 HCI_READ_NUM_BCAST_REXMITS = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0029 );
        public const UInt16 HCI_WRITE_NUM_BCAST_REXMITS = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x002a );
        public const UInt16 HCI_READ_HOLD_MODE_ACTIVITY = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x002b );
        public const UInt16 HCI_WRITE_HOLD_MODE_ACTIVITY = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x002c );
        public const UInt16 HCI_READ_TRANSMIT_POWER_LEVEL = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x002d );
        public const UInt16 HCI_READ_SCO_FLOW_CTRL_ENABLE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x002e );
        public const UInt16 HCI_WRITE_SCO_FLOW_CTRL_ENABLE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x002f );
        public const UInt16 HCI_SET_HC_TO_HOST_FLOW_CTRL = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0031 );
        public const UInt16 HCI_HOST_BUFFER_SIZE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0033 );
        public const UInt16 HCI_HOST_NUM_PACKETS_DONE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0035 );
        public const UInt16 HCI_READ_LINK_SUPER_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0036 );
        public const UInt16 HCI_WRITE_LINK_SUPER_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0037 );
        public const UInt16 HCI_READ_NUM_SUPPORTED_IAC = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0038 );
        public const UInt16 HCI_READ_CURRENT_IAC_LAP = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0039 );
        public const UInt16 HCI_WRITE_CURRENT_IAC_LAP = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x003A );
        public const UInt16 HCI_READ_PAGESCAN_PERIOD_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x003b );
        public const UInt16 HCI_WRITE_PAGESCAN_PERIOD_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x003c );
        public const UInt16 HCI_READ_PAGESCAN_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x003d );
        public const UInt16 HCI_WRITE_PAGESCAN_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x003e );
        public const UInt16 HCI_SET_AFH_CHANNELS = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x003f );
        public const UInt16 HCI_READ_INQSCAN_TYPE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0042);
        public const UInt16 HCI_WRITE_INQSCAN_TYPE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0043 );
        public const UInt16 HCI_READ_INQUIRY_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0044 );
        public const UInt16 HCI_WRITE_INQUIRY_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0045 );
        public const UInt16 HCI_READ_PAGESCAN_TYPE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0046 );
        public const UInt16 HCI_WRITE_PAGESCAN_TYPE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0047 );
        public const UInt16 HCI_READ_AFH_ASSESSMENT_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0048 );
        public const UInt16 HCI_WRITE_AFH_ASSESSMENT_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0049 );
        /// <summary>
        /// The command number jumps from 0x49 to 0x51 here; 0x4A through 0x50 have no constant in
        /// this group.
        /// </summary>
        public const UInt16 HCI_READ_EXT_INQ_RESPONSE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0051 );
        public const UInt16 HCI_WRITE_EXT_INQ_RESPONSE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0052 );
        public const UInt16 HCI_REFRESH_ENCRYPTION_KEY = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0053 );
        public const UInt16 HCI_READ_SIMPLE_PAIRING_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0055 );
        public const UInt16 HCI_WRITE_SIMPLE_PAIRING_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0056 );
        public const UInt16 HCI_READ_LOCAL_OOB_DATA = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0057 );
        public const UInt16 HCI_READ_INQ_TX_POWER_LEVEL = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0058 );
        public const UInt16 HCI_WRITE_INQ_TX_POWER_LEVEL = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0059 );
        public const UInt16 HCI_READ_ERRONEOUS_DATA_RPT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x005a );
        public const UInt16 HCI_WRITE_ERRONEOUS_DATA_RPT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x005b );
        public const UInt16 HCI_ENHANCED_FLUSH = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x005f );
        public const UInt16 HCI_SEND_KEYPRESS_NOTIF = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0060 );
        public const UInt16 HCI_READ_LOGICAL_LINK_ACCEPT_TIMEOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0061 );
        public const UInt16 HCI_WRITE_LOGICAL_LINK_ACCEPT_TIMEOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0062 );
        public const UInt16 HCI_SET_EVENT_MASK_PAGE_2 = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0063 );
        public const UInt16 HCI_READ_LOCATION_DATA = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0064 );
        public const UInt16 HCI_WRITE_LOCATION_DATA = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0065 );
        public const UInt16 HCI_READ_FLOW_CONTROL_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0066 );
        public const UInt16 HCI_WRITE_FLOW_CONTROL_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0067 );
        public const UInt16 HCI_READ_BE_FLUSH_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0069 );
        public const UInt16 HCI_WRITE_BE_FLUSH_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x006a );
        public const UInt16 HCI_SHORT_RANGE_MODE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x006b );
        public const UInt16 HCI_READ_LE_HOST_SUPPORTED = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x006c );
        public const UInt16 HCI_WRITE_LE_HOST_SUPPORTED = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x006d );
        public const UInt16 HCI_SET_MWS_CHANNEL_PARAMETERS = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x006E );
        public const UInt16 HCI_SET_EXTERNAL_FRAME_CONFIGURATION = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x006F );
        public const UInt16 HCI_SET_MWS_SIGNALING = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0070 );
        public const UInt16 HCI_SET_MWS_TRANSPORT_LAYER = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0071 );
        public const UInt16 HCI_SET_MWS_SCAN_FREQUENCY_TABLE = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0072 );
        public const UInt16 HCI_SET_MWS_PATTERN_CONFIGURATION = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0073 );
        public const UInt16 HCI_SET_RESERVED_LT_ADDR = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0074 );
        public const UInt16 HCI_DELETE_RESERVED_LT_ADDR = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0075 );
        public const UInt16 HCI_WRITE_CLB_DATA = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0076 );
        public const UInt16 HCI_READ_SYNC_TRAIN_PARAM = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0077 );
        public const UInt16 HCI_WRITE_SYNC_TRAIN_PARAM = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0078 );
        public const UInt16 HCI_READ_SECURE_CONNS_SUPPORT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0079 );
        public const UInt16 HCI_WRITE_SECURE_CONNS_SUPPORT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x007a );
        public const UInt16 HCI_READ_AUTHENT_PAYLOAD_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x007b );
        public const UInt16 HCI_WRITE_AUTHENT_PAYLOAD_TOUT = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x007c );
        public const UInt16 HCI_READ_LOCAL_OOB_EXT_DATA = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x007d );
        /// <summary>
        /// Bounds the host control and baseband group as 0x0C01..0x0C7D, the last being
        /// HCI_READ_LOCAL_OOB_EXT_DATA.
        /// </summary>
        public const UInt16 HCI_CONT_BASEBAND_CMDS_FIRST = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x0001);
        public const UInt16 HCI_CONT_BASEBAND_CMDS_LAST = ( HCI_GRP_HOST_CONT_BASEBAND_CMDS + 0x007d );

        /*** INFORMATIONAL PARAMETERS ***************/
        public const UInt16 HCI_READ_LOCAL_VERSION_INFO = ( HCI_GRP_INFORMATIONAL_PARAMS + 0x0001);
        public const UInt16 HCI_READ_LOCAL_SUPPORTED_CMDS = ( HCI_GRP_INFORMATIONAL_PARAMS + 0x0002 );
        public const UInt16 HCI_READ_LOCAL_FEATURES = ( HCI_GRP_INFORMATIONAL_PARAMS + 0x0003 );
        public const UInt16 HCI_READ_LOCAL_EXT_FEATURES = ( HCI_GRP_INFORMATIONAL_PARAMS + 0x0004 );
        public const UInt16 HCI_READ_BUFFER_SIZE = ( HCI_GRP_INFORMATIONAL_PARAMS + 0x0005 );
        public const UInt16 HCI_READ_COUNTRY_CODE = ( HCI_GRP_INFORMATIONAL_PARAMS + 0x0007 );
        /// <summary>
        /// 0x1000 + 9 = 0x1009; HCI_OGF returns 4 for every opcode in this group.
        /// </summary>
        public const UInt16 HCI_READ_BD_ADDR = ( HCI_GRP_INFORMATIONAL_PARAMS + 0x0009 );
        public const UInt16 HCI_READ_DATA_BLOCK_SIZE = ( HCI_GRP_INFORMATIONAL_PARAMS + 0x000a );
        public const UInt16 HCI_READ_LOCAL_SUPPORTED_CODECS = ( HCI_GRP_INFORMATIONAL_PARAMS + 0x000b );
        /// <summary>
        /// Bounds the informational group as 0x1001..0x100B. 0x1006 and 0x1008 fall inside the
        /// range but are not defined.
        /// </summary>
        public const UInt16 HCI_INFORMATIONAL_CMDS_FIRST	=	( HCI_GRP_INFORMATIONAL_PARAMS + 0x0001 );
        public const UInt16 HCI_INFORMATIONAL_CMDS_LAST	=	( HCI_GRP_INFORMATIONAL_PARAMS + 0x000b );

        /******** STATUS PARAMETERS ****************/
        public const UInt16 HCI_READ_FAILED_CONTACT_COUNT = (HCI_GRP_STATUS_PARAMS + 0x0001);
        public const UInt16 HCI_RESET_FAILED_CONTACT_COUNT = ( HCI_GRP_STATUS_PARAMS + 0x0002 );
        /// <summary>
        /// The status group is 0x1400 (group 5); 0x1404 is skipped between this entry and
        /// HCI_READ_RSSI.
        /// </summary>
        public const UInt16 HCI_GET_LINK_QUALITY = ( HCI_GRP_STATUS_PARAMS + 0x0003 );
        public const UInt16 HCI_READ_RSSI = ( HCI_GRP_STATUS_PARAMS + 0x0005 );
        public const UInt16 HCI_READ_AFH_CH_MAP = ( HCI_GRP_STATUS_PARAMS + 0x0006 );
        public const UInt16 HCI_READ_CLOCK = ( HCI_GRP_STATUS_PARAMS + 0x0007 );
        public const UInt16 HCI_READ_ENCR_KEY_SIZE = ( HCI_GRP_STATUS_PARAMS + 0x0008 );
        public const UInt16 HCI_READ_LOCAL_AMP_INFO = ( HCI_GRP_STATUS_PARAMS + 0x0009 );
        public const UInt16 HCI_READ_LOCAL_AMP_ASSOC = ( HCI_GRP_STATUS_PARAMS + 0x000a );
        public const UInt16 HCI_WRITE_REMOTE_AMP_ASSOC = ( HCI_GRP_STATUS_PARAMS + 0x000b );
        public const UInt16 HCI_GET_MWS_TRANS_LAYER_CFG = ( HCI_GRP_STATUS_PARAMS + 0x000c );
        public const UInt16 HCI_SET_TRIGGERED_CLOCK_CAPTURE	 = ( HCI_GRP_STATUS_PARAMS + 0x000d );
        /// <summary>
        /// Bounds the status parameters group as 0x1401..0x140D.
        /// </summary>
        public const UInt16 HCI_STATUS_PARAMS_CMDS_FIRST	=	( HCI_GRP_STATUS_PARAMS + 0x0001 );
        public const UInt16 HCI_STATUS_PARAMS_CMDS_LAST	=	( HCI_GRP_STATUS_PARAMS + 0x000d );

        /**Testing Commands****************************/
        public const UInt16 HCI_READ_LOOPBACK_MODE = (HCI_GRP_TESTING_CMDS + 0x0001);
        public const UInt16 HCI_WRITE_LOOPBACK_MODE = ( HCI_GRP_TESTING_CMDS + 0x0002 );
        /// <summary>
        /// Testing opcodes are 0x1800 + n (group 6); 0x1805 and 0x1806 are not defined here.
        /// </summary>
        public const UInt16 HCI_ENABLE_DEV_UNDER_TEST_MODE = ( HCI_GRP_TESTING_CMDS + 0x0003 );
        public const UInt16 HCI_WRITE_SIMP_PAIR_DEBUG_MODE = ( HCI_GRP_TESTING_CMDS + 0x0004 );
        public const UInt16 HCI_ENABLE_AMP_RCVR_REPORTS = ( HCI_GRP_TESTING_CMDS + 0x0007 );
        public const UInt16 HCI_AMP_TEST_END = ( HCI_GRP_TESTING_CMDS + 0x0008 );
        public const UInt16 HCI_AMP_TEST = ( HCI_GRP_TESTING_CMDS + 0x0009 );
        public const UInt16 HCI_WRITE_SECURE_CONNS_TEST_MODE = ( HCI_GRP_TESTING_CMDS + 0x000A );
        /// <summary>
        /// Bounds the testing group as 0x1801..0x180A.
        /// </summary>
        public const UInt16 HCI_TESTING_CMDS_FIRST	=	( HCI_GRP_TESTING_CMDS + 0x0001 );
        public const UInt16 HCI_TESTING_CMDS_LAST	=	( HCI_GRP_TESTING_CMDS + 0x000A );

        /**Vendor Specific Commands**********************/
        public const UInt16 HCI_VENDOR_CMDS_FIRST		=		 ( 0x0001 );
        /// <summary>
        /// 0xFC00 + 0x3FF = 0xFFFF, the largest UInt16. Together with HCI_VENDOR_CMDS_FIRST this
        /// pair spans 0x0001..0xFFFF.
        /// </summary>
        public const UInt16 HCI_VENDOR_CMDS_LAST		=		 ( HCI_GRP_VENDOR_SPECIFIC + 0x3ff );

        /// <summary>
        /// Both values fit in 12 bits, the handle width kept by the 0x0FFF mask in
        /// HCI_FORMAT_FIRST_WORD_OF_ACL_DATA.
        /// </summary>
        public const UInt16 HCI_VSC_MULTI_AV_HANDLE = ( 0x0AAA );
        public const UInt16 HCI_VSC_BURST_MODE_HANDLE = ( 0x0BBB );

        /// <summary>
        /// 0x2000 is 8 &lt;&lt; 10, so HCI_OGF returns 8 for every LE opcode below. Unlike the
        /// classic groups, this group has no FIRST/LAST pair.
        /// </summary>
        public const UInt16 HCI_GRP_BLE_CMDS = 0x2000; 	/* Group for LE controller commands */

        /// <summary>
        /// LE opcodes count up from 0x2001. HCI_BLE_CREATE_LL_CONN, for instance, is 0x2000 + 0x0D
        /// = 0x200D.
        /// </summary>
        public const UInt16 HCI_BLE_SET_EVENT_MASK = ( HCI_GRP_BLE_CMDS + 0x0001 );
        public const UInt16 HCI_BLE_READ_BUFFER_SIZE = ( HCI_GRP_BLE_CMDS + 0x0002 );
        public const UInt16 HCI_BLE_READ_LOCAL_SPT_FEAT = ( HCI_GRP_BLE_CMDS + 0x0003 );
        public const UInt16 HCI_BLE_WRITE_LOCAL_SPT_FEAT = ( HCI_GRP_BLE_CMDS + 0x0004 );
        public const UInt16 HCI_BLE_WRITE_RANDOM_ADDR = ( HCI_GRP_BLE_CMDS + 0x0005 );
        public const UInt16 HCI_BLE_WRITE_ADV_PARAMS = ( HCI_GRP_BLE_CMDS + 0x0006 );
        public const UInt16 HCI_BLE_READ_ADV_CHNL_TX_POWER = ( HCI_GRP_BLE_CMDS + 0x0007 );
        public const UInt16 HCI_BLE_WRITE_ADV_DATA = ( HCI_GRP_BLE_CMDS + 0x0008 );
        public const UInt16 HCI_BLE_WRITE_SCAN_RSP_DATA = ( HCI_GRP_BLE_CMDS + 0x0009 );
        public const UInt16 HCI_BLE_WRITE_ADV_ENABLE = ( HCI_GRP_BLE_CMDS + 0x000A );
        public const UInt16 HCI_BLE_WRITE_SCAN_PARAMS = ( HCI_GRP_BLE_CMDS + 0x000B );
        public const UInt16 HCI_BLE_WRITE_SCAN_ENABLE = ( HCI_GRP_BLE_CMDS + 0x000C );
        /// <summary>
        /// Its value is 0x200D. On a little-endian machine, writing it into
        /// HCI_LE_COMMAND_HEADER.OpCode puts the bytes 0D 20 on the wire.
        /// </summary>
        public const UInt16 HCI_BLE_CREATE_LL_CONN = ( HCI_GRP_BLE_CMDS + 0x000D );
        public const UInt16 HCI_BLE_CREATE_CONN_CANCEL = ( HCI_GRP_BLE_CMDS + 0x000E );
        public const UInt16 HCI_BLE_READ_WHITE_LIST_SIZE = ( HCI_GRP_BLE_CMDS + 0x000F );
        public const UInt16 HCI_BLE_CLEAR_WHITE_LIST = ( HCI_GRP_BLE_CMDS + 0x0010 );
        public const UInt16 HCI_BLE_ADD_WHITE_LIST = ( HCI_GRP_BLE_CMDS + 0x0011 );
        public const UInt16 HCI_BLE_REMOVE_WHITE_LIST = ( HCI_GRP_BLE_CMDS + 0x0012 );
        public const UInt16 HCI_BLE_UPD_LL_CONN_PARAMS = ( HCI_GRP_BLE_CMDS + 0x0013 );
        public const UInt16 HCI_BLE_SET_HOST_CHNL_CLASS = ( HCI_GRP_BLE_CMDS + 0x0014 );
        public const UInt16 HCI_BLE_READ_CHNL_MAP = ( HCI_GRP_BLE_CMDS + 0x0015 );
        public const UInt16 HCI_BLE_READ_REMOTE_FEAT = ( HCI_GRP_BLE_CMDS + 0x0016 );
        public const UInt16 HCI_BLE_ENCRYPT = ( HCI_GRP_BLE_CMDS + 0x0017 );
        public const UInt16 HCI_BLE_RAND = ( HCI_GRP_BLE_CMDS + 0x0018 );
        public const UInt16 HCI_BLE_START_ENC = ( HCI_GRP_BLE_CMDS + 0x0019 );
        public const UInt16 HCI_BLE_LTK_REQ_REPLY = ( HCI_GRP_BLE_CMDS + 0x001A );
        public const UInt16 HCI_BLE_LTK_REQ_NEG_REPLY = ( HCI_GRP_BLE_CMDS + 0x001B );
        public const UInt16 HCI_BLE_READ_SUPPORTED_STATES = ( HCI_GRP_BLE_CMDS + 0x001C );
        public const UInt16 HCI_BLE_RECEIVER_TEST = ( HCI_GRP_BLE_CMDS + 0x001D );
        public const UInt16 HCI_BLE_TRANSMITTER_TEST = ( HCI_GRP_BLE_CMDS + 0x001E );
        public const UInt16 HCI_BLE_TEST_END = ( HCI_GRP_BLE_CMDS + 0x001F );
        public const UInt16 HCI_BLE_RC_PARAM_REQ_REPLY = ( HCI_GRP_BLE_CMDS + 0x0020 );
        public const UInt16 HCI_BLE_RC_PARAM_REQ_NEG_REPLY = ( HCI_GRP_BLE_CMDS + 0x0021 );
        public const UInt16 HCI_BLE_SET_DATA_LENGTH = ( HCI_GRP_BLE_CMDS + 0x0022 );
        public const UInt16 HCI_BLE_READ_DFLT_DATA_LENGTH = ( HCI_GRP_BLE_CMDS + 0x0023 );
        public const UInt16 HCI_BLE_WRITE_DFLT_DATA_LENGTH = ( HCI_GRP_BLE_CMDS + 0x0024 );
        /// <summary>
        /// Command numbers 0x25 and 0x26 are skipped between the data-length and resolving-list
        /// commands.
        /// </summary>
        public const UInt16 HCI_BLE_ADD_DEV_RESOLVING_LIST = ( HCI_GRP_BLE_CMDS + 0x0027 );
        public const UInt16 HCI_BLE_RM_DEV_RESOLVING_LIST = ( HCI_GRP_BLE_CMDS + 0x0028 );
        public const UInt16 HCI_BLE_CLEAR_RESOLVING_LIST = ( HCI_GRP_BLE_CMDS + 0x0029 );
        public const UInt16 HCI_BLE_READ_RESOLVING_LIST_SIZE = ( HCI_GRP_BLE_CMDS + 0x002A );
        public const UInt16 HCI_BLE_READ_RESOLVABLE_ADDR_PEER = ( HCI_GRP_BLE_CMDS + 0x002B );
        public const UInt16 HCI_BLE_READ_RESOLVABLE_ADDR_LOCAL = ( HCI_GRP_BLE_CMDS + 0x002C );
        public const UInt16 HCI_BLE_SET_ADDR_RESOLUTION_ENABLE = ( HCI_GRP_BLE_CMDS + 0x002D );
        public const UInt16 HCI_BLE_SET_RAND_PRIV_ADDR_TIMOUT = ( HCI_GRP_BLE_CMDS + 0x002E );

        /* LE state bitmap 
         * The LE_State command contains a 64 bit field in which 41 states combinations are 
         * currently defined Not all possible combinations of connection states can be configured, some 
         * combinations only allow a subset of the roles by definition, and some states are not possible on all controllers.
         */
        public const uint HCI_LE_ADV_STATE = 0x00000001;
        /// <summary>
        /// Each LE state constant is a single bit in a uint, so several can be ORed together and
        /// tested with &amp;. For example (states &amp; HCI_LE_SCAN_STATE) != 0 tests bit 1. Only
        /// the low 12 bits are named here.
        /// </summary>
        public const uint HCI_LE_SCAN_STATE = 0x00000002;
        public const uint HCI_LE_INIT_STATE = 0x00000004;
        public const uint HCI_LE_CONN_SL_STATE = 0x00000008;
        public const uint HCI_LE_ADV_SCAN_STATE = 0x00000010;
        public const uint HCI_LE_ADV_INIT_STATE = 0x00000020;
        public const uint HCI_LE_ADV_MA_STATE = 0x00000040;
        public const uint HCI_LE_ADV_SL_STATE = 0x00000080;
        public const uint HCI_LE_SCAN_INIT_STATE = 0x00000100;
        public const uint HCI_LE_SCAN_MA_STATE = 0x00000200;
        public const uint HCI_LE_SCAN_SL_STATE = 0x00000400;
        public const uint HCI_LE_INIT_MA_STATE = 0x00000800;

        /*************************Event codes********************/
        public const byte HCI_INQUIRY_COMP_EVT = 0x01;
        /// <summary>
        /// Classic event codes are single bytes and are read from HCI_EVENT_HEADER.EvtCode, not
        /// from an opcode. They share numeric space with the LE sub-event codes further down, so a
        /// value must be read in the context of the byte it came from.
        /// </summary>
        public const byte HCI_INQUIRY_RESULT_EVT = 0x02;
        public const byte HCI_CONNECTION_COMP_EVT = 0x03;
        public const byte HCI_CONNECTION_REQUEST_EVT = 0x04;
        public const byte HCI_DISCONNECTION_COMP_EVT = 0x05;
        public const byte HCI_AUTHENTICATION_COMP_EVT = 0x06;
        public const byte HCI_RMT_NAME_REQUEST_COMP_EVT = 0x07;
        public const byte HCI_ENCRYPTION_CHANGE_EVT = 0x08;
        public const byte HCI_CHANGE_CONN_LINK_KEY_EVT = 0x09;
        public const byte HCI_MASTER_LINK_KEY_COMP_EVT = 0x0a;
        public const byte HCI_READ_RMT_FEATURES_COMP_EVT = 0x0b;
        public const byte HCI_READ_RMT_VERSION_COMP_EVT = 0x0c;
        public const byte HCI_QOS_SETUP_COMP_EVT = 0x0d;
        /// <summary>
        /// Events 0x0e and 0x0f are the two that report on a sent command. Their frames are laid
        /// out by HCI_EVENT_CMD_CMPL and HCI_EVENT_CMD_STATUS, which place the status byte and
        /// packet count in different orders.
        /// </summary>
        public const byte HCI_COMMAND_COMPLETE_EVT = 0x0e;
        public const byte HCI_COMMAND_STATUS_EVT = 0x0f;
        public const byte HCI_HARDWARE_ERROR_EVT = 0x10;
        public const byte HCI_FLUSH_OCCURED_EVT = 0x11;
        public const byte HCI_ROLE_CHANGE_EVT = 0x12;
        public const byte HCI_NUM_COMPL_DATA_PKTS_EVT = 0x13;
        public const byte HCI_MODE_CHANGE_EVT = 0x14;
        public const byte HCI_RETURN_LINK_KEYS_EVT = 0x15;
        public const byte HCI_PIN_CODE_REQUEST_EVT = 0x16;
        public const byte HCI_LINK_KEY_REQUEST_EVT = 0x17;
        public const byte HCI_LINK_KEY_NOTIFICATION_EVT = 0x18;
        public const byte HCI_LOOPBACK_COMMAND_EVT = 0x19;
        public const byte HCI_DATA_BUF_OVERFLOW_EVT = 0x1a;
        public const byte HCI_MAX_SLOTS_CHANGED_EVT = 0x1b;
        public const byte HCI_READ_CLOCK_OFF_COMP_EVT = 0x1c;
        public const byte HCI_CONN_PKT_TYPE_CHANGE_EVT = 0x1d;
        public const byte HCI_QOS_VIOLATION_EVT = 0x1e;
        public const byte HCI_PAGE_SCAN_MODE_CHANGE_EVT = 0x1f;
        public const byte HCI_PAGE_SCAN_REP_MODE_CHNG_EVT = 0x20;
        public const byte HCI_FLOW_SPECIFICATION_COMP_EVT = 0x21;
        public const byte HCI_INQUIRY_RSSI_RESULT_EVT = 0x22;
        public const byte HCI_READ_RMT_EXT_FEATURES_COMP_EVT = 0x23;
        /// <summary>
        /// From here the codes are written in decimal: 44 is 0x2C. Values 0x24 through 0x2B have no
        /// constant in this list.
        /// </summary>
        public const byte HCI_ESCO_CONNECTION_COMP_EVT = 44;
        public const byte HCI_ESCO_CONNECTION_CHANGED_EVT = 45;
        public const byte HCI_SNIFF_SUB_RATE_EVT = 46;
        public const byte HCI_EXTENDED_INQUIRY_RESULT_EVT = 47;
        public const byte HCI_ENCRYPTION_KEY_REFRESH_COMP_EVT = 48;
        public const byte HCI_IO_CAPABILITY_REQUEST_EVT = 49;
        public const byte HCI_IO_CAPABILITY_RESPONSE_EVT = 50;
        public const byte HCI_USER_CONFIRMATION_REQUEST_EVT = 51;
        public const byte HCI_USER_PASSKEY_REQUEST_EVT = 52;
        public const byte HCI_REMOTE_OOB_DATA_REQUEST_EVT = 53;
        public const byte HCI_SIMPLE_PAIRING_COMPLETE_EVT = 54;
        public const byte HCI_LINK_SUPER_TOUT_CHANGED_EVT = 56;
        public const byte HCI_ENHANCED_FLUSH_COMPLETE_EVT = 57;
        public const byte HCI_USER_PASSKEY_NOTIFY_EVT = 59;
        public const byte HCI_KEYPRESS_NOTIFY_EVT = 60;
        public const byte HCI_RMT_HOST_SUP_FEAT_NOTIFY_EVT = 61;
        public const byte HCI_PHYSICAL_LINK_COMP_EVT = 64;
        public const byte HCI_CHANNEL_SELECTED_EVT = 65;
        public const byte HCI_DISC_PHYSICAL_LINK_COMP_EVT = 66;
        public const byte HCI_PHY_LINK_LOSS_EARLY_WARNING_EVT = 67;
        public const byte HCI_PHY_LINK_RECOVERY_EVT = 68;
        public const byte HCI_LOGICAL_LINK_COMP_EVT = 69;
        public const byte HCI_DISC_LOGICAL_LINK_COMP_EVT = 70;
        public const byte HCI_FLOW_SPEC_MODIFY_COMP_EVT = 71;
        public const byte HCI_NUM_COMPL_DATA_BLOCKS_EVT = 72;
        public const byte HCI_SHORT_RANGE_MODE_COMPLETE_EVT = 76;
        public const byte HCI_AMP_STATUS_CHANGE_EVT = 77;
        public const byte HCI_SET_TRIGGERED_CLOCK_CAPTURE_EVT = 78;
        /// <summary>
        /// 62 is 0x3E, the event code shared by all LE events. The constants that follow, 1 through
        /// 20, are sub-event codes read from the byte after the header
        /// (HCI_EVENT_LE_CONN_CMPL.LeEvtCode), so HCI_BLE_CONN_COMPLETE_EVT = 1 is distinct from
        /// HCI_INQUIRY_COMP_EVT = 1 only by position.
        /// </summary>
        public const byte HCI_BLE_EVENT = (byte)62;
        public const byte HCI_BLE_CONN_COMPLETE_EVT = (byte)1;
        public const byte HCI_BLE_ADV_PKT_RPT_EVT = (byte)2;
        public const byte HCI_BLE_LL_CONN_PARAM_UPD_EVT = (byte)3;
        public const byte HCI_BLE_READ_REMOTE_FEAT_CMPL_EVT = (byte)4;
        public const byte HCI_BLE_LTK_REQ_EVT = (byte)5;
        public const byte HCI_BLE_RC_PARAM_REQ_EVT = (byte)6;
        public const byte HCI_BLE_DATA_LENGTH_CHANGE_EVT = (byte)7;
        /// <summary>
        /// Sub-event codes 8 and 9 have no constant between the data length change and the enhanced
        /// connection complete entries.
        /// </summary>
        public const byte HCI_BLE_ENHANCED_CONN_COMPLETE_EVT = (byte)10;
        public const byte HCI_BLE_DIRECT_ADV_EVT = (byte)11;
        public const byte HCI_BLE_PHY_UPDATE_COMPLETE    = (byte)12;
        public const byte HCI_BLE_EXT_ADV_REPORT_EVT = (byte)13;
        public const byte HCI_BLE_PERIODIC_ADV_SYNC_ESTABLISHED_EVT = (byte)14;
        public const byte HCI_BLE_PERIODIC_ADV_REPORT_EVT = (byte)15;
        public const byte HCI_BLE_PERIODIC_ADV_SYNC_LOST_EVT = (byte)16;
        public const byte HCI_BLE_SCAN_TIMEOUT = (byte)17;
        public const byte HCI_BLE_ADV_SET_TERMINATED_EVT = (byte)18;
        public const byte HCI_BLE_SCAN_REQUEST_RECV_EVT = (byte)19;
        public const byte HCI_BLE_CHANNEL_SELECTION_ALGORITHM_EVT =  (byte)20;
        /// <summary>
        /// A byte count, not an event code, even though it sits among the LE sub-event codes.
        /// </summary>
        public const byte HCI_BLE_CHNL_MAP_SIZE = (byte)5;

        /// <summary>
        /// Back in the main event code space, continuing above 78; these reach 87, the value used
        /// as HCI_EVENT_RSP_LAST.
        /// </summary>
        public const byte HCI_SYNC_TRAIN_COMP_EVT = (byte)79;
        public const byte HCI_SYNC_TRAIN_RECEIVED_EVT = (byte)80;
        public const byte HCI_CLB_RX_DATA_EVT = (byte)81;
        public const byte HCI_CLB_RX_TIMEOUT_EVT = (byte)82;
        public const byte HCI_TRUNCATED_PAGE_COMP_EVT = (byte)83;
        public const byte HCI_SLAVE_PAGE_RESP_TIMEOUT_EVT = (byte)84;
        public const byte HCI_CLB_CHANNEL_CHANGE_EVT = (byte)85;
        public const byte HCI_INQUIRY_RESPONSE_NOTIF = (byte)86;
        public const byte HCI_AUTHENT_PAYLOAD_TOUT_EVT = (byte)87;
        
        /// <summary>
        /// The main event range spans 1..87. LE sub-event codes also fall inside 1..87 numerically,
        /// so a range test alone cannot tell the two apart.
        /// </summary>
        public const byte HCI_EVENT_RSP_LAST	=		(byte)87;
        public const byte HCI_EVENT_RSP_FIRST	=		(byte)1;
        /// <summary>
        /// Same value as HCI_NAP_TRACE_EVT below, so both names match the same EvtCode byte 0xff.
        /// </summary>
        public const byte HCI_VENDOR_SPECIFIC_EVT = (byte)0xff;


        /* Vendor-specified event codes */
        public const byte HCI_VENDOR_RX_TEST_STATISTICS_EVT = (byte)7;
        /// <summary>
        /// This is a static field rather than a const, so any code can reassign it and all readers
        /// share one value. Its initial 36 equals the Pack = 1 size of
        /// HCI_EVENT_RX_TEST_STATISTICS: a 3-byte header, 1 sub-code byte, and 8 × 4 counter bytes.
        /// </summary>
        public static int HCI_VENDOR_RX_TEST_STATISTICS_EVT_LEN = 36;
        /// <summary>
        /// 0xff is also HCI_VENDOR_SPECIFIC_EVT, so both names compare equal to the same event
        /// code.
        /// </summary>
        public const byte HCI_NAP_TRACE_EVT = (byte)0xff;

        /* Command return status codes
         * All event packets with an event code of HCI_COMMAND_COMPLETE_EVT or HCI_COMMAND_STATUS_EVT 
         * have the Status return parameters, which is encoded as follows:
         */
        public const byte HCI_SUCCESS = (byte)0x00;
        /// <summary>
        /// Same value as HCI_SUCCESS, so a status byte of 0 cannot be told apart as success or
        /// pending by value alone; the event type carrying it decides the meaning.
        /// </summary>
        public const byte HCI_PENDING = (byte)0x00;
        public const byte HCI_ERR_ILLEGAL_COMMAND = (byte)0x01;
        public const byte HCI_ERR_NO_CONNECTION = (byte)0x02;
        public const byte HCI_ERR_HW_FAILURE = (byte)0x03;
        public const byte HCI_ERR_PAGE_TIMEOUT = (byte)0x04;
        public const byte HCI_ERR_AUTH_FAILURE = (byte)0x05;
        public const byte HCI_ERR_KEY_MISSING = (byte)0x06;
        public const byte HCI_ERR_MEMORY_FULL = (byte)0x07;
        public const byte HCI_ERR_CONNECTION_TOUT = (byte)0x08;
        public const byte HCI_ERR_MAX_NUM_OF_CONNECTIONS = (byte)0x09;
        public const byte HCI_ERR_MAX_NUM_OF_SCOS = (byte)0x0a;
        public const byte HCI_ERR_CONNECTION_EXISTS = (byte)0x0b;
        public const byte HCI_ERR_COMMAND_DISALLOWED = (byte)0x0c;
        public const byte HCI_ERR_HOST_REJECT_RESOURCES = (byte)0x0d;
        public const byte HCI_ERR_HOST_REJECT_SECURITY = (byte)0x0e;
        public const byte HCI_ERR_HOST_REJECT_DEVICE = (byte)0x0f;
        public const byte HCI_ERR_HOST_TIMEOUT = (byte)0x10;
        public const byte HCI_ERR_UNSUPPORTED_VALUE = (byte)0x11;
        public const byte HCI_ERR_ILLEGAL_PARAMETER_FMT = (byte)0x12;
        public const byte HCI_ERR_PEER_USER = (byte)0x13;
        public const byte HCI_ERR_PEER_LOW_RESOURCES = (byte)0x14;
        public const byte HCI_ERR_PEER_POWER_OFF = (byte)0x15;
        public const byte HCI_ERR_CONN_CAUSE_LOCAL_HOST = (byte)0x16;
        public const byte HCI_ERR_REPEATED_ATTEMPTS = (byte)0x17;
        public const byte HCI_ERR_PAIRING_NOT_ALLOWED = (byte)0x18;
        public const byte HCI_ERR_UNKNOWN_LMP_PDU = (byte)0x19;
        public const byte HCI_ERR_UNSUPPORTED_REM_FEATURE = (byte)0x1a;
        public const byte HCI_ERR_SCO_OFFSET_REJECTED = (byte)0x1b;
        public const byte HCI_ERR_SCO_INTERVAL_REJECTED = (byte)0x1c;
        public const byte HCI_ERR_SCO_AIR_MODE = (byte)0x1d;
        public const byte HCI_ERR_INVALID_LMP_PARAM = (byte)0x1e;
        public const byte HCI_ERR_UNSPECIFIED = (byte)0x1f;
        public const byte HCI_ERR_UNSUPPORTED_LMP_FEATURE = (byte)0x20;
        public const byte HCI_ERR_ROLE_CHANGE_NOT_ALLOWED = (byte)0x21;
        public const byte HCI_ERR_LMP_RESPONSE_TIMEOUT = (byte)0x22;
        public const byte HCI_ERR_LMP_ERR_TRANS_COLLISION = (byte)0x23;
        public const byte HCI_ERR_LMP_PDU_NOT_ALLOWED = (byte)0x24;
        public const byte HCI_ERR_ENCRY_MODE_NOT_ACCEPTABLE = (byte)0x25;
        public const byte HCI_ERR_UNIT_KEY_USED = (byte)0x26;
        public const byte HCI_ERR_QOS_NOT_SUPPORTED = (byte)0x27;
        public const byte HCI_ERR_INSTANT_PASSED = (byte)0x28;
        public const byte HCI_ERR_PAIRING_WITH_UNIT_KEY_NOT_SUPPORTED = (byte)0x29;
        public const byte HCI_ERR_DIFF_TRANSACTION_COLLISION = (byte)0x2a;
        /// <summary>
        /// The UNDEFINED_ placeholders at 0x2B, 0x31 and 0x33 give every value from 0x00 through
        /// 0x43 a name.
        /// </summary>
        public const byte HCI_ERR_UNDEFINED_0x2B = (byte)0x2B;
        public const byte HCI_ERR_QOS_UNACCEPTABLE_PARAM = (byte)0x2C;
        public const byte HCI_ERR_QOS_REJECTED = (byte)0x2D;
        public const byte HCI_ERR_CHAN_CLASSIF_NOT_SUPPORTED = (byte)0x2E;
        public const byte HCI_ERR_INSUFFCIENT_SECURITY = (byte)0x2F;
        public const byte HCI_ERR_PARAM_OUT_OF_RANGE = (byte)0x30;
        public const byte HCI_ERR_UNDEFINED_0x31 = (byte)0x31;
        public const byte HCI_ERR_ROLE_SWITCH_PENDING = (byte)0x32;
        public const byte HCI_ERR_UNDEFINED_0x33 = (byte)0x33;
        public const byte HCI_ERR_RESERVED_SLOT_VIOLATION = (byte)0x34;
        public const byte HCI_ERR_ROLE_SWITCH_FAILED = (byte)0x35;
        public const byte HCI_ERR_INQ_RSP_DATA_TOO_LARGE = (byte)0x36;
        public const byte HCI_ERR_SIMPLE_PAIRING_NOT_SUPPORTED = (byte)0x37;
        public const byte HCI_ERR_HOST_BUSY_PAIRING = (byte)0x38;
        public const byte HCI_ERR_REJ_NO_SUITABLE_CHANNEL = (byte)0x39;
        public const byte HCI_ERR_CONTROLLER_BUSY = (byte)0x3A;
        public const byte HCI_ERR_UNACCEPT_CONN_INTERVAL = (byte)0x3B;
        public const byte HCI_ERR_DIRECTED_ADVERTISING_TIMEOUT = (byte)0x3C;
        public const byte HCI_ERR_CONN_TOUT_DUE_TO_MIC_FAILURE = (byte)0x3D;
        public const byte HCI_ERR_CONN_FAILED_ESTABLISHMENT = (byte)0x3E;
        public const byte HCI_ERR_MAC_CONNECTION_FAILED = (byte)0x3F;
        public const byte HCI_ERR_LT_ADDR_ALREADY_IN_USE = (byte)0x40;
        public const byte HCI_ERR_LT_ADDR_NOT_ALLOCATED = (byte)0x41;
        public const byte HCI_ERR_CLB_NOT_ENABLED = (byte)0x42;
        public const byte HCI_ERR_CLB_DATA_TOO_BIG = (byte)0x43;
        /// <summary>
        /// Equals the last defined error, 0x43, so a test status &lt;= HCI_ERR_MAX_ERR accepts
        /// every code in this list and rejects HCI_HINT_TO_RECREATE_AMP_PHYS_LINK.
        /// </summary>
        public const byte HCI_ERR_MAX_ERR = (byte)0x43;
        /// <summary>
        /// 0xff lies above HCI_ERR_MAX_ERR and is kept outside the numbered error range.
        /// </summary>
        public const byte HCI_HINT_TO_RECREATE_AMP_PHYS_LINK = (byte)0xff;


        /* HCI UART protocol defines first byte of any message as the message
        * type. Following structures defines HCI UART protocol specific data
        */
        public const byte HCI_UART_PREFIX_COMMAND = 0x01;
        /// <summary>
        /// These are the values the UartPrefix field of each struct below carries. Command frames
        /// use 0x01 with HCI_LE_COMMAND_HEADER, ACL data uses 0x02 with HCI_ACL_DATA_PKG_HEADER,
        /// and events use 0x04 with HCI_EVENT_HEADER.
        /// </summary>
        public const byte HCI_UART_PREFIX_ACL_DATA_PKG = 0x02;
        public const byte HCI_UART_PREFIX_SYNC_DATA_PKG = 0x03;
        public const byte HCI_UART_PREFIX_EVENT = 0x04;
        /// <summary>
        /// A fifth packet type alongside the four standard prefixes; no struct in this class starts
        /// with it.
        /// </summary>
        public const byte HCI_UART_PREFIX_WICED_PKG = 0x19; 

        #region Loader Commands and Events

        /// <summary>
        /// Loader codes pack a one-byte group into the high byte and a one-byte code into the low
        /// byte of a 16-bit value.
        /// </summary>
        public const byte HCI_CONTROL_GROUP_MISC = 0xff;     // Miscellaneous Commands group code
        public const byte HCI_CONTROL_COMMAND_CODE_STRLINE = 3;     // Miscellaneous string-line commands group code
        public const byte HCI_CONTROL_EVENT_CODE_STRLINE = 3;     // Miscellaneous string-line events group code
        /// <summary>
        /// 0xFF03 is (HCI_CONTROL_GROUP_MISC &lt;&lt; 8) | HCI_CONTROL_COMMAND_CODE_STRLINE, that
        /// is 0xFF00 | 3. The event code uses the same value, so direction rather than value tells
        /// command from event.
        /// </summary>
        public const UInt16 HCI_CONTROL_MISC_COMMAND_STRLINE = 0xFF03;     // Exec line code
        public const UInt16 HCI_CONTROL_MISC_EVENT_STRLINE = 0xFF03;     // Exec line response code

        public const byte HCI_CONTROL_GROUP_HK = 0xfe;     // Housekeeping Commands group code
        /// <summary>
        /// Housekeeping commands are 0xFE00 | n for n = 1..5, with the high byte equal to
        /// HCI_CONTROL_GROUP_HK.
        /// </summary>
        public const UInt16 HCI_CONTROL_HK_COMMAND_READ = 0xFE01;   // Read housekeeping  item
        public const UInt16 HCI_CONTROL_HK_COMMAND_WRITE = 0xFE02;   // Write housekeeping item
        public const UInt16 HCI_CONTROL_HK_COMMAND_LIST = 0xFE03;   // list of tokens
        public const UInt16 HCI_CONTROL_HK_COMMAND_FACTORY_RESET = 0xFE04;   // factory reset request
        public const UInt16 HCI_CONTROL_HK_COMMAND_GET_TOKEN = 0xFE05;   // fetch Vendor Specific chip data

        /// <summary>
        /// The event codes reuse 0xFE01..0xFE04, overlapping the command codes above. A value must
        /// be read knowing whether it came from or went to the device.
        /// </summary>
        public const UInt16 HCI_CONTROL_HK_EVENT_READ_RESPONSE = 0xFE01;   // Response to read housekeeping  item
        public const UInt16 HCI_CONTROL_HK_EVENT_UPDATE = 0xFE02;   // Write housekeeping item
        public const UInt16 HCI_CONTROL_HK_EVENT_LIST_ITEM = 0xFE03;   // Item found using list token
        public const UInt16 HCI_CONTROL_HK_EVENT_TOKEN_DATA = 0xFE04;   // Vendor Specific Chip Data Event

        /// <summary>
        /// The three flags are separate bits (1, 2, 4), so a single data packet can carry both
        /// START and END, for example 0x03.
        /// </summary>
        public const byte HCI_TOKEN_DATA_FLAG_START = 0x01;    // Flag passed as data flag
        public const byte HCI_TOKEN_DATA_FLAG_END = 0x02;    // Flag passed as data flag
        public const byte HCI_TOKEN_DATA_FLAG_UUID = 0x04;    // The token data is a UUID look for embedded UUIDS

        #endregion

        #region For Sending WICED events to the Host
        /// <summary>
        /// Trace type values 0..3 are listed explicitly, so the numeric value of each member is
        /// fixed and can be written as a raw byte.
        /// </summary>
        public enum wiced_bt_hci_trace_type_t
        {
            HCI_TRACE_EVENT = 0,
            HCI_TRACE_COMMAND = 0x01,
            HCI_TRACE_INCOMING_ACL_DATA = 0x02,
            HCI_TRACE_OUTGOING_ACL_DATA = 0x03
        }
        #endregion

        /// <summary>
        /// With sequential layout and Pack = 1 the fields sit back to back with no padding: 1 + 2 +
        /// 1 = 4 bytes. Every command struct below starts with this header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_LE_COMMAND_HEADER
        {
            public byte UartPrefix; /* HCI UART protocol reqires prefix code */
            /// <summary>
            /// A 16-bit opcode built from a group base plus a command number. Multi-byte fields are
            /// laid out in the machine's byte order, which matches HCI's little-endian order only
            /// on little-endian hosts.
            /// </summary>
            public ushort OpCode;
            /// <summary>
            /// One byte, so a command carries at most 255 parameter bytes. For HCI_CMD_TX_TEST it
            /// would be 20 − 4 = 16.
            /// </summary>
            public byte Size;       /* Parameter total length */
        };

        /// <summary>
        /// Packed to 3 bytes: prefix, event code, parameter length. Every event struct below starts
        /// with it, so the event parameters begin at byte offset 3.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_EVENT_HEADER
        {
            public byte UartPrefix; /* HCI UART protocol reqires prefix code */
            public byte EvtCode;
            public byte Size;       /* Parameter total length */
        };

        /// <summary>
        /// Packed size is 20 bytes: a 4-byte header and 16 parameter bytes. It has no padding, so
        /// the struct can be copied to a byte buffer as a single frame.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_CMD_TX_TEST
        {
            public HCI_LE_COMMAND_HEADER Header;
            /// <summary>
            /// The six-byte address is split into a 4-byte part and a 2-byte part so it stays
            /// inline in the fixed layout. On a little-endian host, address byte 0 lands first on
            /// the wire.
            /// </summary>
            public uint LocalBDAddr0_3;
            public ushort LocalBDAddr4_5;
            public byte Hopping_Mode;
            public byte Frequency;
            public byte Modulation_Type;
            public byte Logical_Channel;
            public byte BB_Packet_Type;
            /// <summary>
            /// The only two-byte field among the test settings; it starts at offset 15 because no
            /// padding is inserted before it.
            /// </summary>
            public ushort BB_Packet_Length;
            public byte Power_In_dBm;
            public byte Tx_Power_Level;
            public byte Power_Table_Index;
        };

        /// <summary>
        /// Packed size is 18 bytes: a 4-byte header and 14 parameter bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_CMD_RX_TEST
        {
            public HCI_LE_COMMAND_HEADER Header;
            /// <summary>
            /// Same 4 + 2 split as the TX test address, covering the six bytes of the remote
            /// address.
            /// </summary>
            public uint RemoteBDAddr0_3;
            public ushort RemoteBDAddr4_5;
            /// <summary>
            /// A 16-bit field directly after the address; with Pack = 1 it sits at offset 10 with
            /// no alignment gap.
            /// </summary>
            public ushort Report_Period;
            public byte Frequency;
            public byte Modulation_Type;
            public byte Logical_Channel;
            public byte BB_Packet_Type;
            public ushort BB_Packet_Length;
        };

        /// <summary>
        /// Packed size is 7 bytes. The packet count is at offset 3, the value
        /// NumHCICommandPacketsIndexOfCmdCmplEvt names for raw buffers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_EVENT_CMD_CMPL
        {
            public HCI_EVENT_HEADER Header;
            /// <summary>
            /// Byte offset 3 in the frame, right after the 3-byte header.
            /// </summary>
            public byte NunHCICmdPkgs;
            /// <summary>
            /// Echoes the opcode of the command being reported, in the same encoding as
            /// HCI_LE_COMMAND_HEADER.OpCode.
            /// </summary>
            public ushort OpCode;
            public byte Status;
        };

        /// <summary>
        /// Also 7 bytes, but the status comes before the packet count here. The count therefore
        /// sits at offset 4, the value NumHCICommandPacketsIndexOfCmdStatusEvt names.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_EVENT_CMD_STATUS
        {
            public HCI_EVENT_HEADER Header;
            /// <summary>
            /// Holds one of the status codes above; 0 is both HCI_SUCCESS and HCI_PENDING.
            /// </summary>
            public byte Status;
            public byte NumHCICmdPkgs;
            public ushort OpCode;
        };

        /// <summary>
        /// Packed size is 7 bytes: header, status, a 2-byte handle and a reason byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_EVENT_DISCONNECTION_CMPL
        {
            public HCI_EVENT_HEADER Header;
            public byte Status;
            /// <summary>
            /// The same handle that appears in the low 12 bits of an ACL header's first word.
            /// </summary>
            public ushort ConnectionHandle;
            /// <summary>
            /// Holds a status code from the HCI_ERR_ list above.
            /// </summary>
            public byte Reason;
        };

        /// <summary>
        /// Packed size is 36 bytes, the same as the initial HCI_VENDOR_RX_TEST_STATISTICS_EVT_LEN.
        /// The eight counters follow the sub-code byte without any alignment padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_EVENT_RX_TEST_STATISTICS
        {
            public HCI_EVENT_HEADER Header;
            /// <summary>
            /// Sits at offset 3, where a vendor event's sub-code is compared against values such as
            /// HCI_VENDOR_RX_TEST_STATISTICS_EVT.
            /// </summary>
            public byte EvtSubCode;
            public UInt32 Sync_Timeout_Count;
            public UInt32 HEC_Error_Count;
            public UInt32 Total_Received_Packets;
            public UInt32 Good_Packets;
            public UInt32 CRC_Error_Packets;
            public UInt32 Total_Received_Bits;
            public UInt32 Good_Bits;
            public UInt32 Error_Bits;
        };

        /// <summary>
        /// Only 4 bytes: the event header and one sub-code byte, with no further parameters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_EVENT_CHIPERASE_IN_PROGRESS
        {
            public HCI_EVENT_HEADER Header;
            public byte EvtSubCode;
        };

        /// <summary>
        /// Packed size is 22 bytes, of which 19 are parameters after the header. The header's event
        /// code would be HCI_BLE_EVENT, and the sub-event is read from LeEvtCode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_EVENT_LE_CONN_CMPL
        {
            public HCI_EVENT_HEADER Header;
	        /* Event code */
             public byte LeEvtCode;
	        /* Status of the connection (success or failure)	*/
	        public byte Status;
	        /*  Connection handle for the new link	*/
	        public ushort ConnectionHandle;
	        /* Role of the local device in the connection	*/
             public byte Role;
	        /* Peer Address type */
	        public byte PeerAddrType;
            /// <summary>
            /// Six separate byte fields keep the address inline in the fixed layout, starting at
            /// offset 10; PeerAddr0 is the first address byte received.
            /// </summary>
            public byte PeerAddr0;  /* Peer Address	*/
            public byte PeerAddr1;
            public byte PeerAddr2;
            public byte PeerAddr3;
            public byte PeerAddr4;
            public byte PeerAddr5;
            /* Connection interval */
	        public ushort ConnInterval;
	        /* Connection latency  */
	        public ushort ConnLatency;
	        /* Supervision timeout */
	        public ushort SupervisionTimeout;
	        /* Clock Accuracy of the peer */
	        public byte Clock_Accuracy;
           
        };

        /// <summary>
        /// Packed size is 29 bytes: a 4-byte header and 25 parameter bytes. There is no padding
        /// between the single-byte and two-byte fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_CMD_LE_CREATE_CONNECTION
        {
            public HCI_LE_COMMAND_HEADER Header;

            /*
            Scan_Interval   Size: 2 Octets (0xXXXX)
            Range: 0x0004 to 0x4000
            Default: 0x0060 (60 ms)
            Time Range: 2.5 ms to 10.24 s
            Time = N * 0.625 msec

            Scan_Window   Size: 2 Octets (0xXXXX)
            Range: 0x0004 to 0x4000
            Default: 0x0030 (30 ms)
            Time Range: 2.5 ms to 10240 ms
            Time = N * 0.625 msec
            */

            public UInt16 LE_Scan_Interval;
            /// <summary>
            /// Per the ranges listed above, the window value is expected to be no larger than the
            /// interval. The struct itself does not enforce this.
            /// </summary>
            public UInt16 LE_Scan_Window;
            public byte InitiatorFilterPolicy;
            public byte Peer_Address_Type;
            /// <summary>
            /// The peer address again uses six inline bytes, here at offsets 12 through 17.
            /// </summary>
            public byte PeerAddr0;
            public byte PeerAddr1;
            public byte PeerAddr2;
            public byte PeerAddr3;
            public byte PeerAddr4;
            public byte PeerAddr5;
            public byte Own_Address_Type;

            /*
            Connection_Interval Min   Size: 2 Octets (0xXXXX)
            Range: 0x0006 to 0x0C80
            Default: 0x0018 (30 ms)
            Time Range: 7.5 ms to 4 s
            Time = N * 1.25 msec

            Connection_Interval Max   Size: 2 Octets (0xXXXX)
            Range: 0x0006 to 0x0C80
            Default: 0x0028 (50 ms)
            Time Range: 7.5ms to 4 s
            Time = N * 1.25 msec

            Conn_Latency   Size: 2 Octets (0xXXXX)
            Range: 0x0000 to 0x01F3
            Default: 0x0000 (0 ms)
            Time Range: 0 to 499

            Supervision_Timeout   Size: 2 Octets (0xXXXX)
            Range: 0x000A to 0x0C80
            Default: 0x0048 (720 ms)
            Time Range: 100 ms to 32 s
            Time = N * 10 msec

            Minimum_CE_Length   Size: 2 Octets (0xXXXX)
            Range: 0x0000 to 0xFFFF
            Default: 0x0000 (0 ms)
            Time Range: 0 ms to 40.9 s
            Time = N * 0.625 msec

            Maximum_CE_Length  Size: 2 Octets (0xXXXX)
            Range: 0x0000 to 0xFFFF
            Default: 0x0000 (0 ms)
            Time Range: 0 ms to 40.9 s
            Time = N * 0.625 msec
             */
            public UInt16 Conn_Interval_Min;
            /// <summary>
            /// Worked value: Conn_Interval_Max = 0x0028 is 40 × 1.25 ms = 50 ms, the default listed
            /// above. Callers are expected to keep Conn_Interval_Min no larger than this.
            /// </summary>
            public UInt16 Conn_Interval_Max;
            public UInt16 Conn_Latency;
            /// <summary>
            /// Units here are 10 ms, unlike the 1.25 ms interval fields: 0x0048 is 72 × 10 = 720
            /// ms.
            /// </summary>
            public UInt16 Supervision_Timeout;
            public UInt16 Minimum_CE_Len;
            public UInt16 Maximum_CE_Len; 
        };


        /// <summary>
        /// A command with no parameters: just the 4-byte header, whose Size would be 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_CMD_LE_READ_BUFFER_SIZE
        {
            public HCI_LE_COMMAND_HEADER Header;
        };

        /// <summary>
        /// Packed size is 10 bytes: the 7-byte command complete frame followed by 3 return bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_EVENT_LE_READ_BUFFER_SIZE_CMD_CMPL
        {
            /// <summary>
            /// Nests the full command complete layout, so the return values start at offset 7 right
            /// after Status.
            /// </summary>
            public HCI_EVENT_CMD_CMPL CmdCmplEvt;
            /* mtu size 2 bytes */
            public ushort HC_LE_ACL_Data_Packet_Length;
            /* Number of packets supported 1 byte */
            public byte HC_Total_Num_LE_ACL_Data_Packets;
        };

        /// <summary>
        /// Packed size is 5 bytes: a prefix and two 16-bit words, with the payload following.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_ACL_DATA_PKG_HEADER
        {
            public byte UartPrefix; /* HCI UART protocol reqires prefix code */
            /// <summary>
            /// The low 12 bits hold the connection handle and the top 4 bits hold flags.
            /// HCI_FORMAT_FIRST_WORD_OF_ACL_DATA produces this word.
            /// </summary>
            public ushort ConnHandle_PB_BC_Flag;
            public ushort DataLength;
        };

        /// <summary>
        /// Packed to 4 bytes: only the header and the handle count are modelled here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HCI_EVENT_NUM_OF_CMPL_PKGS_HEADER
        {
            public HCI_EVENT_HEADER Header;
            /// <summary>
            /// Number of handle entries that follow in the raw event. Each entry has to be read
            /// from the buffer past offset 4.
            /// </summary>
            public byte NumHandles;
        };

        /// <summary>
        /// Evaluates to 3, the byte offset of the packet count in a raw command complete frame that
        /// still starts with its UART prefix. It matches the offset of NunHCICmdPkgs in
        /// HCI_EVENT_CMD_CMPL.
        /// </summary>
        public const Int32 NumHCICommandPacketsIndexOfCmdCmplEvt = (1 + // Uart Packet type
                                                           1 +// Event code
                                                           1);// Parameter total length

        /// <summary>
        /// Evaluates to 4 because the status event puts Status before the count. It matches the
        /// offset of NumHCICmdPkgs in HCI_EVENT_CMD_STATUS.
        /// </summary>
        public const Int32 NumHCICommandPacketsIndexOfCmdStatusEvt = (1 + // Uart Packet type
                                                           1 +// Event code
                                                           1 +// Parameter total length
                                                           1);// Status



        #region HCI Field Manipulation

        /* HCI Command Opcode is composed as OGF & OCF.
         OGF is 6 bits and OCF is 10 bits in a 16 bit field.
         This macro is used to parse the OGF value of 6 bits from a given HCI Command Opcode */
        public byte HCI_OGF(UInt16 p)
        {
            // Masks the top six bits and shifts them down, so the result is 0..63. For example
            // HCI_BLE_CREATE_LL_CONN 0x200D gives 0x2000 >> 10 = 8, and any opcode below 0x0400
            // gives 0.
            return (byte)(((0xFC00 & (p)) >> 10));
        }

        /* HCI Command Opcode is composed as OGF & OCF.
         OGF is 6 bits and OCF is 10 bits in a 16 bit field.
         This macro is used to parse the OCF value of 10 bits from a given HCI Command Opcode */
        public ushort HCI_OCF(UInt16 p)
        {
            // Keeps the low 10 bits, so the result is 0..1023. For example 0x200D gives 0x000D,
            // and 0xFFFF gives 0x03FF.
            return (UInt16)(0x03FF & (p));
        }
        /* Macro to format the first 16 bits of an ACL data packet. 
        4 bits of packet boundary flag(PB) and 2 bits of broadcast flag(BC) has to be 
        OR-ed with the connection handle to obtain the first word of the ACL data. 
        ConnHandle	: Connection Handle
        PB				: Packet boundary flag
        BC				: Broadcast Flag	*/
        public static UInt16 HCI_FORMAT_FIRST_WORD_OF_ACL_DATA(UInt16 ConnHandle)
        {
            // & binds tighter than |, so this computes (handle & 0x0FFF) | 0x2000. Bits 12 and 13
            // are set to binary 10 and bits 14 and 15 are left 0. For example 0x0040 gives 0x2040,
            // and 0x1ABC loses its top nibble to give 0x2ABC.
            return ((UInt16)((ConnHandle) & (UInt16)(0x0FFF) | (0x2 << 12)));
        }

        #endregion

    }
}
