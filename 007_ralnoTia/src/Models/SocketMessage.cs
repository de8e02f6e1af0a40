namespace ralnoTia.Models
{
    /// <summary>
    /// WebSocket客户端和服务端进行数据传输时统一的数据格式
    /// </summary>
    public class SocketMessage
    {
        /// <summary>
        /// Codes sent straight to the websocket clients
        /// </summary>
        public enum SocketEvent { InitAll = 10 }

        /// <summary>
        /// 状态码
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// 一般存储状态信息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 实际传输数据
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// 描述信息
        /// </summary>
        public string Description { get; set; }
    }
}
