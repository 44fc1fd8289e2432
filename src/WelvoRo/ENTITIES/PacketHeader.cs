namespace WelvoRo.ENTITIES
{
    /// <summary>
    /// Every field is a string, including the time, length and count values.
    /// </summary>
    public class PacketHeader
    {
        /// <summary>
        /// 수신 패킷 명령문
        /// </summary>
        public string strCmd { get; set; }
        /// <summary>
        /// POP Board ID
        /// </summary>
        public string strPointNum { get; set; }
        /// <summary>
        /// 액티브 경광등 state 정보
        /// </summary>
        public string strActive { get; set; }
        /// <summary>
        /// 전송예정 timestamp
        /// </summary>
        public string strTime { get; set; }
        /// <summary>
        /// 전송할 데이터 길이
        /// </summary>
        public string strDataLen { get; set; }
        /// <summary>
        /// 전송할 데이터
        /// </summary>
        public string strData { get; set; }
        /// <summary>
        /// 데이터 row
        /// </summary>
        public string strCount{ get; set; }
        public string strIP { get; set; }
    }
}
