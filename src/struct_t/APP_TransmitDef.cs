/*
 * Converts the whole hub record (board config, app info and app config) to and from one byte
 * block. Serialize joins the outputs of the three parts' own Serialize methods. Deserialize walks
 * the same layout field by field with a single BinaryReader, so any change to a part's field order
 * or array size must be made in both places. The union class pairs the structured record with a
 * raw buffer of UtilParam.ALL_CONF_NUM bytes, and nothing here copies between the two.
 */
namespace RS485_HUB.struct_t
{
    using System;
    using System.Linq;
    using System.IO;



    public class APP_TransmitDef_union
    {

        public APP_TransmitDef App_transmit;

        /// <summary>
        /// Raw buffer sized by UtilParam.ALL_CONF_NUM. It is separate from App_transmit, so
        /// updating one leaves the other unchanged.
        /// </summary>
        public byte[] data = new byte[UtilParam.ALL_CONF_NUM];
    }


    [Serializable]
    public class APP_TransmitDef
    {
        public BOARD_CFG_Type boardCfgUnion;
        public App_InfoTypeDef appInfoTypeDef;
        public APP_ConfTypeDef appConfTypeDef;

        /// <summary>
        /// Board config, then app info, then app config; Deserialize depends on this exact order.
        /// </summary>
        public byte[] Serialize()
        {
            using (MemoryStream m = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(m))
                {
                    // Each of the three fields must be non-null, because its Serialize method is
                    // called directly.
                    writer.Write(this.boardCfgUnion.Serialize());
                    writer.Write(this.appInfoTypeDef.Serialize());
                    writer.Write(this.appConfTypeDef.Serialize());
                }
                return m.ToArray();
            }
        }

