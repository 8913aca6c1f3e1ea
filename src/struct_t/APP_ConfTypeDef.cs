namespace RS485_HUB.struct_t
{
    using System;
    using System.Linq;
    using System.IO;

    [Serializable]
    public class APP_ConfTypeDef
    {
        public USART_ConfTypeDef Usart1_Conf;
        public USART_ConfTypeDef Usart2_Conf;
        public USART_ConfTypeDef Usart3_Conf;
        public USART_ConfTypeDef Usart4_Conf;
        public USART_ConfTypeDef Usart5_Conf;
        public byte Address_length;
        public byte Priority_Channel;
        public byte Addr_Offset;
        public byte RunModel;

        /// <summary>
        /// Writes the five port blocks in order 1 to 5, then the four hub-wide bytes. Deserialize
        /// reads back in this same order, so fields must not be reordered.
        /// </summary>
        public byte[] Serialize()
        {
            using (MemoryStream m = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(m))
                {
                    // Each port must be assigned first; a null port throws NullReferenceException.
                    writer.Write(this.Usart1_Conf.Serialize());
                    writer.Write(this.Usart2_Conf.Serialize());
                    writer.Write(this.Usart3_Conf.Serialize());
                    writer.Write(this.Usart4_Conf.Serialize());
                    writer.Write(this.Usart5_Conf.Serialize());
                    writer.Write(this.Address_length);       // 1字节：当前设置的地址长度
                    writer.Write(this.Priority_Channel);    // 1字节：当前优先通道
                    writer.Write(this.Addr_Offset);          // 1字节：地址偏移量
                    writer.Write(this.RunModel);             // 1字节：运行模式
                }
                return m.ToArray();
            }
        }
    }
}
