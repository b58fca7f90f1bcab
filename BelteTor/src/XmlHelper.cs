using System;
using System.IO;
using System.Xml.Serialization;

namespace BelteTor
{
    /// <summary>
    /// 实现类对象的xml序列化
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// 保存类对象到xml文件
        /// </summary>
        /// <typeparam name="T">类的类型</typeparam>
        /// <param name="obj">类实例</param>
        /// <param name="fileName">保存的文件名</param> 
        /// <returns>true or fail</returns>
        public static bool SaveObjectAsXml<T>(T obj, string fileName)
        {
            try
            {
                // FileMode.Create truncates an existing file before serializing. A failed write
                // leaves it empty or partial.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    XmlSerializer formatter = new XmlSerializer(typeof(T));
                    formatter.Serialize(fs, obj);
                    fs.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Errors are rethrown after logging, so this method never returns false.
                throw;
            }
        }

        /// <summary>
        /// Xml文件反序列化为类实例
        /// </summary>
        /// <typeparam name="T">类的类型</typeparam>
        /// <param name="fileName">xml文件物理路径</param>
        /// <returns>类实例</returns>
        public static T DecodeXml<T>(string fileName)
        {
            // A missing file gives default(T), which is null for reference types. Any read or XML
            // error is rethrown to the caller.
            if (!File.Exists(fileName))
                return default(T);

            FileStream sr = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            try
            {
                XmlSerializer format = new XmlSerializer(typeof(T));
                T obj = (T)format.Deserialize(sr);
                sr.Close();
                return obj;
            }
            catch (Exception e)
            {
                sr.Close();
                throw e;
            }
        }

        /// <summary>
        /// Xml资源流反序列化为类实例
        /// </summary>
        /// <typeparam name="T">类的类型</typeparam>
        /// <param name="stream">程序集内嵌资源流</param>
        /// <returns>类实例</returns>
        public static T DecodeXmlFromResource<T>(Stream stream)
        {
            using (stream)
            {
                XmlSerializer format = new XmlSerializer(typeof(T));
                return (T)format.Deserialize(stream);
            }
        }
    }
}
