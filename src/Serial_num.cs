namespace RS485_HUB
{
    /// <summary>
    /// 设备序列号（CPU ID）
    /// </summary>
    public class Serial_num
    {
        public uint[] cpu_id = new uint[3];
    }
}
