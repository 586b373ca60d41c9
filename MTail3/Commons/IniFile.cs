/*
 * Reads and writes INI files through the Win32 private-profile functions, defaulting to an .ini
 * file named after the application in Env.RootDir. Each reader hands the API a byte buffer,
 * enlarges it tenfold for up to five tries when the result looks cut off, and decodes the bytes as
 * UTF-16; list results are cut into strings by SplitByte. Values pass through ValueToIniStr on
 * write, turning line breaks into &#0a; and appending [END], and IniStrToValue undoes both on
 * read. Writers first create a missing file holding only a UTF-16 little-endian byte order mark,
 * which makes the API keep that file in Unicode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows;

namespace MTail3.Commons
{
    /// <summary>
    /// Iniファイル設定class
    /// </summary>
    public static class IniFile
    {
        #region Constant

        /// <summary>
        /// Suffix that ValueToIniStr appends to each value it produces and IniStrToValue removes
        /// when it ends a read value; a value stored as "[END]" alone therefore reads back as an
        /// empty string.
        /// </summary>
        private const string endCode = "[END]";

        #endregion

        #region DllImport

        /// <summary>
        /// ini file get private profile section names
        /// </summary>
        /// <param name="lpReturnedString"></param>
        /// <param name="nSize"></param>
        /// <param name="lpFileName"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern uint GetPrivateProfileSectionNames(byte[]
            lpReturnedString, uint nSize, string lpFileName);


        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern uint GetPrivateProfileSection(string lpAppName,
            byte[] lpReturnedString, uint nSize, string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool WritePrivateProfileSection(string lpAppName,
            byte[] lpString, string lpFileName);

        /// <summary>
        /// Called with a null lpKey this returns the key names of the section as a zero-separated
        /// list, which GetKeys relies on.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKey,
            string lpDefault,
            byte[] lpReturnedString,
            uint nSize,
            string lpFileName);



        /// <summary>
        /// A null lpKeyName deletes the whole section, which ClearSection relies on.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool WritePrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpString,
            string lpFileName);


        #endregion

        public static string DefaultAppIniFileName { get; private set; }

        /// <summary>
        /// Computed once, before the first member of IniFile is used; each method given a null
        /// fileName falls back to this path.
        /// </summary>
        static IniFile()
        {
            // デフォルトはEnv.RootDirにあるMTail3.iniファイル
            DefaultAppIniFileName = Path.Combine(Env.RootDir , Env.AppFileNameWithoutExtension + ".ini");
        }


        #region 外部利用メソッド       

        /// <summary>
        /// iniファイル内に記載されているSectionを返す
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string[] GetSectionNames(string fileName = null)
        {
            // iniファイルに設定持っているsectionすべて取得
            fileName = fileName ?? DefaultAppIniFileName;

            // The buffer is sized in bytes, but CharSet.Auto picks the wide-character API on
            // NT-based Windows, which counts nSize in UTF-16 characters; hence bufferSize / 2
            // below, so 1024 bytes allow 512 characters.
            UInt32 bufferSize = 1024;
            UInt32 maxTryCount = 5;
            byte[] bytes = null;
            uint uiRealSize = 0;
            int i = 0;

            //ここから↓範囲値の上限に到達する可能性があるのでこの繰り返し処理を入れる
            for (i = 0; i < maxTryCount; i++, bufferSize *= 10)
            {
                // Tries 1,024, 10,240, 102,400, 1,024,000 and 10,240,000 bytes; a break leaves i
                // below maxTryCount, while five cut-off results push i to 5 and reach the throw.
                bytes = new byte[bufferSize];
                uiRealSize = GetPrivateProfileSectionNames(
                bytes, bufferSize / 2, fileName);

                //今実際に取得できたサイズが、設定できる最大サイズ-2byteと同じであれば
                //まだ取得できていないデータがあるかもしれないので
                //バッファサイズを増やして再取得する
                if (uiRealSize == (bufferSize / 2) - 2)
                {
                    // A cut-off section-name list comes back as exactly nSize - 2 characters, for
                    // example 510 with the first buffer; a list that happens to fill exactly that
                    // much is simply fetched again.
                    bytes = null;
                    continue;
                }
                break;
            }

            //ループ回数が最大値に達していたらエラー
            if (i == maxTryCount)
            {
                throw new Exception("Iniファイル読み込みバッファサイズが足りません。");
            }


            // 全種類のコードページ対応の方法
            List<byte[]> items = SplitByte(bytes, uiRealSize * 2, 2, new byte[] { 0x00, 0x00 }, false);
            // uiRealSize counts characters without the final terminator, so doubling it gives the
            // byte length; names A and B arrive as A, zero, B, zero, zero and split into "A" and
            // "B", with empty pieces dropped.
            List<string> retItems = new List<string>();
            foreach (byte[] b in items)
            {
                retItems.Add(System.Text.Encoding.Unicode.GetString(b));
            }

            return retItems.ToArray();            
        }

        /// <summary>
        /// iniファイル内の指定したsection 下のkey(String型)とValue(String型)の組み合わせを返す
        /// </summary>
        /// <param name="section"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static KeyValuePair<string, string>[] GetSection(
            string section, string fileName = null)
        {
            // Returns the section's entries in file order with their values unescaped; entries
            // without a key are left out.
            fileName = fileName ?? DefaultAppIniFileName;

            UInt32 bufferSize = 1024;
            UInt32 maxTryCount = 5;
            byte[] bytes = null;
            uint uiRealSize = 0;
            int i = 0;

            //ここから↓範囲値の上限に到達する可能性があるのでこの繰り返し処理を入れる
            for (i = 0; i < maxTryCount; i++, bufferSize *= 10)
            {
                // Same retry scheme as GetSectionNames: the section is copied as zero-separated
                // key=value strings, and a cut-off copy returns nSize - 2 characters.
                bytes = new byte[bufferSize];
                uiRealSize = GetPrivateProfileSection(section,
                    bytes, bufferSize / 2, fileName);

                //今実際に取得できたサイズが、設定できる最大サイズ-2byteと同じであれば
                //まだ取得できていないデータがあるかもしれないので
                //バッファサイズを増やして再取得する
                if (uiRealSize == (bufferSize / 2) - 2)
                {
                    bytes = null;
                    continue;
                }
                break;
            }

            //ループ回数が最大値に達していたらエラー
            if (i == maxTryCount)
            {
                throw new Exception("Iniファイル読み込みバッファサイズが足りません。");
            }

            // 全種類のコードページ対応の方法
            List<byte[]> items = SplitByte(bytes, uiRealSize * 2, 2, new byte[] { 0x00, 0x00 }, false);
            List<KeyValuePair<string, string>> retList = new List<KeyValuePair<string, string>>();
            foreach (byte[] b in items)
            {
                string str = System.Text.Encoding.Unicode.GetString(b);
                // 全種類のコードページ対応の方法
                string key = "";
                string val = "";

                // キーと名前を分割
                int firstTargetIndex = str.IndexOf('=');
                // Splitting at the first '=' keeps later '=' signs in the value: "Cmd=a=b[END]"
                // gives key "Cmd" and value "a=b".
                if (firstTargetIndex > 0)
                {
                    key = str.Substring(0, firstTargetIndex);
                }
                if (firstTargetIndex + 1 < str.Length)
                {
                    val = str.Substring(firstTargetIndex + 1, str.Length - (firstTargetIndex + 1));
                }

                // A line without '=' (index -1) or starting with '=' (index 0) leaves key empty
                // and is skipped.
                if (key.Length > 0)
                {
                    KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(key, IniStrToValue(val));
                    retList.Add(kvp);
                }
            }
            return retList.ToArray();
        }

        /// <summary>
        /// iniファイル内の指定したsetionを設定する
        /// </summary>
        /// <param name="section"></param>
        /// <param name="keyValueList"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool WriteSection(string section,
            KeyValuePair<string, string>[] keyValueList,
            string fileName = null)
        {
            // Replaces the whole section with the given pairs through WritePrivateProfileSection,
            // so keys of that section missing from keyValueList are removed.
            fileName = fileName ?? DefaultAppIniFileName;

            if (!File.Exists(fileName))
            {
                // ファイル未存在ならBOM付きで作る
                CreateIniFile(fileName);
            }

            MemoryStream ms = new MemoryStream();            
            // A null or empty list deletes the section instead of writing an empty block.
            if (keyValueList == null || keyValueList.Length == 0)
            {
                // 設定値がなければsectionをクリアする
                return ClearSection(section, fileName);
            }
            else
            {
                foreach (KeyValuePair<string, string> kvp in keyValueList)
                {
                    // Each entry is "key=escaped value" in UTF-16, so the pair Font/Meiryo becomes
                    // "Font=Meiryo[END]" followed by one zero character.
                    byte[] b = Encoding.Unicode.GetBytes(kvp.Key + "=" + ValueToIniStr(kvp.Value));
                    ms.Write(b, 0, b.Length);
                    // 各行の終端
                    ms.WriteByte(0x00);
                    ms.WriteByte(0x00);
                }
                // 全体の終端
                ms.WriteByte(0x00);
                // A second zero character after the last entry forms the double terminator that
                // ends the block for the API.
                ms.WriteByte(0x00);
                return WritePrivateProfileSection(section, ms.ToArray(), fileName);
            }
        }

        /// <summary>
        /// iniファイル内の指定したsectionをクリアする
        /// </summary>
        /// <param name="section"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool ClearSection(string section, string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            // The null key makes the API delete the section; the "[END]" text that WriteString
            // derives from the null value is then not used. WriteString also creates a missing
            // file first.
            return WriteString(section, null, null, fileName);
        }

        /// <summary>
        /// iniファイル内の指定したsectionのkeyを返す
        /// </summary>
        /// <param name="section">
        /// string value で値を書き込むときに使用する section 名．
        /// section 以下に指定した各フィールドがグループとして格納される
        /// </param>
        /// <param name="fileName">iniファイルパス</param>
        /// <returns></returns>
        public static string[] GetKeys(string section, string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;

            UInt32 bufferSize = 1024;
            UInt32 maxTryCount = 5;
            byte[] bytes = null;
            uint uiRealSize = 0;
            int i = 0;

            //ここから↓範囲値の上限に到達する可能性があるのでこの繰り返し処理を入れる
            for (i = 0; i < maxTryCount; i++, bufferSize *= 10)
            {
                bytes = new byte[bufferSize];
                // With a null key the API lists the section's key names separated by zero
                // characters; the empty default gives an empty list for a missing section, and a
                // cut-off list again comes back as nSize - 2.
                uiRealSize = GetPrivateProfileString(section, null, "", bytes,
                    bufferSize / 2, fileName);

                //今実際に取得できたサイズが、設定できる最大サイズ-2byteと同じであれば
                //まだ取得できていないデータがあるかもしれないので
                //バッファサイズを増やして再取得する
                if (uiRealSize == (bufferSize / 2) - 2)
                {
                    bytes = null;
                    continue;
                }
                break;
            }

            //ループ回数が最大値に達していたらエラー
            if (i == maxTryCount)
            {
                throw new Exception("Iniファイル読み込みバッファサイズが足りません。");
            }


            // 全種類のコードページ対応の方法
            List<byte[]> items = SplitByte(bytes, uiRealSize * 2, 2, new byte[] { 0x00, 0x00 }, false);
            List<string> retItems = new List<string>();
            foreach (byte[] b in items)
            {
                retItems.Add(System.Text.Encoding.Unicode.GetString(b));
            }

            return retItems.ToArray();
        }

        /// <summary>
        /// ini file get a value (integer)
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static int GetInt(string section, string key, int def
            , string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            // The default goes in as text, so a missing key yields def.ToString(); a stored
            // "12[END]" arrives as "12" and parses to 12, while text int.Parse rejects falls back
            // to def.
            string ret = GetString(section, key, def.ToString(), fileName);
            return ParseInt(ret, def);
        }

        /// <summary>
        /// iniファイル内の指定したsection下のkeyを書き込む
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool WriteInt(string section, string key, int value, string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            if (!File.Exists(fileName))
            {
                // ファイル未存在ならBOM付きで作る
                CreateIniFile(fileName);
            }
            // Stored through WriteString, so 42 is written as "42[END]".
            return WriteString(section, key, value.ToString(), fileName);
        }

        /// <summary>
        /// iniファイル内の指定したsection下のkeyを返す
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool GetBool(string section, string key, bool def
            , string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            // A missing key gives "True" or "False" from def.ToString(), which IsTrue maps back to
            // def; stored text goes through the same IsTrue rules.
            string ret = GetString(section, key, def.ToString(), fileName);
            return IsTrue(ret);
        }

        /// <summary>
        /// iniファイル内の指定したsection下のkeyを書き込む
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool WriteBool(string section, string key, bool value, string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            if (!File.Exists(fileName))
            {
                // ファイル未存在ならBOM付きで作る
                CreateIniFile(fileName);
            }
            // bool.ToString writes "True" or "False", both read back correctly by IsTrue.
            return WriteString(section, key, value.ToString(), fileName);
        }

        /// <summary>
        /// iniファイル内の指定したsection下のkeyを返す
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(string section, string key, DateTime def
            , string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            // A missing key yields def.ToString(); whenever that text, or a stored value, does not
            // match the exact pattern below, def is returned.
            string ret = GetString(section, key, def.ToString(), fileName);
            DateTime dtRet = def;
            // A null provider means the current culture, whose date and time separators stand in
            // for '/' and ':' in the pattern, the same culture WriteDateTime formats with.
            if (!DateTime.TryParseExact(ret, "yyyy/MM/dd HH:mm:ss.fff",
                null, System.Globalization.DateTimeStyles.None , out dtRet))
            {
                dtRet = def;
            }
            return dtRet;
        }

        /// <summary>
        /// iniファイル内の指定したsection下のkeyを書き込む
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool WriteDateTime(string section, string key, DateTime value, string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            if (!File.Exists(fileName))
            {
                // ファイル未存在ならBOM付きで作る
                CreateIniFile(fileName);
            }
            // Milliseconds are written so the text matches the exact pattern GetDateTime parses
            // with.
            return WriteString(section, key, value.ToString("yyyy/MM/dd HH:mm:ss.fff"), fileName);
        }

        /// <summary>
        /// iniファイル内の指定したsection下のkeyを返す
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string[] GetStringList(string section, string key,
            char? sep, string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            if (sep == null)
            {
                // U+0004 is the default separator for both GetStringList and WriteStringList, so
                // lists written without a separator read back without one.
                sep = '\x04';
            }

            string retStr = GetString(section, key, "", fileName);
            if (string.IsNullOrEmpty(retStr))
            {
                return new string[] { };
            }

            // StringSplitOptions.None keeps empty entries: a, separator, separator, b gives "a",
            // "" and "b".
            return retStr.Split(new char[] { sep.Value }, StringSplitOptions.None);
        }


        /// <summary>
        /// iniファイル内の指定したsection下のkeyを書き込む
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="values"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool WriteStringList(string section, string key, string[] values,
            char? sep, string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            if (!File.Exists(fileName))
            {
                // ファイル未存在ならBOM付きで作る
                CreateIniFile(fileName);
            }

            if (sep == null)
            {
                sep = '\x04';
            }

            // targetStr stays null until the first value, so no separator precedes it; the values
            // a and b become "a", separator, "b".
            string targetStr = null;
            foreach (string s in values)
            {
                if (targetStr == null)
                {
                    targetStr = "";                    
                }
                else
                {
                    targetStr += sep.ToString();
                }
                targetStr += s;
            }

            // An empty array leaves targetStr null and is stored as "[END]", the same as a single
            // empty string, and both read back through GetStringList as an empty array.
            return WritePrivateProfileString(section, key, ValueToIniStr(targetStr), fileName);
        }

        /// <summary>
        /// iniファイル内の指定したsection下のkeyを返す
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetString(string section, string key, string def
            , string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;

            UInt32 bufferSize = 1024;
            UInt32 maxTryCount = 5;
            byte[] bytes = null;
            uint uiRealSize = 0;
            int i = 0;

            //ここから↓範囲値の上限に到達する可能性があるのでこの繰り返し処理を入れる
            for (i = 0; i < maxTryCount; i++, bufferSize *= 10)
            {
                bytes = new byte[bufferSize];
                // The sentinel default lets a missing key be told apart from a stored empty value,
                // because the API copies the default when the key or section is absent.
                uiRealSize = GetPrivateProfileString(
                    section,
                    key,
                    "_cms_not_value_",
                    bytes,
                    bufferSize / 2,
                    fileName);

                //今実際に取得できたサイズが、設定できる最大サイズ-1と同じであれば
                //まだ取得できていないデータがあるかもしれないので
                //バッファサイズを増やして再取得する
                if (uiRealSize == (bufferSize / 2) - 1)
                {
                    // A single cut-off value comes back as nSize - 1 characters rather than nSize
                    // - 2, since only one terminator is reserved: 511 with the first 1,024-byte
                    // buffer.
                    bytes = null;
                    continue;
                }
                break;
            }

            //ループ回数が最大値に達していたらエラー
            if (i == maxTryCount)
            {
                throw new Exception("Iniファイル読み込みバッファサイズが足りません。");
            }


            // Only the characters the API reported are decoded, two bytes each, so the rest of the
            // zeroed buffer is not part of the text.
            string ret = Encoding.Unicode.GetString(bytes, 0, (int)uiRealSize * 2);
            // The comparison happens before unescaping, so a stored "_cms_not_value_[END]" is
            // returned as text, while a raw stored "_cms_not_value_" reads as def.
            if (ret.Equals("_cms_not_value_"))
            {
                return def;
            }
            else
            {
                return IniStrToValue(ret);
            }
        }

        /// <summary>
        /// iniファイル内の指定したsection下のkeyを書き込む
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool WriteString(string section, string key, string value, string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            if (!File.Exists(fileName))
            {
                // ファイル未存在ならBOM付きで作る
                CreateIniFile(fileName);
            }
            // The value is escaped with line breaks turned into "&#0a;" and "[END]" added, unlike
            // WriteStringNoConv.
            return WritePrivateProfileString(section, key, ValueToIniStr(value), fileName);
        }

        /// <summary>
        /// iniファイル内の指定したsection下のkeyを書き込む
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool WriteStringNoConv(string section, string key, string value, string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            if (!File.Exists(fileName))
            {
                // ファイル未存在ならBOM付きで作る
                CreateIniFile(fileName);
            }
            // The value is written as given, yet reading it through GetString still turns any
            // "&#0a;" into a line break and strips outer quotes; a null value makes the API delete
            // the key.
            return WritePrivateProfileString(section, key, value, fileName);
        }

        /// <summary>
        /// keyの正規表現対応のGetString
        /// 指定したsectionの中の各keyを正規表現として、指定keyと
        /// 比較して最初に一致したkeyでGetString() する。
        /// もし一致するものがなければ事前に指定しているdefの値。
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetStringRegexKey(string section, string key, string def, string fileName = null)
        {

            fileName = fileName ?? DefaultAppIniFileName;
            string[] keys = GetKeys(section, fileName);
            foreach (string k in keys)
            {
                // Each stored key is the pattern and the requested key is the input; matching is
                // unanchored, so a stored key "Log" matches "MyLog1", and the first such key in
                // file order wins. A stored key that is not a valid pattern makes Regex.IsMatch
                // throw.
                if (System.Text.RegularExpressions.Regex.IsMatch(key, k))
                {
                    return GetString(section, k, def, fileName);
                }
            }
            return def;
        }

        /// <summary>
        /// keyの正規表現対応のGetStringのMulti値版
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string[] GetStringListRegexKey(string section, string key, string def, string fileName = null)
        {
            fileName = fileName ?? DefaultAppIniFileName;
            List<string> retList = new List<string>();
            string[] keys = GetKeys(section, fileName);
            foreach (string k in keys)
            {
                // Here the roles are reversed: the given key is the pattern tested against each
                // stored key, and the values of all matches are returned in file order, so
                // "^Item\d+$" collects Item1 and Item2.
                if (System.Text.RegularExpressions.Regex.IsMatch(k, key))
                {
                    retList.Add(GetString(section, k, def, fileName));
                }
            }
            return retList.ToArray();
        }

        #endregion

        #region 内部利用メソッド

        /// <summary>
        /// 文字列をintにしまーす
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static int ParseInt(string str)
        {
            return ParseInt(str, 0);
        }
        /// <summary>
        /// 文字列をintにしまーす
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static int ParseInt(string str, int def)
        {
            int ret = def;
            try
            {
                // int.Parse uses the current culture; null, non-numeric or out-of-range text
                // throws and is caught, leaving def.
                ret = int.Parse(str);
            }
            catch (Exception)
            {
            }
            return ret;
        }
        /// <summary>
        /// INIファイル用の文字を実際の使用する文字に変換する
        /// </summary>
        /// <param name="iniStr"></param>
        /// <returns></returns>
        private static string IniStrToValue(string iniStr)
        {
            if (string.IsNullOrEmpty(iniStr))
            {
                // nullや空文字はそのまま返す
                return iniStr;
            }
            else
            {
                // [END] is removed only when it ends the text; afterwards every "&#0a;" becomes
                // "\r\n", so a value written with a lone "\n" reads back with "\r\n".
                if (iniStr.EndsWith(endCode))
                {
                    //Endコードを取る
                    iniStr = iniStr.Remove(iniStr.Length - endCode.Length);
                }
                //改行コードの文字列を実際のコードに転換する
                iniStr = iniStr.Replace("&#0a;", "\r\n");

                // 外側"を消す
                if (iniStr.Length > 1 && iniStr.StartsWith("\"")
                    && iniStr.EndsWith("\""))
                {
                    // Quote stripping runs after [END] is gone, so a written "\"x\"" reads as x; a
                    // lone quote character is left alone by the length check.
                    iniStr = iniStr.Remove(0, 1);
                    iniStr = iniStr.Remove(iniStr.Length - 1, 1);
                }
                return iniStr;
            }
        }

        /// <summary>
        /// valueをiniファイルに合わせた形式の文字列に変換する
        /// 値 = 値[END]
        /// 改行 = &#0a;
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ValueToIniStr(string value)
        {
            // Null and empty both become "[END]" and so read back as an empty string, never null.
            // "\r\n" is replaced before a lone "\n", so a CRLF turns into one escape rather than
            // an escape plus a stray "\r": "a\r\nb" becomes "a&#0a;b[END]". A lone "\r" is kept as
            // is.
            if (String.IsNullOrEmpty(value))
            {
                // 空文字の場合は、ENDCODE付加のみ
                return endCode;
            }
            else
            {
                // iniファイルでは改行が保存不能なので、特殊文字で改行を変換して保存
                return value.Replace("\r\n", "&#0a;").Replace("\n", "&#0a;") + endCode;
            }
        }

        /// <summary>
        /// バイト配列を指定したデータで分割する
        /// </summary>
        /// <param name="data"></param>
        /// <param name="len"></param>
        /// <param name="dataSeekByte">一回のシークバイト数</param>
        /// <param name="split"></param>
        /// <param name="bReturnEmpty"></param>
        /// <returns></returns>
        private static List<byte[]> SplitByte(byte[] data, uint len, int dataSeekByte,
            byte[] split, bool bReturnEmpty)
        {

            // Cuts data into the runs between separator occurrences, checking only at offsets that
            // are multiples of dataSeekByte; with 2 the check stays aligned to UTF-16 code units,
            // so "A" followed by U+0100 (bytes 41 00 00 01) is not split at its middle zero bytes.
            var ret = new List<byte[]>();
            var stream = new MemoryStream();

            for (int i = 0; i < len; i += dataSeekByte)
            {
                //分割情報か？
                bool bIsSplit = false;
                // Near the end of data too few bytes remain to hold the separator, so no match is
                // tested there.
                if (!(data.Length - i < split.Length))
                {
                    bIsSplit = true;
                    for (int j = 0; j < split.Length; j++)
                    {
                        if (!data[i + j].Equals(split[j]))
                        {
                            bIsSplit = false;
                            break;
                        }
                    }
                }
                if (bIsSplit)
                {
                    //分割情報なので一区切り
                    byte[] temp = stream.ToArray();
                    stream.Seek(split.Length, System.IO.SeekOrigin.Current);
                    // With bReturnEmpty false, back-to-back separators add no empty pieces.
                    if ((bReturnEmpty || temp.Length != 0))
                    {
                        ret.Add(temp);
                    }
                    // 新しいストリーム使う
                    stream = new MemoryStream();
                }
                else
                {
                    //ストリームに書いて進める
                    stream.Write(data, i, dataSeekByte);
                }
            }

            // Bytes after the last separator are kept as a final piece, so an item whose
            // terminator lies beyond len is not lost. Callers pass len as an even byte count,
            // matching the two-byte steps.
            byte[] lastTemp = stream.ToArray();
            if (bReturnEmpty || lastTemp.Length != 0)
            {
                ret.Add(lastTemp);
            }

            return ret;
        }

        /// <summary>
        /// IniファイルをCopyTo
        /// </summary>
        /// <param name="fromFile"></param>
        /// <param name="toFile"></param>
        public static void CopyTo(string fromFile, string toFile)
        {
            if (!File.Exists(fromFile))
            {
                // コピー元ファイルがないのでエラーで打ち切る
                throw new Exception("Iniファイルマージ：fromファイルが存在しません。from=" + fromFile);
            }

            // 全sectionを調べ、Key=指定値 をすべてコピー先に書く
            try
            {
                // Merges rather than replaces: each key found in fromFile is written into toFile,
                // so keys found only in toFile remain. GetSection unescapes values and WriteString
                // escapes them again, so they keep their meaning.
                string[] sections = GetSectionNames(fromFile);                
                foreach (string section in sections)
                {
                    KeyValuePair<string, string>[] kvps = GetSection(section, fromFile);
                    foreach (KeyValuePair<string, string> kvp in kvps)
                    {
                        WriteString(section, kvp.Key, kvp.Value, toFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the buffer-size exception, is rethrown with the original
                // as InnerException.
                throw new Exception("Iniファイルマージ：マージ処理でエラー発生", ex);
            }
        }

        /// <summary>
        /// 空Iniファイルを作成する
        /// </summary>
        /// <param name="file"></param>
        private static void CreateIniFile(string file)
        {
            FileStream fs = null;
            MemoryStream ms = null;

            // Failures are swallowed, so the calling write goes ahead either way.
            try
            {
                ms = new MemoryStream();
                // BOM付き
                ms.WriteByte(0xff);
                // Only the bytes FF FE are written, the UTF-16 little-endian byte order mark;
                // FileMode.Create would empty an existing file, which callers avoid by calling
                // this only when File.Exists is false.
                ms.WriteByte(0xfe);
                fs = new FileStream(file, FileMode.Create, FileAccess.Write);
                fs.Write(ms.ToArray(), 0, (int)ms.Length);
            }
            catch (Exception )
            {
               
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                if (ms != null)
                {
                    ms.Close();
                }
            }
        }

        /// <summary>
        /// ToLower uses the current culture, so "False", "NO" and the like count as false; any
        /// other text, such as "1", "yes" or "off", is true.
        /// </summary>
        public static bool IsTrue(string value)
        {
            //  nullや空文字はfalse
            if (string.IsNullOrEmpty(value)) return false;

            //  0 は false
            if ("0".Equals(value)) return false;

            //  false はfalse、大文字小文字区別無し
            if ("false".Equals(value.ToLower())) return false;

            //  no はfalse、結果大文字小文字区別無し
            if ("no".Equals(value.ToLower())) return false;

            return true;
        }
        #endregion
    }

}
