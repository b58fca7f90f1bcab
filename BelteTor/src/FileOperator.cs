/*
 * Static Windows helpers that search directories for files with one extension, read
 * installed-program entries from the HKEY_LOCAL_MACHINE uninstall registry keys, and turn shell
 * icons into WPF images. The two file searches walk a directory's entries, keep files whose
 * extension matches in any letter case, and recurse into subdirectories when asked. Both report
 * exceptions through a message box. The registry readers open each uninstall subkey and filter it
 * by its DisplayName, ReleaseType, UninstallString or DisplayIcon values. GetIcon asks
 * SHGetFileInfo for an icon handle, builds an ImageSource from it and then releases the handle
 * with DestroyIcon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

/// <summary>
/// 文件操作类
/// </summary>
/// 
namespace BelteTor
{
    public static class FileOperator
    {
        /// <summary>
        /// 取得指定路经的关联图标
        /// </summary>
        /// <param name="filePath">路径</param>
        /// <param name="fileAttributes"></param>
        /// <param name="fileInfo"></param>
        /// <param name="fileInfoSize"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo", SetLastError = true)]
        public static extern int SHGetFileInfo(string filePath, uint fileAttributes, ref SHFILEINFO fileInfo, uint fileInfoSize, uint flags);
        /// <summary>
        /// SHGetFileInfo flag bits that GetIcon ORs together. The large-icon bit is zero, so a
        /// large icon is returned whenever the small bit is absent.
        /// </summary>
        const uint SHGFI_ICON = 0x100;     // get wsIcon 
        const uint SHGFI_LARGEICON = 0x0;   // wsIcon size >= 32X32 
        const uint SHGFI_SMALLICON = 0x1;   // wsIcon size == 16X16 

        /// <summary>
        /// With this flag the shell uses the attributes passed in instead of reading the file, so
        /// GetIcon can get an icon for a path that does not exist.
        /// </summary>
        const uint SHGFI_USEFILEATTRIBUTES = 0x10;  // use new file, so read file properties
        /// <summary>
        /// Attribute values passed as SHGetFileInfo's second argument when SHGFI_USEFILEATTRIBUTES
        /// is set.
        /// </summary>
        const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        const uint SHGFI_DISPLAYNAME = 0x200;
        /// <summary>
        /// Frees an icon handle. GetIcon calls it on each handle it turns into an image.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "DestroyIcon", SetLastError = true)]

        public static extern bool DestroyIcon(IntPtr hIcon);
        //SHGetFileInfo入参

        public struct SHFILEINFO
        {
            /// <summary>
            /// The field order and the fixed string sizes must match the native SHFILEINFO layout,
            /// because Marshal.SizeOf of this struct is passed to the shell as the buffer size.
            /// </summary>
            public IntPtr hIcon;    //图标句柄
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// Inline buffer of 260 characters, the native MAX_PATH size used for the display name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// 获得文件夹下扩展名为apk的文件
        /// </summary>
        /// <param name="directory">(文件夹)路经</param>
        /// <param name="fullPath">获得APK文件的全路径(包括文件名)</param>
        /// <param name="fullName">只获得APK文件名（含后辍）</param>
        /// <param name="findSubDir">True 查找子目录</param>
        /// <returns></returns>
        public static List<string> FindFiles_old(string directory, string extName, bool fullPath, bool fullName, bool findSubDir=false)
        {
            // Builds the dotted upper-case extension, e.g. "apk" becomes ".APK". Comparing it with
            // the upper-cased FileInfo.Extension then matches any letter case.
            string findCaseStr = string.Format(".{0}", extName.ToUpper());
            List<string> apkFiles = new List<string>();
            DirectoryInfo dir = new DirectoryInfo(directory);
            // Any exception is shown in a message box, and the files collected so far at this
            // level are returned instead of the exception propagating.
            try
            {
                // 判断文件夹是否还存在
                if (!dir.Exists)
                    return apkFiles;

                // Files and subdirectories come back together. The cast to FileInfo tells them
                // apart, and every entry that is not a file is treated as a directory.
                foreach (var obj in dir.GetFileSystemInfos())
                {
                    FileInfo fileInfo = obj as FileInfo;
                    if (fileInfo != null)
                    {
                        // 忽略大小写,
                        if (fileInfo.Extension.ToUpper().CompareTo(findCaseStr) == 0)
                        {
                            // 获得 .APK文件的全路径，（包含目录及文件名）
                            if (fullPath)
                            {
                                // fullPath wins over fullName when both are true.
                                apkFiles.Add(fileInfo.DirectoryName + @"\" + fileInfo.Name);
                            }
                            // 获得 .APK的文件名
                            else if (fullName)
                            {
                                apkFiles.Add(fileInfo.Name);
                            }
                            else
                            {
                                // Strips only the all-upper and all-lower spellings of the
                                // extension. For example, "Game.APK" gives "Game", while a name
                                // ending in ".Apk" is kept whole.
                                string filename = fileInfo.Name.Replace(findCaseStr, "");
                                filename = filename.Replace(findCaseStr.ToLower(), "");
                                apkFiles.Add(filename);
                            }
                        }
                    }
                    else
                    {
                        if (findSubDir)
                        {
                            string str = obj.Name;
                            // The recursive call gets the same options, so results from
                            // subdirectories use the same name format and are appended after the
                            // entries already found.
                            apkFiles.AddRange(FileOperator.FindFiles_old(directory + "\\" + obj.ToString(), extName, fullPath, fullName, findSubDir));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return apkFiles;
            }
            return apkFiles;
        }

        /// <summary>
        /// Does the same walk as FindFiles_old but fills an out list. listOut is assigned first, so
        /// a missing directory yields an empty list.
        /// </summary>
        public static void FindFiles(out List<string> listOut, string directory, string extName, bool fullPath, bool fullName, bool findSubDir = false)
        {
            listOut = new List<string>();
            string findCaseStr = string.Format(".{0}", extName.ToUpper());
            DirectoryInfo dir = new DirectoryInfo(directory);
            try
            {
                // 判断文件夹是否还存在
                if (!dir.Exists)
                    return;

                foreach (var obj in dir.GetFileSystemInfos())
                {
                    FileInfo fileInfo = obj as FileInfo;
                    if (fileInfo != null)
                    {
                        // 忽略大小写,
                        if (fileInfo.Extension.ToUpper().CompareTo(findCaseStr) == 0)
                        {
                            // 获得 .APK文件的全路径，（包含目录及文件名）
                            if (fullPath)
                            {
                                listOut.Add(fileInfo.DirectoryName + @"\" + fileInfo.Name);
                            }
                            // 获得 .APK的文件名
                            else if (fullName)
                            {
                                listOut.Add(fileInfo.Name);
                            }
                            else
                            {
                                string filename = fileInfo.Name.Replace(findCaseStr, "");
                                filename = filename.Replace(findCaseStr.ToLower(), "");
                                listOut.Add(filename);
                            }
                        }
                    }
                    else
                    {
                        if (findSubDir)
                        {
                            string str = obj.Name;
                            List<string> subFiles;
                            // Each recursive call creates its own list, which is then appended to
                            // this level's result.
                            FileOperator.FindFiles(out subFiles, directory + "\\" + obj.ToString(), extName, fullPath, fullName, findSubDir);
                            listOut.AddRange(subFiles);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike FindFiles_old, this rethrows the exception after the message box. Each
                // enclosing recursive level then shows its own box and rethrows again, and the
                // caller gets the exception instead of a partial list.
                MessageBox.Show(e.Message);
                throw ;
            }
        }
        /// <summary>
        /// 获得文件的基后名（不包含后缀名）
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetFileBaseName(string fileName)
        {
            // 获得文件信息
            FileInfo fi = new FileInfo(fileName);
            // 返回文件的基名
            return fi.Name.Replace(fi.Extension, "");
        }

        /// <summary>
        /// 获得已安装的程序
        /// </summary>
        /// <returns>已安装的程序</returns>
        public static List<Dictionary<string, string>> GetProgramAndPath()
        {
            // Both uninstall locations are scanned, so a program registered under both keys can
            // appear twice in the result.
            string[] registryArray = new string[]
                {
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                    @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
                };
            int count = 0;
            List<Dictionary<string, string>> listProgram = new List<Dictionary<string, string>>();
            foreach (string registryItem in registryArray)
            {
                object nameObj = null;
                object releaseTypObj = null;
                object versionObj = null;
                object LocationObj = null;

                Microsoft.Win32.RegistryKey parentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryItem);
                // Skips a location that is absent.
                if (parentKey == null)
                    continue;

                foreach (string keyName in parentKey.GetSubKeyNames())
                {

                    Microsoft.Win32.RegistryKey currentKey = parentKey.OpenSubKey(keyName);
                    nameObj = currentKey.GetValue("DisplayName");
                    LocationObj = currentKey.GetValue("InstallLocation");
                    // UninstallString is read into versionObj and serves only as a presence check
                    // below.
                    versionObj = currentKey.GetValue("UninstallString");
                    releaseTypObj = currentKey.GetValue("ReleaseType");
                    bool isNoneedToAdd = false;
                    if (releaseTypObj != null)
                    {
                        string releaseStr = releaseTypObj.ToString();
                        // Entries marked as updates are excluded, so only programs are listed.
                        if (releaseStr == "Security Update" || releaseStr == "Update")
                        {
                            isNoneedToAdd = true;
                        }
                    }
                    // An entry is kept only when it has both a DisplayName and an UninstallString.
                    if (!isNoneedToAdd && nameObj != null && versionObj != null)
                    {
                        count++;
                        // Each result is a one-entry dictionary from the display name to
                        // InstallLocation, or to an empty string when no location is recorded.
                        if (LocationObj == null)
                            listProgram.Add(new Dictionary<string, string> { { nameObj.ToString(), "" } });
                        else
                            listProgram.Add(new Dictionary<string, string> { { nameObj.ToString(), LocationObj.ToString() } });
                    }
                }
            }
            return listProgram;
        }

        /// <summary>
        /// 获得程序文件绝对路径:已安装的.exe程序
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetProgrammInformation()
        {
            // Maps each display name to the executable path taken from DisplayIcon. The first
            // entry with a given name wins and later duplicates are ignored.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string[] registryArray = new string[]
                {
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                };
            foreach (string registryItem in registryArray)
            {
                Microsoft.Win32.RegistryKey parentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryItem);
                // Copied into a List because entries are removed from it while iterating.
                List<string> keyNames = parentKey.GetSubKeyNames().ToList();
                Microsoft.Win32.RegistryKey currentKey = null;
                try
                {
                    for (int i = 0; i < keyNames.Count; ++i)
                    {
                        currentKey = parentKey.OpenSubKey(keyNames[i]);

                        object nameObj = currentKey.GetValue("DisplayName");
                        if (nameObj != null)
                        {
                            if (currentKey.GetValue("DisplayIcon") != null)
                            {
                                string displayData = currentKey.GetValue("DisplayIcon").ToString();
                                // The last character of DisplayIcon selects the branch below. An
                                // empty value gives an empty string and is then dropped, because
                                // it contains no "exe".
                                string execEnd = displayData.Length > 0 ? displayData.Substring(displayData.Length - 1, 1) : "";
                                // Drops values that end in "o" (such as an .ico path) or that
                                // contain no "exe". RemoveAt followed by i-- keeps the index on
                                // the element that slid into slot i.
                                if (execEnd == "o" || displayData.IndexOf("exe") == -1)
                                {
                                    keyNames.RemoveAt(i);
                                    i--;
                                }
                                else if (execEnd == "e")
                                {
                                    string progName = nameObj.ToString();
                                    if (!dic.ContainsKey(progName))
                                    {
                                        dic.Add(progName.ToString(), displayData.ToString());
                                    }
                                }
                                else if ((execEnd == "0" || execEnd == "1"))
                                {
                                    // Values like "C:\App\app.exe,0" end in an icon index, and
                                    // cutting after the last "e" leaves "C:\App\app.exe". Values
                                    // ending in any other character match no branch and are
                                    // neither added nor removed.
                                    displayData = displayData.Substring(0, displayData.LastIndexOf("e") + 1); ;
                                    string progName = nameObj.ToString();
                                    if (!dic.ContainsKey(progName))
                                    {
                                        dic.Add(progName.ToString(), displayData.ToString());
                                    }
                                }
                            }
                            else
                            {
                                keyNames.RemoveAt(i);
                                i--;
                            }
                        }
                        else
                        {
                            // Removal only trims the local keyNames list. The registry itself is
                            // never changed.
                            keyNames.RemoveAt(i);
                            i--;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the scan, and the names collected before it are still
                    // returned.
                    MessageBox.Show(ex.Message);
                }
            }

            return dic;
        }

        /// <summary>
        /// 根据文件路径和文件名得到图标文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="bSmallOrLarge">图片大或小</param>
        /// <param name="isDirectory">是否是目录文件</param> 
        /// <returns>图片文件</returns>
        public static ImageSource GetIcon(string filePath, bool bSmallOrLarge = false, bool isDirectory = false)
        {

            // Asks for the icon and display name, resolved from the given attributes rather than
            // from the file on disk.
            uint flags = SHGFI_ICON | SHGFI_DISPLAYNAME | SHGFI_USEFILEATTRIBUTES;

            // true selects the 16x16 small icon; false keeps the large icon.
            if (bSmallOrLarge)
            {
                flags = flags | SHGFI_SMALLICON;
            }

            uint fileAttributes = FILE_ATTRIBUTE_NORMAL;

            // The directory attribute makes the shell return a folder icon for the path.
            if (isDirectory)
            {
                fileAttributes = fileAttributes | FILE_ATTRIBUTE_DIRECTORY;
            }

            SHFILEINFO fileinfo = new SHFILEINFO();
            // The struct size tells the shell the size of the buffer. A zero return means the call
            // failed.
            int ret = SHGetFileInfo(filePath, fileAttributes, ref fileinfo, (uint)Marshal.SizeOf(typeof(SHFILEINFO)), flags);

            // Returns null when the call fails or gives no icon handle.
            if (!ret.Equals(0) && !fileinfo.hIcon.Equals(IntPtr.Zero))
            {
                ImageSource icon = Imaging.CreateBitmapSourceFromHIcon(fileinfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // The handle is destroyed only after the ImageSource has been created from it.
                DestroyIcon(fileinfo.hIcon);
                return icon;
            }
            return null;
        }

    }
}
