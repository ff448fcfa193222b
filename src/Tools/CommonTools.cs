using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Printing;
using FenteVia.cfg;
using Newtonsoft.Json.Linq;
using System.Data.SQLite;
using System.Data.Common;

namespace FenteVia.Tools
{
    /// <summary>
    /// 公共方法
    /// </summary>
    class CommonTools
    {
        /// <summary>
        /// 左补字符串 c 直至长度
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="c">字符</param>
        /// <param name="i">长度</param>
        /// <returns></returns>
        public static string AddZero(string str, char c, int i)
        {
            // Pads on the right up to the next multiple of i. For example, "12345" with i = 4 has
            // remainder 1 and becomes 8 characters: "12345ccc". Strings whose length is already a
            // multiple of i are returned unchanged, and an empty string stays empty.
            if (str.Length % i != 0)
            {
                str = str.PadRight(i - str.Length % i + str.Length, c);
            }
            return str;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="sLog"></param>
        public static void WriteLog(string sLog)
        {
            WriteLog(sLog, GlobalValues.LogMode);
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="sLog">日志内容</param>
        /// <param name="logMode">模式</param>
        public static void WriteLog(string sLog, int logMode)
        {
            // Mode 1 writes to the console only, mode 2 to the file only, and mode 3 to both. Any
            // other value writes nothing.
            if (logMode < 1 || logMode > 3) return;
            if (logMode == 1)
            {
                Console.WriteLine(sLog);
            }
            else
            {
                if (logMode == 3)
                {
                    Console.WriteLine(sLog);
                }

                if (!Directory.Exists(GlobalValues.AppPath + "\\log"))
                {
                    Directory.CreateDirectory(GlobalValues.AppPath + "\\log");
                }

                // One file per day, named Log_yyyyMMdd.txt in the log folder. The date uses
                // invariant digits.
                string logFile = string.Format("{0}\\log\\Log_{1}.txt", GlobalValues.AppPath, getDt("yyyyMMdd"));

                FileStream fs = new FileStream(logFile, FileMode.Append);
                if (sLog.Length > 0)
                {
                    // A bare line break is written without a timestamp. An empty message also
                    // writes just a blank line.
                    if ("\r\n".Equals(sLog))
                        sLog = "\r\n";
                    else
                        sLog = DateTime.Now.ToString() + " " + sLog + "\r\n";
                }
                else
                    sLog = "\r\n";
                
                // Log text is encoded as GB2312 bytes and appended, so the files must be read with
                // that encoding.
                byte[] by = System.Text.Encoding.GetEncoding("GB2312").GetBytes(sLog);
                fs.Write(by, 0, by.Length);

                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// 写错误日志
        /// </summary>
        /// <param name="sLog">日志内容</param>
        public static void WriteErrorLog(string sLog)
        {
            if (!Directory.Exists(GlobalValues.AppPath + "\\log"))
            {
                Directory.CreateDirectory(GlobalValues.AppPath + "\\log");
            }
            // Error logs go to a separate daily ErrorLog_yyyyMMdd.txt file in the same GB2312
            // format. They are always written, regardless of the log mode.
            string logFile = string.Format("{0}\\log\\ErrorLog_{1}.txt", GlobalValues.AppPath, getDt("yyyyMMdd"));
            FileStream fs = new FileStream(logFile, FileMode.Append);
            if (sLog.Length > 0)
            {
                sLog = DateTime.Now.ToString() + " " + sLog + "\r\n";
            }
            else
                sLog = "\r\n";
            byte[] by = System.Text.Encoding.GetEncoding("GB2312").GetBytes(sLog);
            fs.Write(by, 0, by.Length);
            fs.Flush();
            fs.Close();
        }

        /// <summary>
        /// 获取系统日期
        /// </summary>
        /// <param name="sFmt">日期格式</param>
        /// <returns></returns>
        public static string getDt(string sFmt)
        {
            // The invariant culture keeps formats such as yyyyMMdd in Western digits and a fixed
            // calendar whatever the system locale.
            return DateTime.Now.ToString(sFmt, System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// 将分转成元
        /// </summary>
        /// <param name="sCent">分</param>
        /// <returns></returns>
        public static string CentToYuan(string sCent)
        {
            // Removes a leading "¥", divides by 100 and formats with two decimals. For example,
            // "12345" gives "123.45" and "¥100" gives "1.00". Parsing uses the current culture,
            // and text that is not numeric throws.
            decimal retY = Convert.ToDecimal(double.Parse(sCent.Replace("¥","")) / 100.0);
            return string.Format("{0:F2}", retY);
        }

        /// <summary>
        /// 获取任意长度随机数
        /// </summary>
        /// <param name="length">要生成的字符串长度</param>
        /// <param name="useNum">是否包含数字，1=包含，默认为包含</param>
        /// <param name="useLow">是否包含小写字母，1=包含，默认为包含</param>
        /// <param name="useUpp">是否包含大写字母，1=包含，默认为包含</param>
        /// <param name="useSpe">是否包含特殊字符，1=包含，默认为不包含</param>
        /// <param name="custom">要包含的自定义字符，直接输入要包含的字符列表</param>
        /// <returns>指定长度的随机字符串</returns>
        public static string GetRandomString(int length, bool useNum, bool useLow, bool useUpp, bool useSpe, string custom)
        {
            byte[] b = new byte[4];
            System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();

            string sTemp = null;
            // The custom characters come first in the pool, then each enabled set is added.
            // Characters listed more than once are picked more often.
            string sCharList = custom;

            if (useNum)
                sCharList += "0123456789";
            if (useLow)
                sCharList += "abcdefghijklmnopqrstuvwxyz";
            if (useUpp)
                sCharList += "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            if (useSpe)
                sCharList += "!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~";

            // 生成字符串
            for (int i = 0; i < length; i++)
            {
                rng.GetBytes(b);
                // Each character takes a random 32-bit value modulo the pool size. With length 0
                // the result is null, not an empty string.
                int index = sCharList.Length > 0 ? (int)(BitConverter.ToUInt32(b, 0) % (uint)sCharList.Length) : 0;
                sTemp += sCharList.Substring(index, 1);
            }

            return sTemp;
        }

        /// <summary>
        /// 字符串转BCD
        /// </summary>
        /// <param name="sSource">字符串</param>
        /// <returns>字符串BCD码</returns>
        public static string ConvertStringToBCD(string sSource)
        {
            string sRet = "";
            byte[] bArray;
            // Each byte of the system default encoding becomes two uppercase hex digits. For
            // example, "AB" gives "4142". The output depends on the machine's default code page.
            bArray = Encoding.Default.GetBytes(sSource);  //字符串生成字符数组
            for (int i = 0; i < bArray.Length; i++)
            {
                sRet = sRet + bArray[i].ToString("x2").ToUpper();
            }
            return sRet;
        }
        
        /// <summary>
        /// 指定用定长的特殊字符代替指定起始位置与结束位置间的字符
        /// </summary>
        /// <param name="value">替换原始字符串</param>
        /// <param name="startLen">起始位置</param>
        /// <param name="endLen">结束位置</param>
        /// <param name="specialChar">特殊字符</param>
        /// <returns></returns>
        public static string ReplaceWithSpecialChar(string value, int startLen, int endLen, char specialChar)
        {
            try
            {
                // Keeps startLen leading and endLen trailing characters and masks the rest with
                // one special character per masked character. For example, "6222020012345678" with
                // (6, 4, '*') gives "622202******5678". A start plus end longer than the string
                // throws.
                int tempLen = value.Length - startLen - endLen;
                string replaceTempStr = value.Substring(startLen, tempLen);
                string specialStr = string.Empty;

                for (int i = 0; i < replaceTempStr.Length; i++)
                {
                    specialStr += specialChar.ToString();
                }

                // Replace acts on every occurrence of the middle text, so the same text elsewhere
                // in the value is masked as well.
                value = value.Replace(replaceTempStr, specialStr);
            }
            catch (Exception)
            {
                throw;
            }
            return value;
        }

        /// <summary>   
        /// 补空格用于文件报文的时候   zy 为left 则前面补空格   right为后面补空格   lengh为补空后的长度   
        /// </summary>
        /// <param name="obj">要补充的字符串</param>   
        /// <param name="zy">方向</param>   
        /// <param name="lengh">长短</param>   
        /// <returns>生成后的字符串</returns>   
        public string getDuiqiKg(string obj, string zy, int lengh)
        {
            // "left" appends spaces so the text ends up left-aligned, and "right" prepends them.
            // For example, "ab" with right and 4 gives "  ab". Text already at or over the length,
            // or any other direction, is returned unchanged and never cut.
            if (zy == "left")
            {

                if (obj.Length < lengh)
                {
                    int cs = lengh - obj.Length;
                    while (cs != 0)
                    {
                        obj = obj + " ";
                        cs--;
                    }
                }
                return obj;
            }
            else if (zy == "right")
            {
                if (obj.Length < lengh)
                {
                    int cs = lengh - obj.Length;
                    while (cs != 0)
                    {
                        obj = " " + obj;
                        cs--;
                    }
                }
                return obj;
            }
            else
            {
                return obj;
            }
        }
        /// <summary>   
        /// 补空格用于文件报文的时候   zy 为left 则前面补空格   right为后面补空格   lengh为补空后的长度   
        /// </summary>
        /// <param name="obj">要补充的字符串</param>   
        /// <param name="zy">方向</param>   
        /// <param name="lengh">长短</param>   
        /// <returns>生成后的字符串</returns>   
        public string getDuiqiKg0(string obj, string zy, int lengh)
        {
            // Same as getDuiqiKg but pads with '0'. For example, "42" with right and 6 gives
            // "000042", and with left and 6 gives "420000".
            if (zy == "left")
            {

                if (obj.Length < lengh)
                {
                    int cs = lengh - obj.Length;
                    while (cs != 0)
                    {
                        obj = obj + "0";
                        cs--;
                    }
                }
                return obj;
            }
            else if (zy == "right")
            {
                if (obj.Length < lengh)
                {
                    int cs = lengh - obj.Length;
                    while (cs != 0)
                    {
                        obj = "0" + obj;
                        cs--;
                    }
                }
                return obj;
            }
            else
            {
                return obj;
            }
        }

        /// <summary>   
        /// 截字符串,iStart 字节数  iEnd 字节数
        /// </summary>
        /// <param name="s">要切割的字符串</param>   
        /// <param name="iStart">起始位置</param>   
        /// <param name="iEnd">结束位置</param>   
        /// <returns>切割之后的字符串</returns>    
        public static string MySubString(string s, int iStart, int iEnd)
        {
            int iCursor;
            if (s == null) return "";
            iCursor = 0;
            // Works on GBK bytes, so the range [iStart, iEnd) counts a Chinese character as two
            // positions.
            byte[] by = System.Text.Encoding.GetEncoding("GBK").GetBytes(s);
            // The result buffer is always iEnd - iStart bytes. If the source is shorter, the
            // remaining bytes stay zero and decode to '\0' characters that callers must remove. A
            // cut through the middle of a double-byte character decodes to a substitute character.
            byte[] newBy = new byte[iEnd - iStart];
            for (int i = 0; i < by.Length; i++)
            {
                if (i >= iStart && i < iEnd)
                {
                    newBy[iCursor] = by[i];
                    iCursor++;
                }
            }
            return System.Text.Encoding.GetEncoding("GBK").GetString(newBy);
        }

        /// <summary>
        /// 判断char是否为汉字
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool isLetter(char c)
        {
            int k = 0x80;
            // True only for characters below 0x80 (ASCII). Every other character, Chinese
            // included, gives false.
            return c / k == 0 ? true : false;
        }

        /// <summary>
        /// 计算字符串长度
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int getLength(String s)
        {
            // Estimates printed width: ASCII counts 1 and any other character counts 2. For
            // example, "商户A" gives 5. The ticket code compares this against 36 to decide on line
            // wraps. A null string gives 0.
            if (s == null) return 0;
            char[] c = s.ToCharArray();
            int len = 0;
            for (int i = 0; i < c.Length; i++)
            {
                len++;
                if (!isLetter(c[i]))
                {
                    len++;
                }
            }
            return len;
        }

        /// <summary>
        /// 核验金额是否合法
        /// </summary>
        /// <param name="money">金额</param>
        /// <returns></returns>
        public static bool CheckMoney(String money)
        {
            // An empty string counts as valid. Otherwise only digits and at most one dot are
            // allowed, and the dot cannot be first or last. For example, "12.5" passes, while
            // ".5", "5." and "1.2.3" fail. Char.IsNumber also accepts non-ASCII numeric
            // characters.
            bool checkbool = true;
            int dot = 0;
            if (money.Length == 0) return checkbool;

            //判断是否有非数字符号，或者超过一个小数点
            char[] cs = money.ToCharArray();
            for (int i = 0; i < money.Length; i++)
            {
                if (!Char.IsNumber(cs[i]) && !Char.Equals(cs[i], '.'))
                {
                    checkbool = false;
                    break;
                }

                if (Char.Equals(cs[i], '.'))
                {
                    dot++;
                    if (i == 0 || i == money.Length - 1) checkbool = false;
                }
            }
            if (dot > 1) checkbool = false;
            return checkbool;
        }

        /// <summary>
        /// 显示图片
        /// </summary>
        /// <param name="image">图片控件</param>
        /// <param name="path">图片路径</param>
        public static void ShowImage(Image image, string path)
        {
            // The whole file is read into memory so the BitmapImage does not depend on the file
            // stream, which is closed here.
            using (BinaryReader br = new BinaryReader(System.IO.File.Open(path, FileMode.Open)))
            {
                FileInfo fi = new FileInfo(path);
                byte[] data = br.ReadBytes((int)fi.Length);
                br.Dispose();
                br.Close();

                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.StreamSource = new MemoryStream(data);
                bi.EndInit();
                image.Source = bi;

                GC.Collect();
            }
        }

        /// <summary>
        /// 给日期字符串增加分割符
        /// </summary>
        /// <param name="sDt"></param>
        /// <returns></returns>
        public static string addSplitToDt(string sDt)
        {
            string nstrDt = sDt;
            if (!"".Equals(sDt))
            {
                // Expects at least 14 characters in the form yyyyMMddHHmmss. For example,
                // "20160712105037" gives "2016-07-12  10 : 50 : 37". An empty string is returned
                // as is, and shorter input throws.
                nstrDt = sDt.Substring(0, 4) + "-" + sDt.Substring(4, 2) + "-" + sDt.Substring(6, 2) + "  " + sDt.Substring(8, 2) + " : " + sDt.Substring(10, 2) + " : " + sDt.Substring(12, 2);
            }
            return nstrDt;
        }
        /// <summary>
        /// 给日期字符串增加分割符（单品明细中备案时间格式与当前其他时间格式不一致）
        /// </summary>
        /// <param name="sDt"></param>
        /// <returns></returns>
        public static string addSplitToDt2(string sDt)
        {
            string nstrDt = sDt;
            if (!"".Equals(sDt))
            {
                // The same input gives the compact form "2016-07-12 10:50:37".
                nstrDt = sDt.Substring(0, 4) + "-" + sDt.Substring(4, 2) + "-" + sDt.Substring(6, 2) + " " + sDt.Substring(8, 2) + ":" + sDt.Substring(10, 2) + ":" + sDt.Substring(12, 2);
            }
            return nstrDt;
        }

        /// <summary>
        /// 给日期字符串增加分割符
        /// </summary>
        /// <param name="sDt"></param>
        /// <returns></returns>
        public static string addSplitToDate(string sDt)
        {
            // Uses only the first 8 characters. For example, "20160712" gives "2016-07-12", and an
            // empty string gives "".
            if (sDt.Equals("")) return "";
            return sDt.Substring(0, 4) + "-" + sDt.Substring(4, 2) + "-" + sDt.Substring(6, 2);
        }

        /// <summary>
        /// 去掉日期字符串分割符
        /// </summary>
        /// <param name="sDt"></param>
        /// <param name="splitChar">分割符</param>
        /// <returns></returns>
        public static string delSplitFromDt(string sDt, char splitChar)
        {
            // Joins the first three parts and drops the rest. For example, "2016-07-12" with '-'
            // gives "20160712". Fewer than three parts throws.
            string[] sSplitDt = sDt.Split(splitChar);
            return sSplitDt[0] + sSplitDt[1] + sSplitDt[2];
        }

        /// <summary>
        /// 打印小票(收款、退款)
        /// </summary>
        /// <param name="sRetVal">返回字符串（交易小票展示数据）</param>
        /// <param name="sQdbs">渠道标识</param>
        public static void printTicket(string sRetVal, string sQdbs)
        {
            if("".Equals(sRetVal)) return; 
            // Comma-separated fields: [0] status code, [1] time as yyyyMMddHHmmss, [2] payment
            // type code, [3] system serial, [4] amount in cents, [5] previous print count, [6]
            // remark, [7] original serial (used only for status "02"), [8] key for the print-count
            // update, [9] operator. A comma inside any field shifts all later indexes.
            string[] printMsg = sRetVal.Split(',');
            System.Windows.Controls.PrintDialog pDialog = new System.Windows.Controls.PrintDialog();
            PrintQueueCollection myPrintQueues = new System.Printing.LocalPrintServer().GetPrintQueues();
            string sPrinterName = GlobalValues.printerName;
            // The printer is matched by exact queue name on the local print server. If nothing
            // matches, only a message is shown and nothing is printed.
            PrintQueue pq = myPrintQueues.FirstOrDefault(p => p.Name == sPrinterName);
            if (pq == null)
            {
                System.Windows.MessageBox.Show("没有找到打印机（ " + sPrinterName + " ）");
                return;
            }
            pDialog.PrintQueue = pq;
            TicketNormal ticket = new TicketNormal();
            ticket.printArea.Margin = new Thickness(GlobalValues.iLeftIndent, 0, 0, 0);
            string sStatus = "";
            string sNa = "";

            // The same ticket control is refilled and printed once per copy, iPrintSum times. With
            // iPrintSum of 0 or less, nothing is printed.
            for (int i = 0; i < GlobalValues.iPrintSum; i++)
            {
                ticket.tbTitle.Text = GlobalValues.ticketTitle;
                ticket.tbTitle.Height = GlobalValues.iLineHeight;
                ticket.tbTitle.FontSize = GlobalValues.iNormalFontSize;
                double curHeight = 0;
                Canvas.SetTop(ticket.tbTitle, curHeight);

                if ("0".Equals(sQdbs))
                {
                    // Cuts the merchant name to its first 72 GBK bytes, which is at most 36
                    // double-byte characters. A shorter name leaves zero bytes in the buffer, and
                    // these decode to '\0'. That is why '\0' is stripped on the next line.
                    sNa = CommonTools.MySubString(GlobalValues.MerNa, 0, 72);
                }
                else
                {
                    sNa = CommonTools.MySubString(GlobalValues.MerNaDp, 0, 72);
                }
                ticket.tbMerNa.Text = "商户名称：" + sNa.Replace("\0", "");

                double nameLen = CommonTools.getLength(ticket.tbMerNa.Text);
                // A name wider than 36 units (see getLength) takes two line heights. The next row
                // starts below whichever height was chosen.
                if (nameLen > 36)
                {
                    curHeight = GlobalValues.iLineHeight * 2;
                }
                else
                {
                    curHeight = GlobalValues.iLineHeight;
                }

                ticket.tbMerNa.Height = curHeight;
                ticket.tbMerNa.FontSize = GlobalValues.iNormalFontSize;
                // The merchant name always sits directly under the title, at one line height.
                // curHeight already holds the name's height, so the merchant number lands at that
                // height plus one line.
                Canvas.SetTop(ticket.tbMerNa, GlobalValues.iLineHeight);

                if ("0".Equals(sQdbs))
                {
                    ticket.tbMerNo.Text = "商户号：" + GlobalValues.MerNo;
                }
                else
                {
                    ticket.tbMerNo.Text = "商户号：" + GlobalValues.MerNoDp;
                }
                ticket.tbMerNo.Height = GlobalValues.iLineHeight;
                ticket.tbMerNo.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbMerNo, curHeight);

                if ("0".Equals(sQdbs))
                {
                    ticket.tbTermNo.Text = "终端号：" + GlobalValues.TermNo;
                }
                else
                {
                    ticket.tbTermNo.Text = "终端号：" + GlobalValues.TermNoDp;
                }
                ticket.tbTermNo.Height = GlobalValues.iLineHeight;
                ticket.tbTermNo.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbTermNo, curHeight);

                // A positive stored print count marks this copy as a reprint. Field 5 must parse
                // as a decimal or printing stops with an exception.
                if (Convert.ToDecimal(printMsg[5]) > 0)
                {
                    sStatus = DBManage.GetStatusDes(printMsg[0])+"（重打印）";
                }
                else
                {
                    sStatus = DBManage.GetStatusDes(printMsg[0]);
                }
                ticket.tbStatus.Text = "状态：" + sStatus;
                ticket.tbStatus.Height = GlobalValues.iLineHeight;
                ticket.tbStatus.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbStatus, curHeight);

                ticket.tbPayType.Text = "方式：" + DBManage.GetPaymentType(printMsg[2]);
                ticket.tbPayType.Height = GlobalValues.iLineHeight;
                ticket.tbPayType.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbPayType, curHeight);

                ticket.tbTime.Text = "时间：" + addSplitToDt(printMsg[1]);
                ticket.tbTime.Height = GlobalValues.iLineHeight;
                ticket.tbTime.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbTime, curHeight);
                //增加操作员
                ticket.tbUser.Text = "操作员：" + printMsg[9];
                ticket.tbUser.Height = GlobalValues.iLineHeight;
                ticket.tbUser.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbUser, curHeight);

                ticket.tbQdLs.Text = "系统流水：";
                ticket.tbQdLs.Height = GlobalValues.iLineHeight;
                ticket.tbQdLs.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbQdLs, curHeight);

                ticket.tbBackOrderNo.Text = printMsg[3];
                ticket.tbBackOrderNo.Height = GlobalValues.iLineHeight;
                ticket.tbBackOrderNo.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbBackOrderNo, curHeight);


