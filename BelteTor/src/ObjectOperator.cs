/*
 * Static helpers that turn objects into bytes and back. They cover BinaryFormatter serialization
 * of [Serializable] object graphs, a deep copy made by serializing and then deserializing, and
 * Marshal-based conversion between structs and their raw unmanaged byte layout. ObjectToBytes and
 * BytesToObject show failures in a message box and return null. Clone, GetByte and the struct
 * converters let exceptions propagate to the caller.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;

namespace BelteTor
{
    /// <summary>
    /// 对象操作类(序列化/反序列化/Clone/&转换)
    /// </summary>
    public static class ObjectOperator
    {
        /// <summary>
        /// 将对象序列化为内存字节数组,在序列化之前一定要在需要序列化的数据对象上加上[Serializable],否则将会序列化失败。
        /// </summary>
        /// <param name="obj">对象(内部对象也一定要加上[Serializable]</param>
        /// <returns>内存字节流</returns>
        public static byte[] ObjectToBytes(object obj)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    IFormatter formater = new BinaryFormatter();
                    formater.Serialize(ms, obj);
                    // GetBuffer returns the stream's whole internal array, which can be longer
                    // than the bytes written. GetByte uses ToArray instead, which returns exactly
                    // the written length.
                    return ms.GetBuffer();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 将内存中的字节流反序列化为对象
        /// </summary>
        /// <param name="Bytes">字节流</param>
        /// <returns>内部对象(返回Object要手动转化为你要得到的对象)</returns>
        public static object BytesToObject(Byte[] Bytes)
        {
            try
            {
                // The caller must cast the result. Null means deserialization failed.
                using (MemoryStream ms = new MemoryStream(Bytes))
                {
                    IFormatter formater = new BinaryFormatter();
                    return formater.Deserialize(ms);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 通过反序列化,实现通用Object的深Clone方法思路,使用如变量 = ObjectOperator.Clone(变量);
        /// </summary>
        /// <typeparam name="T">传入要Clone的变量</typeparam>
        /// <param name="RealObject">变量</param>
        /// <returns>返回Clone是得变量,转换转型你所需要的对象</returns>
        public static T Clone<T>(T RealObject)
        {
            using (Stream objectStream = new MemoryStream())
            {
                //利用 System.Runtime.Serialization序列化与反序列化完成引用对象的复制  
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(objectStream, RealObject);
                // Rewinds to the start; without this, Deserialize would read from the end of the
                // stream.
                objectStream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(objectStream);
            }
        }

        /// <summary>  
        /// 将结构类型转换为字节数组  
        /// </summary>  
        /// <typeparam name="T">结构</typeparam>  
        /// <param name="structure">结构对象</param>  
        /// <returns>字节数组</returns>  
        public static byte[] StructureToByte<T>(T structure)
        {
            // The byte count is the marshaled size of T, which can differ from its managed size.
            int size = Marshal.SizeOf(typeof(T));
            byte[] buffer = new byte[size];

            IntPtr bufferIntPtr = Marshal.AllocHGlobal(size);
            try
            {
                // false means the freshly allocated block holds no old structure that must be
                // freed first.
                Marshal.StructureToPtr<T>(structure, bufferIntPtr, false);
                Marshal.Copy(bufferIntPtr, buffer, 0, size);
            }
            finally
            {
                // The unmanaged memory is released even if marshaling throws.
                Marshal.FreeHGlobal(bufferIntPtr);
            }

            return buffer;
        }

        /// <summary>  
        /// 将byte数组转换为结构类型T对象  
        /// </summary>  
        /// <typeparam name="T">结构</typeparam>  
        /// <param name="dataBuffer">byte数组</param>  
        /// <returns>需要结构类型T</returns>  
        public static T ByteToStructure<T>(byte[] dataBuffer)
        {
            object structure = null;
            int size = Marshal.SizeOf(typeof(T));
            IntPtr allocIntPtr = Marshal.AllocHGlobal(size);
            try
            {
                // Copies exactly the marshaled size of T from the start of dataBuffer. A shorter
                // array throws, and any extra bytes are ignored.
                Marshal.Copy(dataBuffer, 0, allocIntPtr, size);
                structure = Marshal.PtrToStructure(allocIntPtr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(allocIntPtr);
            }
            return (T)structure;
        }

        /// <summary>  
        /// 序列化指定的实体类转换为字节
        /// </summary>  
        public static byte[] GetByte<T>(T obj)
        {
            //序列化  
            MemoryStream mStream = new MemoryStream();
            //序列化  
            BinaryFormatter mFormatter = new BinaryFormatter();
            mFormatter.Serialize(mStream, obj);
            // ToArray returns only the bytes actually written.
            byte[] b = mStream.ToArray();
            mStream.Close();
            mStream.Dispose();
            return b;
        }
    }
}
