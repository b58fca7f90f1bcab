/*
 * Extension methods for an LCD-capable keyboard: they unpack a packed GIF resource into per-figure
 * streams, build a default flash table, read LCD attributes, and prepare, write and select LCD
 * content over HID. The methods after InitDefaultFlashTable cast the IJmLcd to JmKeyboard and call
 * its HidDevice. WriteLCDMemory reports block progress through the static ProcessPercent delegate.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using UsbHidDevice;


namespace BelteTor
{
    public static class JmLcdInterface
    {
        public delegate void ProcessCallback(int percent);

        /// <summary>
        /// WriteLCDMemory invokes this after each block it writes successfully, passing that
        /// block's percent; when it is null, no progress is reported.
        /// </summary>
        public static ProcessCallback ProcessPercent;
        
        /// <summary>
        /// Parses the stream as one count byte, then for each group a length byte, that many ASCII
        /// name bytes, a four-byte little-endian size, and that many data bytes. Each data run
        /// becomes its own MemoryStream. A null stream leaves GifOrginalStreams untouched;
        /// otherwise the list is replaced.
        /// </summary>
        public static void GetGifStreams<T>(this T lcd, Stream stream)  where T: IJmLcd
        {
            if (stream != null)
            {
                lcd.GifOrginalStreams = new List<Stream>();
                var data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                int start = 0;
                var groupNumb = data[start++];
                for (int i = 0; i < groupNumb; i++)
                {
                    var len = data[start++];
                    var figName = System.Text.Encoding.ASCII.GetString(data, start, len);
                    start += len;
                    // Little-endian: the bytes 0x10 0x02 0x00 0x00 give 0x0210, which is 528 bytes
                    // of figure data.
                    var figCnt = data[start] | data[start + 1] << 8 | data[start + 2] << 16 | data[start + 3] << 24;
                    start += 4;
                    var figData = new byte[figCnt];
                    Buffer.BlockCopy(data, start, figData, 0, figCnt);
                    Stream figStream = new MemoryStream(figData);
                    lcd.GifOrginalStreams.Add(figStream);
                    start += figCnt;
                }
            }
        }
        /// <summary>
        /// Creates one VideoParam per video, with its address taken from address[i] and MaxCount
        /// set to 64, so address needs at least videoNumb entries. The remaining arguments pass
        /// straight into FlashTable.
        /// </summary>
        public static void InitDefaultFlashTable<T>(this T lcd, UInt32 freamsize, Byte maxVideoNumb,
                                                byte activeId, byte videoNumb, UInt32[] address) where T:IJmLcd
        {
            var videoParams = new List<TgUsbHidDevice.VideoParam>();
            for (int i = 0; i < videoNumb; i++)
            {
                TgUsbHidDevice.VideoParam v = new TgUsbHidDevice.VideoParam();
                v.Address = address[i];
                v.MaxCount = 64;
                videoParams.Add(v);
            }
            lcd.DefaultFlashTable = new TgUsbHidDevice.FlashTable(freamsize,maxVideoNumb,activeId,videoNumb,videoParams);
        }
        public static bool GetLcdInformation<T>(this T lcd, ref JmUsbHidDevice.LcdAttr lcdAttr) where T:IJmLcd
        {
            JmKeyboard jmDevice = lcd as JmKeyboard;
            // Reading into a temporary means lcdAttr and CurrentLcdInfor change only on success;
            // on failure the caller's value is left as it was.
            JmUsbHidDevice.LcdAttr tempAttr = new JmUsbHidDevice.LcdAttr();
            bool success = jmDevice.HidDevice.ReadLcdInformation(ref tempAttr);
            if (success)
            {
                lcdAttr = tempAttr;
                lcd.CurrentLcdInfor = tempAttr;
            }
            return success;
        }
        public static bool WriteLCDPrepare<T>(this T lcd, byte lcdType, byte groudId, UInt16 width, UInt16 height, int gifStartAddress, UInt16 delay,
            byte frameCnt) where T :IJmLcd
        {
            JmKeyboard jmDev = lcd as JmKeyboard;
            jmDev.CheckActive2();
            delay = 30;
            bool ret =  false;

            // Dispatcher.CurrentDispatcher belongs to the calling thread and Invoke runs
            // synchronously, so ret is set before it is returned.
            Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {

                ret = jmDev.HidDevice.WriteLCDPrepare(lcdType, groudId, width, height, gifStartAddress, delay, frameCnt);
            }));
            return ret;
        }
        /// <summary>
        /// Writes data in max_count-byte blocks at increasing addresses. Each block is tried at
        /// most twice. Writing stops at a block that fails both tries, so the result is true only
        /// when every block was written.
        /// </summary>
        public static bool WriteLCDMemory<T>(this T lcd, int addr, Byte[] data, Action<int> PercentCallBack, int max_count = 32)  where T:IJmLcd
        {
            JmKeyboard jmDev = lcd as JmKeyboard;
            bool ret = false;
            if (jmDev != null)
            {
                // Ceiling division: 100 bytes with max_count 32 gives count 3 and a remainder, so
                // real_count is 4, with blocks at indexes 0, 32, 64 and 96 and the last holding 4
                // bytes. Empty data yields zero blocks and a false result.
                int count = data.Length / max_count;
                int real_count = (data.Length % max_count == 0) ? count : count + 1;

                int index = 0;
                for (int i = 0; i < real_count; ++i)
                {
                    // Progress is the truncated share already sent before this block, so the block
                    // at index 64 of 100 bytes reports 64.
                    Byte percent = (Byte)(index * 1.0 / data.Length * 100.0);
                    int real_max_count = (i == (real_count - 1)) ? 160 : max_count;
                    Byte[] newData = (i == (real_count - 1)) ? new Byte[data.Length - index] : new Byte[real_max_count];
                    Array.Copy(data, index, newData, 0, newData.Length);
                    int j = 0;
                    do
                    {
                        // The last block always reports 100 and waits 500 ms before each try.
                        if (i == real_count - 1)
                        {
                            percent = 100;
                            System.Threading.Thread.Sleep(500);
                        }
                        ret = jmDev.HidDevice.WriteLCDMemory(addr + index, (byte)real_max_count, percent, newData);
                        if (!ret)
                        {
                            j++;
                        }
                        else 
                        {
                            if (ProcessPercent != null)
                            {
                                ProcessPercent(percent);
                            }
                        }
                    } while (j < 2 && !ret);
                    if (!ret)
                    {
                        break;
                    }
                    // Advances by max_count to the next block.
                    index += max_count;
                }
            }
            return ret;
        }

        public static bool SetLcdIndex<T>(this T lcd, int index) where T:IJmLcd
        {
            JmKeyboard jmDev = lcd as JmKeyboard;
            bool ret = false;
            // Returns false without sending anything when lcd is not a JmKeyboard; WriteLCDMemory
            // does the same.
            if (jmDev != null)
            {
                ret = jmDev.HidDevice.SetLcdIndex(index);
            }
            return ret;
        }

    }
}