                // Status "02" adds the original serial rows. For any other status those rows are
                // hidden, and Hidden keeps their space on the canvas.
                if ("02".Equals(printMsg[0]))
                {
                    ticket.tbYQdLs.Text = "原系统流水：";
                    ticket.tbYQdLs.Height = GlobalValues.iLineHeight;
                    ticket.tbYQdLs.FontSize = GlobalValues.iNormalFontSize;
                    curHeight = curHeight + GlobalValues.iLineHeight;
                    Canvas.SetTop(ticket.tbYQdLs, curHeight);

                    ticket.tbOrigBackOrderNo.Text = printMsg[7];
                    ticket.tbOrigBackOrderNo.Height = GlobalValues.iLineHeight;
                    ticket.tbOrigBackOrderNo.FontSize = GlobalValues.iNormalFontSize;
                    curHeight = curHeight + GlobalValues.iLineHeight;
                    Canvas.SetTop(ticket.tbOrigBackOrderNo, curHeight);
                }
                else
                {
                    ticket.tbYQdLs.Visibility = Visibility.Hidden;
                    ticket.tbOrigBackOrderNo.Visibility = Visibility.Hidden;
                }

                ticket.tbSkJe.Text = "金额：";
                ticket.tbSkJe.Height = GlobalValues.iLineHeight;
                ticket.tbSkJe.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbSkJe, curHeight);

