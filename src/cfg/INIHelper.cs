using System.Runtime.InteropServices;
using System.Text;

namespace FenteVia.cfg
{
    /// <summary>
    /// ini文件读取
    /// </summary>
    class INIHelper
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// 读取节点值，文件、节点或键不存在时返回默认值
        /// </summary>
        public static string Read(string section, string key, string def, string file)
        {
            StringBuilder temp = new StringBuilder(1024);
            // A value longer than 1023 characters is cut short, since the call keeps one of the
            // 1024 places for the terminating null.
            GetPrivateProfileString(section, key, def, temp, 1024, file);
            return temp.ToString();
        }
    }
}
