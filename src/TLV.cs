/*
 * Represents one type-length-value record of a static section and converts it between raw bytes
 * and fields. Both layouts use a three-byte head followed by the value. An app TLV head is the
 * item and then a 16-bit little-endian length. An org TLV head is the item, a group byte and an
 * 8-bit length. New parses one record at an offset, ToBytes writes it back, and Size gives the
 * head-plus-value span that callers add to step through a byte run; the Is* predicates classify
 * records, and the New* factories build records to insert.
 */
using System;

namespace BravoNix
{
    public class TLV
    {
        /// <summary>
        /// Selects the head layout that New and ToBytes use, and which of the Is* checks can match.
        /// </summary>
        public Boolean isAppTlv;
        public byte item;
        public byte groupId;
        /// <summary>
        /// Byte count of value; for org TLVs ToBytes writes only the low byte of it.
        /// </summary>
        public ushort length;
        /// <summary>
        /// Must hold at least length bytes, since ToBytes copies exactly length bytes from it.
        /// </summary>
        public byte[] value;

        /// <summary>
        /// The device address record in org layout is item 0 in group 3.
        /// </summary>
        public const byte ORGTLV_BDA_ITEM = 0;
        public const byte ORGTLV_BDA_GROUP = 3;
        /// <summary>
        /// An org record with this item and group 0 makes ParseSSBytes read all later records in
        /// app layout.
        /// </summary>
        public const byte ORGTLV_TERMINATE_ITEM = 0xFE;

        public const byte APPTLV_BDA_ITEM = 0x40;
        public const byte APPTLV_UUID_ITEM = 0xE0;
        public const byte APPTLV_OOB_ITEM = 0xE1;

        public override string ToString()
        {
            if (isAppTlv)
            {
                return "App item " + item.ToString("X02") + " len 0x" + length.ToString("X04") + " data " + BLEMeshSupport.DumpBytes(value);
            }
            else
            {
                return "Org item " + item.ToString("X02") + " group " + groupId.ToString("X02") + " len 0x" + length.ToString("X02") + " data " + BLEMeshSupport.DumpBytes(value);
            }
        }
        /// <summary>
        /// Example: an app TLV with item 0xE0 and length 16 becomes E0 10 00 followed by the 16
        /// value bytes; an org TLV with item 0, group 3 and length 6 becomes 00 03 06 followed by 6
        /// bytes.
        /// </summary>
        public byte[] ToBytes() 
        {
            byte[] bytes = new byte[length + 3];
            // BlockCopy throws if value is shorter than length.
            Buffer.BlockCopy(this.value, 0, bytes, 3, this.length);
            bytes[0] = this.item;
            if (isAppTlv)
            {
                bytes[1] = (byte)((this.length >> 0) & 0xFF);
                bytes[2] = (byte)((this.length >> 8) & 0xFF);
            }
            else
            {
                bytes[1] = this.groupId;
                bytes[2] = (byte)this.length;
            }
            return bytes;        
        }
        /// <summary>
        /// Head plus value; ParseSSBytes and UpdateSSBytes add this to an offset to reach the next
        /// record.
        /// </summary>
        public UInt16 Size() { return (UInt16)(this.length + 3); }
        /// <summary>
        /// Checks only item and a zero length, not group or layout.
        /// </summary>
        public Boolean IsTerminater() { return (this.length==0 && this.item == ORGTLV_TERMINATE_ITEM); }
        /// <summary>
        /// Requires exactly 6 bytes; the app layout matches item 0x40, the org layout needs group 3
        /// and item 0.
        /// </summary>
        public Boolean IsBDA() { return (this.length == 6 && ((this.isAppTlv && this.item == APPTLV_BDA_ITEM) || (!this.isAppTlv && this.groupId == ORGTLV_BDA_GROUP && this.item == ORGTLV_BDA_ITEM))); }
        public Boolean IsOOB() { return (this.length == 16 && this.isAppTlv && this.item == APPTLV_OOB_ITEM); }
        public Boolean IsUUID() { return (this.length == 16 && this.isAppTlv && this.item == APPTLV_UUID_ITEM); }
        /// <summary>
        /// The caller must leave at least three bytes from offset, because the head reads are not
        /// bounds-checked. If the declared value runs past the array, the error is reported and
        /// null is returned; e.g. head E0 10 00 at offset 0 of a 10-byte array declares 16 bytes,
        /// and 0+3+16 &gt; 10.
        /// </summary>
        public static TLV New(Boolean isAppTlv, byte[] tlvs_bytes, int offset)
        {
            TLV ret = new TLV();
            ret.isAppTlv = isAppTlv;
            if (isAppTlv)
            {
                ret.item = tlvs_bytes[offset];
                ret.groupId = 0;
                // Low byte first: bytes 0x10, 0x00 give length 16.
                ret.length = (ushort)(((tlvs_bytes[offset + 2]) << 8) + (tlvs_bytes[offset + 1]));
            }
            else
            {
                ret.item = tlvs_bytes[offset];
                ret.groupId = tlvs_bytes[offset + 1];
                ret.length = (tlvs_bytes[offset + 2]);
            }
            if(offset +3 +ret.length > tlvs_bytes.Length)
            {
                WICEDHexFile.ShowErrorMsg("Failed to parse AppTLV from ss bytes offset "+offset);
                return null;
            }
            // The value is copied into a new array, so the record does not share storage with
            // tlvs_bytes.
            ret.value = new byte[ret.length];
            Buffer.BlockCopy(tlvs_bytes, (offset + 3), ret.value, 0, ret.length);
            return ret;
        }
        public static TLV NewTerminater()
        {
            return new TLV() { isAppTlv = false, item = TLV.ORGTLV_TERMINATE_ITEM, groupId = 0, length = 0, value = new byte[0] };
        }
        /// <summary>
        /// With null, 16 bytes come from BLEMeshSupport.GenUUID4Bytes. Otherwise the given array
        /// itself becomes value, so later writes to it show in the record. length is set to 16
        /// whatever the array's size.
        /// </summary>
        public static TLV NewUUID(byte[] uuid = null)
        {
            if (uuid == null)
            {
                //Generate random uuid
                uuid = BLEMeshSupport.GenUUID4Bytes();
            }
            return new TLV() { isAppTlv = true, item = TLV.APPTLV_UUID_ITEM, groupId = 0, length = 16, value = uuid };
        }
        /// <summary>
        /// Same rules as NewUUID: null asks BLEMeshSupport for 16 fresh bytes, and a given array is
        /// used as value without copying.
        /// </summary>
        public static TLV NewOOB(byte[] oob = null)
        {
            if (oob == null)
            {
                //Generate random OOB
                oob = BLEMeshSupport.GenOOBBytes();
            }
            return new TLV() { isAppTlv = true, item = TLV.APPTLV_OOB_ITEM, groupId = 0, length = 16, value = oob };
        }
    }
}