                // Field 4 is in cents; for example, "12345" prints as 123.45. The amount box is
                // two lines tall but the cursor advances one line, so the remark label below moves
                // down by two lines to clear it.
                ticket.tbAmount.Text = CentToYuan(printMsg[4]);
                ticket.tbAmount.Height = GlobalValues.iLineHeight * 2;
                ticket.tbAmount.FontSize = GlobalValues.iAmountFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbAmount, curHeight);

                ticket.tbBz.Text = "备注：";
                ticket.tbBz.Height = GlobalValues.iLineHeight;
                ticket.tbBz.FontSize = GlobalValues.iNormalFontSize;
                //修改备注行间距
                curHeight = curHeight + GlobalValues.iLineHeight * 2;
                //修改备注行间距
                Canvas.SetTop(ticket.tbBz, curHeight);
                //修改备注文字div长度-添加备注根据文驿长度平分小票文字长度
                double chlen = getLength(printMsg[6]);
                // Remark height is the number of lines rounded up, at 36 width units per line. For
                // example, width 50 gives 2 lines and width 72 gives 2 lines. An empty remark gets
                // height 0.
                double lineNum = Math.Floor(chlen / 36);
                if (chlen % 36 > 0)
                {
                    lineNum++;
                }
                ticket.tbRemark.Text = printMsg[6];
                ticket.tbRemark.Height = GlobalValues.iLineHeight * lineNum;
                ticket.tbRemark.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbRemark, curHeight);
                //修改备注文字div长度

                // Measure and Arrange at the control's current actual size so the new positions
                // and texts are laid out before the visual is sent to the printer.
                ticket.printArea.Measure(new System.Windows.Size(ticket.printArea.ActualWidth, ticket.printArea.ActualHeight));
                ticket.printArea.Arrange(new Rect(new System.Windows.Size(ticket.printArea.ActualWidth, ticket.printArea.ActualHeight)));

                pDialog.PrintVisual(ticket.printArea, "打印交易小票");
                // The print count is updated after every copy, so later reprints of the same
                // record are marked as reprints.
                FenteVia.Tools.DBManage.UpdatePrintTimes(printMsg[8]); 
                //线程等待
                if (GlobalValues.iPrintSum > 1 && i <= GlobalValues.iPrintSum - 1)
                {
                    System.Threading.Thread.Sleep(3000);
                }
            }
        }
        //交娇班打印小票=====================================================start======
        /// <summary>
        /// 打印交娇班小票
        /// </summary>
        /// <param name="sMsg">返回字符串</param>
        /// <param name="merna">商户名称</param>
        public static void printJjbTicket(string sMsg, string merna, bool rePrintFlag)
        {
            if ("".Equals(sMsg)) return;
            // Fields: [0] start time, [1] end time, [2] payment count, [3] payment amount in
            // cents, [4] refund count, [5] refund amount in cents, [6] settlement total in cents.
            // The fields are used as given, with no date reformatting.
            string[] printMsg = sMsg.Split(',');//2016-07-12 10:50:37,2016-07-12 11:50:32,14,0
            System.Windows.Controls.PrintDialog pDialog = new System.Windows.Controls.PrintDialog();
            PrintQueueCollection myPrintQueues = new System.Printing.LocalPrintServer().GetPrintQueues();
            string sPrinterName = GlobalValues.printerName;
            PrintQueue pq = myPrintQueues.FirstOrDefault(p => p.Name == sPrinterName);
            if (pq == null)
            {
                System.Windows.MessageBox.Show("没有找到打印机（ " + sPrinterName + " ）");
                return;
            }
            pDialog.PrintQueue = pq;
      
            TicketShiftWork ticket = new TicketShiftWork();

            ticket.printArea.Margin = new Thickness(GlobalValues.iLeftIndent, 0, 0, 0);
            ticket.tbTitle.Text = "交接班汇总";
            ticket.tbTitle.Height = GlobalValues.iLineHeight;
            ticket.tbTitle.FontSize = GlobalValues.iNormalFontSize;
            double curHeight = 0;
            Canvas.SetTop(ticket.tbTitle, curHeight);


           // Same 72-byte cut and '\0' stripping as on the payment ticket, with the same two-line
           // rule above 36 width units.
           string   sNa = CommonTools.MySubString(merna, 0, 72);
            ticket.tbMerNa.Text = "商户名称：" + sNa.Replace("\0", "");

            double nameLen = CommonTools.getLength(ticket.tbMerNa.Text);
            if (nameLen > 36)
            {
                curHeight = GlobalValues.iLineHeight * 2;
            }
            else
            {
                curHeight = GlobalValues.iLineHeight;
            }

            ticket.tbMerNa.Height = curHeight;
            ticket.tbMerNa.FontSize = GlobalValues.iNormalFontSize;
            Canvas.SetTop(ticket.tbMerNa, GlobalValues.iLineHeight);

            ticket.tbStartTime.Text = "交班开始时间：" + printMsg[0];
            ticket.tbStartTime.Height = GlobalValues.iLineHeight;
            ticket.tbStartTime.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbStartTime, curHeight);

            ticket.tbEndTime.Text = "交班结束时间：" + printMsg[1];
            ticket.tbEndTime.Height = GlobalValues.iLineHeight;
            ticket.tbEndTime.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbEndTime, curHeight);

            ticket.tbSuccessCount.Text = "收款笔数：" + printMsg[2];
            ticket.tbSuccessCount.Height = GlobalValues.iLineHeight;
            ticket.tbSuccessCount.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbSuccessCount, curHeight);

            // Cents are divided by 100 and shown with the current culture's currency format, so
            // the symbol depends on the machine settings. For example, 1500 gives 15.00 with the
            // local symbol.
            ticket.tbSucessAmount.Text = "收款金额：" + String.Format("{0:C2}", Convert.ToDecimal(printMsg[3])/100);//小票打印
            ticket.tbSucessAmount.Height = GlobalValues.iLineHeight;
            ticket.tbSucessAmount.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbSucessAmount, curHeight);

            ticket.tbRefundCount.Text = "退款笔数：" + printMsg[4];
            ticket.tbRefundCount.Height = GlobalValues.iLineHeight;
            ticket.tbRefundCount.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbRefundCount, curHeight);

            ticket.tbRefundAmount.Text = "退款金额：" + String.Format("{0:C2}", Convert.ToDecimal(printMsg[5])/100);//小票打印
            ticket.tbRefundAmount.Height = GlobalValues.iLineHeight;
            ticket.tbRefundAmount.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbRefundAmount, curHeight);

            ticket.tbTotalAmount.Text = "结算总金额：" + string.Format("{0:C2}", Convert.ToDecimal(printMsg[6])/100);//小票打印
            ticket.tbTotalAmount.Height = GlobalValues.iLineHeight;
            ticket.tbTotalAmount.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbTotalAmount, curHeight);
            if (rePrintFlag)
            {
                ticket.tbBz.Text = "备注：重打印";
            }
            else
            {
                ticket.tbBz.Text = "备注：";
            }
            ticket.tbBz.Height = GlobalValues.iLineHeight;
            ticket.tbBz.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbBz, curHeight);


            ticket.printArea.Measure(new System.Windows.Size(ticket.printArea.ActualWidth, ticket.printArea.ActualHeight));
            ticket.printArea.Arrange(new Rect(new System.Windows.Size(ticket.printArea.ActualWidth, ticket.printArea.ActualHeight)));

            pDialog.PrintVisual(ticket.printArea, "打印交接班小票");

        }
        //交娇班打印小票==================================================end=========

        //交娇班打印小票V2===start===2017-05-03======
        /// <summary>
        /// 打印交娇班小票
        /// </summary>
        /// <param name="swItem">交接班汇总数据</param>
        /// <param name="rePrintFlag">是否重打印</param>
        public static void printJjbTicketV2(ShiftWorkItem swItem, bool rePrintFlag)
        {
            if (swItem == null) return;
            // curTop is where the next control is placed. curHeight is a running total of content
            // height. They move together except where a section sets curTop from curHeight.
            double curHeight = 0;//当前行高
            double curTop = 0;//当前控件位置
            double maxHeight = 0;//一行高度
            string sNa;//打印文本
            double nameLen;//计算文本长度
            // Both separators are 36 characters long, matching the 36-unit line width used for
            // wrapping elsewhere.
            string line1 = new string('-',36);
            string line2 = new string('*', 36);
            System.Windows.Controls.PrintDialog pDialog = new System.Windows.Controls.PrintDialog();
            PrintQueueCollection myPrintQueues = new System.Printing.LocalPrintServer().GetPrintQueues();
            string sPrinterName = GlobalValues.printerName;
            
            PrintQueue pq = myPrintQueues.FirstOrDefault(p => p.Name == sPrinterName);
            if (pq == null)
            {
                System.Windows.MessageBox.Show("没有找到打印机（ " + sPrinterName + " ）");
                return;
            }
            pDialog.PrintQueue = pq;
      
            TicketShiftWork2 ticket = new TicketShiftWork2();

            ticket.printArea.Margin = new Thickness(GlobalValues.iLeftIndent, 0, 0, 0);
            ticket.tbTitle.Text = "汇总";
            ticket.tbTitle.Height = GlobalValues.iLineHeight;
            ticket.tbTitle.FontSize = GlobalValues.iNormalFontSize;
            curHeight = 0;
            Canvas.SetTop(ticket.tbTitle, curHeight);
            curTop = curHeight + ticket.tbTitle.Height;
            
            sNa = CommonTools.MySubString(swItem.MerNa, 0, 72);
            ticket.tbMerNa.Text = "商户名称：" + sNa.Replace("\0", "");

            nameLen = CommonTools.getLength(ticket.tbMerNa.Text);
            if (nameLen > 36)
            {
                maxHeight = GlobalValues.iLineHeight * 2;
            }
            else
            {
                maxHeight = GlobalValues.iLineHeight;
            }

            ticket.tbMerNa.Height = maxHeight;
            ticket.tbMerNa.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + maxHeight;
            Canvas.SetTop(ticket.tbMerNa, curTop);
            curTop = curTop + ticket.tbMerNa.Height;

            ticket.tbMerNo.Text = "商户号：" + swItem.MerNo;
            ticket.tbMerNo.Height = GlobalValues.iLineHeight;
            ticket.tbMerNo.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbMerNo, curTop);
            curTop = curTop + GlobalValues.iLineHeight;

            ticket.tbTerNo.Text = "终端号：" + swItem.TerNo;
            ticket.tbTerNo.Height = GlobalValues.iLineHeight;
            ticket.tbTerNo.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbTerNo, curTop);
            curTop = curTop + GlobalValues.iLineHeight;

            ticket.tbUser.Text = "操作员：" + swItem.UserId;
            ticket.tbUser.Height = GlobalValues.iLineHeight;
            ticket.tbUser.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbUser, curTop);
            curTop = curTop + GlobalValues.iLineHeight;

            ticket.tbStartTime.Text = "交班开始时间：" + swItem.BeginingTime;
            ticket.tbStartTime.Height = GlobalValues.iLineHeight;
            ticket.tbStartTime.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbStartTime, curTop);
            curTop = curTop + GlobalValues.iLineHeight;

            ticket.tbEndTime.Text = "交班结束时间：" + swItem.EndTime;
            ticket.tbEndTime.Height = GlobalValues.iLineHeight;
            ticket.tbEndTime.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbEndTime, curTop);
            curTop = curTop + GlobalValues.iLineHeight;
            //线1
            curHeight = curHeight + 8;
            ticket.line1.Text = line1;
            Canvas.SetTop(ticket.line1, curTop);
            curTop = curTop + 8;
            //表头
            ticket.headGrid.Height = GlobalValues.iLineHeight;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.headGrid, curTop);
            curTop = curTop + GlobalValues.iLineHeight;
            ticket.headType.FontSize = GlobalValues.iNormalFontSize;
            ticket.headType.Height = GlobalValues.iLineHeight;
            ticket.headNum.FontSize = GlobalValues.iNormalFontSize;
            ticket.headNum.Height = GlobalValues.iLineHeight;
            ticket.headAmt.Height = GlobalValues.iLineHeight;
            ticket.headAmt.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            //线2
            ticket.line2.Text = line1;
            Canvas.SetTop(ticket.line2, curTop);
            curTop = curTop + 8;
            //交易明细
            ticket.detailGrid.Height = GlobalValues.iLineHeight*10;           
            curHeight = curHeight + GlobalValues.iLineHeight*10;
            Canvas.SetTop(ticket.detailGrid, curTop);
            curTop = curTop + GlobalValues.iLineHeight*10;

            int t = GlobalValues.iLineHeight;
            // Table cells use a font one point smaller than normal text.
            int f = GlobalValues.iNormalFontSize -1;
            ticket.wPayType.Height = t;
            ticket.wPayType.FontSize = f;
            ticket.zPayType.Height = t;
            ticket.zPayType.FontSize = f;
            ticket.yPayType.Height = t;
            ticket.yPayType.FontSize = f;
            ticket.wVoidType.Height = t;
            ticket.wVoidType.FontSize = f;
            ticket.zVoidType.Height = t;
            ticket.zVoidType.FontSize = f;
            ticket.yVoidType.Height = t;
            ticket.yVoidType.FontSize = f;
            ticket.wRefundType.Height = t;
            ticket.wRefundType.FontSize = f;
            ticket.zRefundType.Height = t;
            ticket.zRefundType.FontSize = f;
            ticket.yRefundType.Height = t;
            ticket.yRefundType.FontSize = f;
            ticket.totalType.Height = t;
            ticket.totalType.FontSize = f;

            ticket.wPayNumtb.Text = swItem.WPayNum;
            ticket.wPayNumtb.Height = t;
            ticket.wPayNumtb.FontSize = f;
            ticket.zPayNumtb.Text = swItem.ZPayNum;
            ticket.zPayNumtb.Height = t;
            ticket.zPayNumtb.FontSize = f;
            ticket.yPayNumtb.Text = swItem.YPayNum;
            ticket.yPayNumtb.Height = t;
            ticket.yPayNumtb.FontSize = f;
            ticket.wVoidNumtb.Text = swItem.WVoidNum;
            ticket.wVoidNumtb.Height = t;
            ticket.wVoidNumtb.FontSize = f;
            ticket.zVoidNumtb.Text = swItem.ZVoidNum;
            ticket.zVoidNumtb.Height = t;
            ticket.zVoidNumtb.FontSize = f;
            ticket.yVoidNumtb.Text = swItem.YVoidNum;
            ticket.yVoidNumtb.Height = t;
            ticket.yVoidNumtb.FontSize = f;

            ticket.wRefundNumtb.Text = swItem.WRefundNum;
            ticket.wRefundNumtb.Height = t;
            ticket.wRefundNumtb.FontSize = f;
            ticket.zRefundNumtb.Text = swItem.ZRefundNum;
            ticket.zRefundNumtb.Height = t;
            ticket.zRefundNumtb.FontSize = f;
            ticket.yRefundNumtb.Text = swItem.YRefundNum;
            ticket.yRefundNumtb.Height = t;
            ticket.yRefundNumtb.FontSize = f;
            ticket.totalNumtb.Text = swItem.TotalNum;
            ticket.totalNumtb.Height = t;
            ticket.totalNumtb.FontSize = f;

            ticket.wPayAmttb.Text = swItem.WPayAmt;
            ticket.wPayAmttb.Height = t;
            ticket.wPayAmttb.FontSize = f;
            ticket.zPayAmttb.Text = swItem.ZPayAmt;
            ticket.zPayAmttb.Height = t;
            ticket.zPayAmttb.FontSize = f;
            ticket.yPayAmttb.Text = swItem.YPayAmt;
            ticket.yPayAmttb.Height = t;
            ticket.yPayAmttb.FontSize = f;
            ticket.wVoidAmttb.Text = swItem.WVoidAmt;
            ticket.wVoidAmttb.Height = t;
            ticket.wVoidAmttb.FontSize = f;
            ticket.zVoidAmttb.Text = swItem.ZVoidAmt;
            ticket.zVoidAmttb.Height = t;
            ticket.zVoidAmttb.FontSize = f;
            ticket.yVoidAmttb.Text = swItem.YVoidAmt;
            ticket.yVoidAmttb.Height = t;
            ticket.yVoidAmttb.FontSize = f;

            ticket.wRefundAmttb.Text = swItem.WRefundAmt;
            ticket.wRefundAmttb.Height = t;
            ticket.wRefundAmttb.FontSize = f;
            ticket.zRefundAmttb.Text = swItem.ZRefundAmt;
            ticket.zRefundAmttb.Height = t;
            ticket.zRefundAmttb.FontSize = f;
            ticket.yRefundAmttb.Text = swItem.YRefundAmt;
            ticket.yRefundAmttb.Height = t;
            ticket.yRefundAmttb.FontSize = f;
            ticket.totalAmttb.Text = swItem.TotalAmt;
            ticket.totalAmttb.Height = t;
            ticket.totalAmttb.FontSize = f;
            //线3
            curHeight = curHeight + 8;
            ticket.line3.Text = line1;
            Canvas.SetTop(ticket.line3, curTop);
            curTop = curTop + 8;
            //备注
            if (rePrintFlag)
            {
                ticket.tbBz.Text = "备注：重打印";
            }
            else
            {
                ticket.tbBz.Text = "备注：";
            }
            ticket.tbBz.Height = GlobalValues.iLineHeight;
            ticket.tbBz.FontSize = GlobalValues.iNormalFontSize;
            curHeight = curHeight + GlobalValues.iLineHeight;
            Canvas.SetTop(ticket.tbBz, curTop);
            curTop = curTop + GlobalValues.iLineHeight;

            //单品明细------------------------------如果单品标识为0，则不打印；
            if ("1".Equals(swItem.DPFlag))
            {
                ticket.dpline1.Height = GlobalValues.iLineHeight;
                curHeight = curHeight + GlobalValues.iLineHeight;
                ticket.dpline1.Text = line2;
                Canvas.SetTop(ticket.dpline1, curTop);
                // This section restarts its top position from the running total height rather than
                // from the previous curTop.
                curTop = curHeight + ticket.dpline1.Height;

                ticket.tbDpTitle.Text = "单品汇总";
                ticket.tbDpTitle.Height = GlobalValues.iLineHeight;
                ticket.tbDpTitle.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbDpTitle, curTop);
                curTop = curTop + GlobalValues.iLineHeight;

                sNa = CommonTools.MySubString(swItem.DPMerNa, 0, 72);
                ticket.tbDpMerNa.Text = "商户名称：" + sNa.Replace("\0", "");

                nameLen = CommonTools.getLength(ticket.tbDpMerNa.Text);
                if (nameLen > 36)
                {
                    maxHeight = GlobalValues.iLineHeight * 2;
                }
                else
                {
                    maxHeight = GlobalValues.iLineHeight;
                }

                ticket.tbDpMerNa.Height = maxHeight;
                ticket.tbDpMerNa.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + maxHeight;
                Canvas.SetTop(ticket.tbDpMerNa, curTop);
                curTop = curTop + ticket.tbDpMerNa.Height;

                ticket.tbDpMerNo.Text = "商户号：" + swItem.DPMerNo;
                ticket.tbDpMerNo.Height = GlobalValues.iLineHeight;
                ticket.tbDpMerNo.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbDpMerNo, curTop);
                curTop = curTop + GlobalValues.iLineHeight;

                ticket.tbDpTerNo.Text = "终端号：" + swItem.DPTerNo;
                ticket.tbDpTerNo.Height = GlobalValues.iLineHeight;
                ticket.tbDpTerNo.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbDpTerNo, curTop);
                curTop = curTop + GlobalValues.iLineHeight;

                ticket.tbDpUser.Text = "操作员：" + swItem.UserId;
                ticket.tbDpUser.Height = GlobalValues.iLineHeight;
                ticket.tbDpUser.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbDpUser, curTop);
                curTop = curTop + GlobalValues.iLineHeight;

                ticket.tbDpStartTime.Text = "交班开始时间：" + swItem.BeginingTime;
                ticket.tbDpStartTime.Height = GlobalValues.iLineHeight;
                ticket.tbDpStartTime.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbDpStartTime, curTop);
                curTop = curTop + GlobalValues.iLineHeight;

                ticket.tbDpEndTime.Text = "交班结束时间：" + swItem.EndTime;
                ticket.tbDpEndTime.Height = GlobalValues.iLineHeight;
                ticket.tbDpEndTime.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbDpEndTime, curTop);
                curTop = curTop + GlobalValues.iLineHeight;
                //线1
                curHeight = curHeight + 8;
                ticket.dpline2.Text = line1;
                Canvas.SetTop(ticket.dpline2, curTop);
                curTop = curTop + 8;
                //表头
                ticket.dpheadGrid.Height = GlobalValues.iLineHeight;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.dpheadGrid, curTop);
                curTop = curTop + GlobalValues.iLineHeight;
                ticket.dpheadType.FontSize = GlobalValues.iNormalFontSize;
                ticket.dpheadType.Height = GlobalValues.iLineHeight;
                ticket.dpheadNum.FontSize = GlobalValues.iNormalFontSize;
                ticket.dpheadNum.Height = GlobalValues.iLineHeight;
                ticket.dpheadAmt.Height = GlobalValues.iLineHeight;
                ticket.dpheadAmt.FontSize = GlobalValues.iNormalFontSize;
                //线2
                curHeight = curHeight + 8;
                ticket.dpline3.Text = line1;
                Canvas.SetTop(ticket.dpline3, curTop);
                curTop = curTop + 8;
                //交易明细
                ticket.dpdetailGrid.Height = GlobalValues.iLineHeight * 4;
                curHeight = curHeight + GlobalValues.iLineHeight * 4;
                Canvas.SetTop(ticket.dpdetailGrid, curTop);
                curTop = curTop + GlobalValues.iLineHeight * 4;

                ticket.dpPayType.Height = t;
                ticket.dpPayType.FontSize = f;
                ticket.dpVoidType.Height = t;
                ticket.dpVoidType.FontSize = f;
                ticket.dpRefundType.Height = t;
                ticket.dpRefundType.FontSize = f;
                ticket.dptotalType.Height = t;
                ticket.dptotalType.FontSize = f;

                ticket.dpPayNumtb.Text = swItem.DPPayNum;
                ticket.dpPayNumtb.Height = t;
                ticket.dpPayNumtb.FontSize = f;
                ticket.dpVoidNumtb.Text = swItem.DPVoidNum;
                ticket.dpVoidNumtb.Height = t;
                ticket.dpVoidNumtb.FontSize = f;
                ticket.dpRefundNumtb.Text = swItem.DPRefundNum;
                ticket.dpRefundNumtb.Height = t;
                ticket.dpRefundNumtb.FontSize = f;
                ticket.dptotalNumtb.Text = swItem.DPTotalNum;
                ticket.dptotalNumtb.Height = t;
                ticket.dptotalNumtb.FontSize = f;

                ticket.dpPayAmttb.Text = swItem.DPPayAmt;
                ticket.dpPayAmttb.Height = t;
                ticket.dpPayAmttb.FontSize = f;
                ticket.dpVoidAmttb.Text = swItem.DPVoidAmt;
                ticket.dpVoidAmttb.Height = t;
                ticket.dpVoidAmttb.FontSize = f;
                ticket.dpRefundAmttb.Text = swItem.DPRefundAmt;
                ticket.dpRefundAmttb.Height = t;
                ticket.dpRefundAmttb.FontSize = f;
                ticket.dptotalAmttb.Text = swItem.DPTotalAmt;
                ticket.dptotalAmttb.Height = t;
                ticket.dptotalAmttb.FontSize = f;
                //线3
                curHeight = curHeight + 8;
                ticket.dpline4.Text = line1;
                Canvas.SetTop(ticket.dpline4, curTop);
                curTop = curTop + 8;
                //备注
                if (rePrintFlag)
                {
                    ticket.dptbBz.Text = "备注：重打印";
                }
                else
                {
                    ticket.dptbBz.Text = "备注：";
                }
                ticket.dptbBz.Height = GlobalValues.iLineHeight;
                ticket.dptbBz.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.dptbBz, curTop);
                curTop = curTop + GlobalValues.iLineHeight;
            }
            else
            {
                // Hidden keeps the space of these controls, so the section below still sits at its
                // laid-out position.
                ticket.dpline1.Visibility = Visibility.Hidden;
                ticket.tbDpTitle.Visibility = Visibility.Hidden;
                ticket.tbDpMerNa.Visibility = Visibility.Hidden;
                ticket.tbDpMerNo.Visibility = Visibility.Hidden;
                ticket.tbDpTerNo.Visibility = Visibility.Hidden;
                ticket.tbDpUser.Visibility = Visibility.Hidden;
                ticket.tbDpStartTime.Visibility = Visibility.Hidden;
                ticket.tbDpEndTime.Visibility = Visibility.Hidden;
                ticket.dpline2.Visibility = Visibility.Hidden;
                ticket.dpheadGrid.Visibility = Visibility.Hidden;
                ticket.dpheadType.Visibility = Visibility.Hidden;
                ticket.dpheadNum.Visibility = Visibility.Hidden;
                ticket.dpheadAmt.Visibility = Visibility.Hidden;
                ticket.dpline3.Visibility = Visibility.Hidden;
                ticket.dpdetailGrid.Visibility = Visibility.Hidden;
                ticket.dpPayType.Visibility = Visibility.Hidden;
                ticket.dpVoidType.Visibility = Visibility.Hidden;
                ticket.dpRefundType.Visibility = Visibility.Hidden;
                ticket.dptotalType.Visibility = Visibility.Hidden;
                ticket.dpPayNumtb.Visibility = Visibility.Hidden;
                ticket.dpVoidNumtb.Visibility = Visibility.Hidden;
                ticket.dpRefundNumtb.Visibility = Visibility.Hidden;
                ticket.dptotalNumtb.Visibility = Visibility.Hidden;
                ticket.dpPayAmttb.Visibility = Visibility.Hidden;
                ticket.dpVoidAmttb.Visibility = Visibility.Hidden;
                ticket.dpRefundAmttb.Visibility = Visibility.Hidden;
                ticket.dptotalAmttb.Visibility = Visibility.Hidden;
                ticket.dpline4.Visibility = Visibility.Hidden;
                ticket.dptbBz.Visibility = Visibility.Hidden;
            }

            //POS明细------------------------------如果标识为0，则不打印；
            if ("1".Equals(swItem.POSFlag) || "2".Equals(swItem.POSFlag))
            {
                //只打印任意一种pos小票
                ticket.posline1.Height = GlobalValues.iLineHeight;
                ticket.posline1.Text = line2;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.posline1, curTop);
                // As in the single-product section, the top position restarts from the running
                // total height.
                curTop = curHeight + ticket.posline1.Height;

                ticket.tbposTitle.Text = "POS汇总";
                ticket.tbposTitle.Height = GlobalValues.iLineHeight;
                ticket.tbposTitle.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbposTitle, curTop);
                curTop = curTop + GlobalValues.iLineHeight;

                // The POS section repeats the main merchant name, not the single-product one.
                string sNa1 = CommonTools.MySubString(swItem.MerNa, 0, 72);
                ticket.tbposMerNa.Text = "商户名称：" + sNa1.Replace("\0", "");

                nameLen = CommonTools.getLength(ticket.tbposMerNa.Text);
                if (nameLen > 36)
                {
                    maxHeight = GlobalValues.iLineHeight * 2;
                }
                else
                {
                    maxHeight = GlobalValues.iLineHeight;
                }

                ticket.tbposMerNa.Height = maxHeight;
                ticket.tbposMerNa.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + maxHeight;
                Canvas.SetTop(ticket.tbposMerNa, curTop);
                curTop = curTop + ticket.tbposMerNa.Height;

                ticket.tbposStartTime.Text = "交班开始时间：" + swItem.BeginingTime;
                ticket.tbposStartTime.Height = GlobalValues.iLineHeight;
                ticket.tbposStartTime.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbposStartTime, curTop);
                curTop = curTop + GlobalValues.iLineHeight;

                ticket.tbposEndTime.Text = "交班结束时间：" + swItem.EndTime;
                ticket.tbposEndTime.Height = GlobalValues.iLineHeight;
                ticket.tbposEndTime.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.tbposEndTime, curTop);
                curTop = curTop + GlobalValues.iLineHeight;
                //线1
                curHeight = curHeight + 8;
                ticket.posline2.Text = line1;
                Canvas.SetTop(ticket.posline2, curTop);
                curTop = curTop + 8;
                //表头
                ticket.posheadGrid.Height = GlobalValues.iLineHeight;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.posheadGrid, curTop);
                curTop = curTop + GlobalValues.iLineHeight;
                ticket.posheadType.FontSize = GlobalValues.iNormalFontSize;
                ticket.posheadType.Height = GlobalValues.iLineHeight;
                ticket.posheadNum.FontSize = GlobalValues.iNormalFontSize;
                ticket.posheadNum.Height = GlobalValues.iLineHeight;
                ticket.posheadAmt.Height = GlobalValues.iLineHeight;
                ticket.posheadAmt.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                //线2
                ticket.posline3.Text = line1;
                Canvas.SetTop(ticket.posline3, curTop);
                curTop = curTop + 8;
                //交易明细
                ticket.posdetailGrid.Height = GlobalValues.iLineHeight * 4;
                curHeight = curHeight + GlobalValues.iLineHeight * 4;
                Canvas.SetTop(ticket.posdetailGrid, curTop);
                curTop = curTop + GlobalValues.iLineHeight * 4;

                
                ticket.posPayType.Height = t;
                ticket.posPayType.FontSize = f;
                ticket.posVoidType.Height = t;
                ticket.posVoidType.FontSize = f;
                ticket.posRefundType.Height = t;
                ticket.posRefundType.FontSize = f;
                ticket.postotalType.Height = t;
                ticket.postotalType.FontSize = f;

                ticket.posPayNumtb.Text = swItem.POSPayNum;
                ticket.posPayNumtb.Height = t;
                ticket.posPayNumtb.FontSize = f;
                ticket.posVoidNumtb.Text = swItem.POSVoidNum;
                ticket.posVoidNumtb.Height = t;
                ticket.posVoidNumtb.FontSize = f;
                ticket.posRefundNumtb.Text = swItem.POSRefundNum;
                ticket.posRefundNumtb.Height = t;
                ticket.posRefundNumtb.FontSize = f;
                ticket.postotalNumtb.Text = swItem.POSTotalNum;
                ticket.postotalNumtb.Height = t;
                ticket.postotalNumtb.FontSize = f;

                ticket.posPayAmttb.Text = swItem.POSPayAmt;
                ticket.posPayAmttb.Height = t;
                ticket.posPayAmttb.FontSize = f;
                ticket.posVoidAmttb.Text = swItem.POSVoidAmt;
                ticket.posVoidAmttb.Height = t;
                ticket.posVoidAmttb.FontSize = f;
                ticket.posRefundAmttb.Text = swItem.POSRefundAmt;
                ticket.posRefundAmttb.Height = t;
                ticket.posRefundAmttb.FontSize = f;
                ticket.postotalAmttb.Text = swItem.POSTotalAmt;
                ticket.postotalAmttb.Height = t;
                ticket.postotalAmttb.FontSize = f;
                //线3
                curHeight = curHeight + 8;
                ticket.posline4.Text = line1;
                Canvas.SetTop(ticket.posline4, curTop);
                curTop = curTop + 8;

                ticket.postbBz.Height = GlobalValues.iLineHeight;
                ticket.postbBz.FontSize = GlobalValues.iNormalFontSize;
                curHeight = curHeight + GlobalValues.iLineHeight;
                Canvas.SetTop(ticket.postbBz, curTop);
                curTop = curTop + GlobalValues.iLineHeight;
            }
            else
            {
                ticket.posline1.Visibility = Visibility.Hidden;
                ticket.tbposTitle.Visibility = Visibility.Hidden;
                ticket.tbposMerNa.Visibility = Visibility.Hidden;
                ticket.tbposStartTime.Visibility = Visibility.Hidden;
                ticket.tbposEndTime.Visibility = Visibility.Hidden;
                ticket.posline2.Visibility = Visibility.Hidden;
                ticket.posheadGrid.Visibility = Visibility.Hidden;
                ticket.posheadType.Visibility = Visibility.Hidden;
                ticket.posheadNum.Visibility = Visibility.Hidden;
                ticket.posheadAmt.Visibility = Visibility.Hidden;
                ticket.posline3.Visibility = Visibility.Hidden;
                ticket.posdetailGrid.Visibility = Visibility.Hidden;
                ticket.posPayType.Visibility = Visibility.Hidden;
                ticket.posVoidType.Visibility = Visibility.Hidden;
                ticket.posRefundType.Visibility = Visibility.Hidden;
                ticket.postotalType.Visibility = Visibility.Hidden;
                ticket.posPayNumtb.Visibility = Visibility.Hidden;
                ticket.posVoidNumtb.Visibility = Visibility.Hidden;
                ticket.posRefundNumtb.Visibility = Visibility.Hidden;
                ticket.postotalNumtb.Visibility = Visibility.Hidden;
                ticket.posPayAmttb.Visibility = Visibility.Hidden;
                ticket.posVoidAmttb.Visibility = Visibility.Hidden;
                ticket.posRefundAmttb.Visibility = Visibility.Hidden;
                ticket.postotalAmttb.Visibility = Visibility.Hidden;
                ticket.posline4.Visibility = Visibility.Hidden;
                ticket.postbBz.Visibility = Visibility.Hidden;
            }

            ticket.printArea.Measure(new System.Windows.Size(ticket.printArea.ActualWidth, ticket.printArea.ActualHeight));
            ticket.printArea.Arrange(new Rect(new System.Windows.Size(ticket.printArea.ActualWidth, ticket.printArea.ActualHeight)));

            pDialog.PrintVisual(ticket.printArea, "打印交接班小票");
        }
        //交娇班打印小票V2===end===2017-05-03======
        //交娇班打印小票=================================================== end =======

        /// <summary>
        ///只允输入数字和小数点（非只读TextBox使用）
        /// </summary>
        /// <param name="e"></param>
        public static void InputNumberAndDot(object sender, KeyEventArgs e)
        {
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            // A decimal point is rejected when the text already contains one, so at most one dot
            // can be typed. This checks only keys pressed, not pasted text.
            if ((e.Key == Key.OemPeriod || e.Key == Key.Decimal) && tb.Text.Contains("."))
            {
                e.Handled = true;
            }
            else if (
                !(
                    (e.Key >= Key.D0 && e.Key <= Key.D9)//0123456789,上面排列
                    || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                    || (e.Key == Key.Delete || e.Key == Key.Back) || (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
                    || (e.Key == Key.Tab || e.Key == Key.OemBackTab || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
                ) || ((e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.A))
                )
            {
                //此处禁止控制键ctrl,alt,shift,win键。
                if (e.KeyboardDevice.Modifiers != ModifierKeys.Control) e.Handled = true;
            }
        }

        /// <summary>
        /// 判断是否是数字
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static void InputNumber(object sender, KeyEventArgs e)
        {
            // Both decimal point keys are always rejected here, so only whole numbers can be
            // typed.
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                e.Handled = true;
            }
            else if (
                !(
                    (e.Key >= Key.D0 && e.Key <= Key.D9)//0123456789,上面排列
                    || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                    || (e.Key == Key.Delete || e.Key == Key.Back)
                    || (e.Key == Key.Tab || e.Key == Key.OemBackTab || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
                ) || ((e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.A))
                )
            {
                //此处禁止控制键ctrl,alt,shift,win键。
                if (e.KeyboardDevice.Modifiers != ModifierKeys.Control) e.Handled = true;
            }
        }

        /// <summary>
        /// 截取字符串----根据字节进行截取
        /// </summary>
        /// <param name="stringToSub">原始字符串</param>
        /// <param name="iStart">起始字节</param>
        /// <param name="iLen">截取长度</param>
        /// <returns>截取后的字符串</returns>
        public static string getStr(string stringToSub, int iStart, int iLen)
        {
            // Takes characters by display width: characters above 255 count 2 and all others count
            // 1. A character is kept once its running width passes iStart, and the loop stops once
            // the width reaches iStart + iLen. For example, "ab中文" with (1, 3) runs b → 2 and 中 →
            // 4, so it returns "b中". A wide character at the end can make the result one unit over
            // iLen.
            char[] charOfString = stringToSub.ToCharArray();
            StringBuilder bsubString = new StringBuilder();
            int iLength = 0;

            for (int i = 0; i < charOfString.Length; i++)
            {
                int cnChar = Convert.ToInt32(charOfString[i]);
                if (cnChar > 255)
                {
                    iLength = iLength + 2;
                    if (iLength > iStart) bsubString.Append(charOfString[i]);
                }
                else
                {
                    iLength = iLength + 1;
                    if (iLength > iStart) bsubString.Append(charOfString[i]);
                }
                if (iLength >= iStart + iLen) break;
            }

            return bsubString.ToString();
        }



        /// <summary>
        /// 金额转换   金额形式是： .00  .0   .  .01  小数点位置补充到2位
        /// </summary>
        /// <param name="amount">金额</param>
        /// <returns></returns>
        public static string AmountFormat(string amount)
        {
            decimal val;
            // Text that is not a decimal gives "". Extra decimals are cut off, not rounded. For
            // example, "12.345" gives "12.34", "5" gives "5.00", "5." gives "5.00", and ".5" gives
            // ".50".
            bool isDecimal = decimal.TryParse(amount, out val);
            if (isDecimal == false)
            {
                return "";
            }
            Console.WriteLine("金额：" + amount);

            int fstIndex = amount.IndexOf(".");
            Console.WriteLine("位置：" + fstIndex.ToString());
            if (fstIndex > -1)
            {
                string numAfterDot = amount.Substring(fstIndex + 1);
                Console.WriteLine("小数点：" + numAfterDot + "\n");
                if (numAfterDot.Length > 2)
                {
                    return amount.Substring(0, fstIndex + 3);
                }
                else
                {
                    //小数点2位
                    return amount.Substring(0, fstIndex + 1) + numAfterDot.PadRight(2, '0');
                }
            }
            else
            {
                //小数点2位
                return amount + ".00";
            }
        }

        /// <summary>
        /// 字符串转数字（0）
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int strToInt(string str)
        {
            // Null, empty or blank input gives 0. Text that cannot be parsed, or that overflows
            // Int32, also gives 0, so 0 cannot be told apart from a failed parse.
            if (str == null || str.Trim().Equals(""))
            {
                return 0;
            }
            int val = 0;
            try
            {
                val = Convert.ToInt32(str);
            }
            catch (Exception)
            {
            }
            return val;
        }

        /// <summary>
        /// 解析接收数据是否接受完全
        /// </summary>
        /// <param name="recvdata">接收数据对象</param>
        /// <param name="length">接收数据长度</param>
        /// <returns>true-完全接收，false-数据未完全接收</returns>
        public static bool judgeRecvEnd(string recvdata, int length)
        {
            // Checks whether a reply with a 5-digit decimal length prefix has fully arrived. The
            // reply is complete when the number of characters after the prefix equals that number.
            // For example, "00003abc" gives true and "00005abc" gives false. A length of 5 or less
            // always gives false. A prefix that is not a number is written to the error log and
            // also gives false.
            bool ret = false;
            Console.WriteLine("judgeRecvEnd data:" + recvdata);
            if (length > 5)
            {
                try
                {
                    // The prefix counts characters of the decoded string, not bytes. With
                    // multi-byte text the two counts differ, so the sender must count the same
                    // way.
                    int dataLen = int.Parse(recvdata.Substring(0, 5));
                    string Data = recvdata.Substring(5);
                    if (dataLen == Data.Length)
                    {
                        ret = true;
                    }
                }
                catch (Exception e)
                {
                    WriteErrorLog(e.ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// 解析接收数据是否接受完全
        /// </summary>
        /// <param name="recvBuffer">接收数据对象</param>
        /// <returns>true-完全接收，false-数据未完全接收</returns>
        public static bool judgeRecvEnd(RecvBuffer recvBuffer)
        {
            bool ret = false;
            // Decodes the received bytes as GBK before counting. This makes the check compare
            // characters after the 5-character prefix, not raw bytes.
            string recvdata = System.Text.Encoding.GetEncoding("GBK").GetString(recvBuffer.Buffer, 0, recvBuffer.DataSize);
            Console.WriteLine("judgeRecvEnd data:" + recvdata);
            // The guard uses the received byte count. The prefix itself is always read from the
            // decoded string.
            if (recvBuffer.DataSize > 5)
            {
                try
                {
                    int dataLen = int.Parse(recvdata.Substring(0, 5));
                    string Data = recvdata.Substring(5);
                    if (dataLen == Data.Length)
                    {
                        ret = true;
                    }
                }
                catch (Exception e)
                {
                    WriteErrorLog(e.ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// 判断是否支持撤销（根据银行标识判断）
        /// </summary>
        /// <returns></returns>
        public static bool isHadVoid()
        {
            bool hadValue = false;

            //根据银行标识判断 standardtransServ
            string Bank = GlobalValues.BankFlag;

            // The listed codes, or any code starting with "2", support voiding. A null or empty
            // flag gives false.
            if (Bank != null && !Bank.Equals("") && Bank.Length >= 1)
            {//证明有配置渠道
                if (Bank.Equals("908") || Bank.Equals("000") || Bank.Equals("100") || Bank.Equals("003") || Bank.Substring(0, 1).Equals("2"))
                {//entPaytransServ  微信，支付宝，扫马帮码标准商户(2202,2602)
                    hadValue = true;
                 
                }
            }
            return hadValue;
        }

        /// <summary>
        /// 解析appcfg.json 配置文件
        /// </summary>
        /// <returns></returns>
        public static JObject getAppcfg()
        {
            DBManage db = new DBManage();
            string cfgPath = GlobalValues.AppPath + "\\" + GlobalValues.cfgFileName;

            JObject result = new JObject();

            // A cached config is reused only when it has a "version" property. Otherwise the file
            // is read again and the result is cached.
            if (GlobalValues.cfgJson != null && GlobalValues.cfgJson.Property("version") != null)
            {

                result = GlobalValues.cfgJson;

            }
            else
            {
                try
                {
                    result = JsonHelper.Readjson(cfgPath, db);
                    GlobalValues.cfgJson = result;
                }
                catch (Exception ex)
                {
                    // On a read failure an empty JObject is returned and nothing is cached, so the
                    // next call tries the file again.
                    Console.WriteLine("ex:" + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// 保存配置到数据库和appcfg.json 配置文件 2017-07-22
        /// </summary>
        /// <returns></returns>
        public static bool saveAppcfg(JObject joAppCfg)
        {
            SQLiteConnection myconn = null;
            SQLiteCommand cmd = null;
            string cfgPath = GlobalValues.AppPath + "\\" + GlobalValues.cfgFileName;
            string sql;
            try
            {
                //新配置入配置文件 ,setCfg ,sqlitedb 配置
                JsonHelper.Writejson(cfgPath, joAppCfg);
                string jsonstr = joAppCfg.ToString(Newtonsoft.Json.Formatting.None);
                myconn = DBManage.GetMyConn();
                // Updates only the existing row with model 'appcfg'. If that row is missing, no
                // row changes and the method still returns true.
                sql = "UPDATE tb_param SET val=@val WHERE model = 'appcfg' ";
                cmd = new SQLiteCommand(sql, myconn);
                cmd.Parameters.AddWithValue("@val", jsonstr);
                cmd.ExecuteNonQuery();
                // The cache is replaced only after both writes succeed.
                GlobalValues.cfgJson = joAppCfg;
                return true;
            }
            catch (Exception ex)
            {
                WriteErrorLog("ex:" + ex.Message);
                return false;
            }

        }
    }
}
