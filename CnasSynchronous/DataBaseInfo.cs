namespace CnasSynchrousModel
{
    /// <summary>
    /// 数据库连接信息
    /// </summary>
    public class DataBaseInfo
    {
        /// <summary>
        /// 服务器地址
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DataBaseName { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
    }
}