        /// <summary>
        /// Builds and returns a new object and leaves this instance unchanged. Reading stops after
        /// the last field, so any trailing bytes in data are ignored, and a ReadByte past the end
        /// throws EndOfStreamException.
        /// </summary>
        public APP_TransmitDef Deserialize(byte[] data)
        {
            APP_TransmitDef deserializeDef = new APP_TransmitDef();
            using (MemoryStream m = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(m))
                {
                    deserializeDef.boardCfgUnion = new BOARD_CFG_Type();
                    // Board config: 4 version bytes, 4 date bytes, three reserved bytes and the
                    // update flag, 12 bytes in all, matching BOARD_CFG_Type.Serialize.
                    deserializeDef.boardCfgUnion.version = reader.ReadBytes(4);
                    deserializeDef.boardCfgUnion.Date = reader.ReadBytes(4);
                    deserializeDef.boardCfgUnion.Reserved1 = reader.ReadByte(); 
                    deserializeDef.boardCfgUnion.Reserved2 = reader.ReadByte();
                    deserializeDef.boardCfgUnion.Reserved3 = reader.ReadByte();
                    deserializeDef.boardCfgUnion.update_flag = reader.ReadByte(); 

                    deserializeDef.appInfoTypeDef = new App_InfoTypeDef();
                    deserializeDef.appInfoTypeDef.Version = reader.ReadBytes(4); 
                    deserializeDef.appInfoTypeDef.DeviceModel = reader.ReadBytes(12);
                    deserializeDef.appInfoTypeDef.Date = reader.ReadBytes(4);
                    byte[] tempUintBytes;
                    // Each cpu_id word's four bytes go into tempUintBytes in reverse order, so the
                    // first byte read lands at index 3, before Util.bytesTouInt2 turns them into
                    // the uint.
                    for (int i = 0; i < 3; i++)
                    {
                        tempUintBytes = new byte[4];
                        tempUintBytes[3] = reader.ReadByte();
                        tempUintBytes[2] = reader.ReadByte();
                        tempUintBytes[1] = reader.ReadByte();
                        tempUintBytes[0] = reader.ReadByte();
                        deserializeDef.appInfoTypeDef.cpu_id[i] = Util.bytesTouInt2(tempUintBytes, 0);
                    }

                    deserializeDef.appConfTypeDef = new APP_ConfTypeDef();
                    deserializeDef.appConfTypeDef.Usart1_Conf = new USART_ConfTypeDef();
                    deserializeDef.appConfTypeDef.Usart2_Conf = new USART_ConfTypeDef();
                    deserializeDef.appConfTypeDef.Usart3_Conf = new USART_ConfTypeDef();
                    deserializeDef.appConfTypeDef.Usart4_Conf = new USART_ConfTypeDef();
                    deserializeDef.appConfTypeDef.Usart5_Conf = new USART_ConfTypeDef();
                    // USART_ConfTypeDef is a class, so arr holds the same objects as the five
                    // fields, and filling arr[usartIndex] fills Usart1_Conf to Usart5_Conf in port
                    // order 1 to 5.
                    USART_ConfTypeDef[] arr = new USART_ConfTypeDef[]{ deserializeDef.appConfTypeDef.Usart1_Conf ,deserializeDef.appConfTypeDef.Usart2_Conf ,
                                                                       deserializeDef.appConfTypeDef.Usart3_Conf ,deserializeDef.appConfTypeDef.Usart4_Conf ,
                                                                       deserializeDef.appConfTypeDef.Usart5_Conf };
                    for (int usartIndex = 0; usartIndex < arr.Length; usartIndex++)
                    {
                        arr[usartIndex].OpenAddressValid = reader.ReadByte(); 
                        arr[usartIndex].Parity = reader.ReadByte(); 
                        arr[usartIndex].WordLength = reader.ReadByte();
                        arr[usartIndex].StopBite = reader.ReadByte();

                        tempUintBytes = reader.ReadBytes(2);
                        // The two bytes are combined low byte first, matching BinaryWriter's
                        // little-endian UInt16; for example, bytes 0x34, 0x12 give 0x1234.
                        arr[usartIndex].OutTime = (UInt16)((tempUintBytes[1] << 8) + tempUintBytes[0]);

                        tempUintBytes = reader.ReadBytes(2);
                        arr[usartIndex].PackTime = (UInt16)((tempUintBytes[1] << 8) + tempUintBytes[0]);

                        // The counts come from Usart1_Conf's arrays, which match every port's
                        // because each instance sizes them from the same UtilParam constants.
                        for (int i = 0; i < deserializeDef.appConfTypeDef.Usart1_Conf.AddrMask.Length; i++)
                        {
                            tempUintBytes = reader.ReadBytes(2);
                            arr[usartIndex].AddrMask[i] = (UInt16)((tempUintBytes[1] << 8) + tempUintBytes[0]);
                        }

                        for (int i = 0; i < deserializeDef.appConfTypeDef.Usart1_Conf.Addr.Length; i++)
                        {
                            tempUintBytes = reader.ReadBytes(2);
                            arr[usartIndex].Addr[i] = (UInt16)((tempUintBytes[1] << 8) + tempUintBytes[0]);
                        }

                        for (int i = 0; i < deserializeDef.appConfTypeDef.Usart1_Conf.WhiteList.Length; i++)
                        {
                            tempUintBytes = reader.ReadBytes(2);
                            arr[usartIndex].WhiteList[i] = (UInt16)((tempUintBytes[1] << 8) + tempUintBytes[0]);
                        }
                        // The baud rate bytes are reversed the same way as cpu_id before
                        // conversion.
                        tempUintBytes = new byte[4];
                        tempUintBytes[3] = reader.ReadByte();
                        tempUintBytes[2] = reader.ReadByte();
                        tempUintBytes[1] = reader.ReadByte();
                        tempUintBytes[0] = reader.ReadByte();
                        arr[usartIndex].BaudRate = Util.bytesTouInt2(tempUintBytes, 0);
                    }
                    // The four hub-wide bytes follow the fifth port block, in the order
                    // APP_ConfTypeDef.Serialize writes them.
                    deserializeDef.appConfTypeDef.Address_length = reader.ReadByte(); 
                    deserializeDef.appConfTypeDef.Priority_Channel = reader.ReadByte();
                    deserializeDef.appConfTypeDef.Addr_Offset = reader.ReadByte();
                    deserializeDef.appConfTypeDef.RunModel = reader.ReadByte();
                }
            }
            return deserializeDef;
        }
    }

}
