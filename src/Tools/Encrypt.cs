using System;
using System.Security.Cryptography;
using System.Text;

namespace FenteVia.Tools
{
    /// <summary>
    /// 摘要与16进制转换
    /// </summary>
    class Encrypt
    {
        /// <summary>
        /// MD5摘要，32位小写16进制
        /// </summary>
        public static string GetMD5(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BytesToHex(md5.ComputeHash(Encoding.ASCII.GetBytes(str))).ToLower();
            }
        }

        /// <summary>
        /// 字符串按编码转16进制，每字节两位
        /// </summary>
        public static string StringToHexString(string str, Encoding encode)
        {
            return BytesToHex(encode.GetBytes(str));
        }

        /// <summary>
        /// 16进制转字符串，跳过空格和\0，末尾不成对的一位丢弃
        /// </summary>
        public static string HexStringToString(string hex, Encoding encode)
        {
            hex = hex.Replace(" ", "").Replace("\0", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return encode.GetString(bytes);
        }

        /// <summary>
        /// 字符串转16进制(ASCII)，8位字符得16位
        /// </summary>
        public static string StringToHex16String(string str)
        {
            return StringToHexString(str, Encoding.ASCII);
        }

        /// <summary>
        /// 字节转大写16进制，无分隔符
        /// </summary>
        public static string BytesToHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
