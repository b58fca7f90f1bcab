/*
 * Reads and writes Windows INI files through the kernel32 private-profile functions for a path
 * stored at construction. Value reads pass a space-filled string as the output buffer and keep the
 * text before the first NUL. List reads split the same kind of buffer on NUL and drop its closing
 * entries. getKeys and getCategories read whichever path they are given rather than the stored
 * one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;                               //DllImport
using System.IO;

namespace CaldeLor  {
    public class CIniFileHandler {
        private string iniFile;
        /// <summary>
        /// Split entries dropped from a list result: a buffer holding "a\0b\0\0" then spaces splits
        /// into "a", "b", "" and the space tail, and removing the last two leaves a and b.
        /// </summary>
        private const int NULL_COUNT = 2;
        /// <summary>
        /// Values longer than this many characters, less one for the NUL, come back cut short by
        /// the API.
        /// </summary>
        private const int GET_VALSTR_LENGTH = 1024;
        private const int GET_KEYSTR_LENGTH = 32 * 1024;
        private const int GET_CATSTR_LENGTH = 64 * 1024;

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW",
        SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            string lpReturnString,
            int nSize,
            string lpFilename);

        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW",
        SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
        private static extern int WritePrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpString,
            string lpFilename);

        public CIniFileHandler(string filename) {
            this.iniFile = filename;
        }

        // Returns a string from the INI file
        private string getIniFileString(string iniFile, string category, string key) {
            string timestr = new string(' ', GET_VALSTR_LENGTH);
            // A missing key yields the empty default, so an absent key and an empty value read the
            // same.
            GetPrivateProfileString(category, key, "", timestr, GET_VALSTR_LENGTH, iniFile);
            return timestr.Split('\0')[0];
        }

        private string getIniFileString(string iniFile, string category, string key, string sDefault) {
            string timestr = new string(' ', GET_VALSTR_LENGTH);
            GetPrivateProfileString(category, key, sDefault, timestr, GET_VALSTR_LENGTH, iniFile);
            return timestr.Split('\0')[0];
        }

        // Returns a List<string> from the INI file
        public List<string> getKeys(string iniFile, string category) {
            string timestr = new string(' ', GET_KEYSTR_LENGTH);     //摘录：请用最小化长度的缓冲区来接收大批量的字符串!(最大：32k)
            // A null key asks for every key name in the section as one NUL-separated list ending
            // in a double NUL.
            GetPrivateProfileString(category, null, null, timestr, GET_KEYSTR_LENGTH, iniFile);
            List<string> keyList = new List<string>(timestr.Split('\0'));
            keyList.RemoveRange(keyList.Count - NULL_COUNT, NULL_COUNT);
            return keyList;
        }

        //获取ini文件中所有分类信息
        public List<string> getCategories(string iniFile) {
            string timestr = new string(' ', GET_CATSTR_LENGTH);     //摘录：请用最小化长度的缓冲区来接收大批量的字符串!(最大：64k)
            // With both section and key null, the API lists the section names instead, in the same
            // double-NUL form.
            GetPrivateProfileString(null, null, null, timestr, GET_CATSTR_LENGTH, iniFile);
            List<string> keyList = new List<string>(timestr.Split('\0'));
            keyList.RemoveRange(keyList.Count - NULL_COUNT, NULL_COUNT);
            return keyList;
        }

        // 獲取ini檔案中的value值
        public string GetValue(string category, string key) {
            return getIniFileString(iniFile, category, key);
        }

        // 獲取ini檔案中的value值, 可以指定預設值
        public string GetValue(string category, string key, string sDefault) {
            return getIniFileString(iniFile, category, key, sDefault);
        }

        // Write Data to the INI File
        // PUBLIC: Writes a string to an INI file
        public void SetValue(string category, string key, string value) {
            WritePrivateProfileString(category, key, value, iniFile);
        }

        // PUBLIC: Erases an INI file section
        public void DeleteSection(string category) {
            // A null key makes the API remove the whole section; the empty value is not written.
            WritePrivateProfileString(category, null, "", iniFile);
        }

    }//class
}
