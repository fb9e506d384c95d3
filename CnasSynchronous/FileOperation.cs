/*
 * Loads the CNAS database connection settings by XML-deserialising a DataBaseInfo from
 * LocalCnasDB.xml in the program directory. A missing file, unreadable file or malformed XML all
 * yield null rather than an exception.
 */
using CnasSynchrousModel;
using System;
using System.IO;
using System.Xml.Serialization;

namespace CnasSynchronousCommon
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class FileOperation
    {
        /// <summary>
        /// 读取程序目录下 LocalCnasDB.xml 中的本地CNAS数据库信息，读取失败时返回 null
        /// </summary>
        public static DataBaseInfo GetLocalCnasDB()
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalCnasDB.xml");
                using (FileStream stream = File.OpenRead(path))
                {
                    // XmlSerializer expects a DataBaseInfo root element and matches child elements
                    // to the public properties by name. Elements that are absent leave their
                    // properties at default values: null strings and Port 0.
                    return (DataBaseInfo)new XmlSerializer(typeof(DataBaseInfo)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
