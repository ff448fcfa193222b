using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using FenteVia.cfg;

namespace FenteVia.Tools
{
    /// <summary>
    /// 全局变量
    /// </summary>
    static class GlobalValues
    {
        //程序目录，LogoWin启动时重新赋值
        public static string AppPath = System.Windows.Forms.Application.StartupPath;

        //配置文件
        public static string posIniFileName = "pos.ini";
        public static string cfgFileName = "cfg.json";
        public static string systemSectionName = "system";
        public static string netSectionName = "net";
        public static string comSectionName = "com";
        public static JObject cfgJson;

        //版本
        public static string TermVer = "V1.0.0";
        public static string ApiVer = "V1";

        //日志模式 1控制台 2文件 3两者
        public static int LogMode = 2;

        //查询间隔(毫秒)与次数
        public static int QueryInterval = 5000;
        public static int QueryCircleTimes = 12;

        //截屏识别
        public static string OcrNumber = "0123456789.";
        public static string scTmpName = "\\ocrtemp.png";
        public static int scScaleMin = 10;
        public static int scScaleMax = 1000;
        public static int scStartX;
        public static int scStartY;
        public static int scEndX;
        public static int scEndY;
        public static int scScale;
        public static int scManualX;
        public static int scManualY;
        public static int scManualEX;
        public static int scManualEY;
        public static bool scGrayFlag;
        public static bool scBlackFlag;
        public static bool scAutoCutFlag;
        public static bool scManualFlag;

        //商户信息
        public static string RandomCode = "";
        public static string RandomCodeDp = "";
        public static string BankFlag = "";
        public static string MerNo = "";
        public static string MerNa = "";
        public static string TermNo = "";
        public static string TermKey = "";
        public static string BankFlagDp = "";
        public static string MerNoDp = "";
        public static string MerNaDp = "";
        public static string TermNoDp = "";
        public static string TermKeyDp = "";

        //服务器
        public static string SvrIp;
        public static string SvrPort;
        public static string SvrKeyPort;
        public static string SerialNo;
        public static string syglPwd;

        //主界面配置
        public static int barCodeMode;
        public static int defaultPage;
        public static int defaultGetAmtWay;
        public static int spySleepTime;
        public static int KeySleepTime;
        public static int WaitingTime;
        public static double TopmostRate = 1.5;
        public static decimal MaxAmount;
        public static bool isStartWxListen;
        public static bool isStartZfbListen;
        public static bool isStartYsfListen;
        public static bool isOpenDanPin;
        public static bool isScreenCapture;
        public static bool isLoginTran;
        public static bool isGlobleHotKey;
        public static bool isShowMain;
        public static bool isShowMerna;
        public static bool isAutoNumMode;
        public static bool isHtFlag;
        public static string spyMode;
        public static string spyManualX;
        public static string spyManualY;
        public static string agentComNo;
        public static string customerComNo;
        public static List<HtOneEvent> htEventList;

        //小票打印
        public static bool isPrintTicket;
        public static string printerName;
        public static string ticketTitle;
        public static int iPrintSum;
        public static int iNormalFontSize;
        public static int iAmountFontSize;
        public static int iLineHeight;
        public static int iLeftIndent;

        //POS
        public static bool isOpenPosYhk;
        public static bool isOpenPosSbk;
        public static bool isOpenPosSm;
        public static bool isOpenPosYbsm;
        public static bool isOpenPosYsy;
        public static bool isOpenPtsk;

        //POS ini
        public static string mistransmode = "";
        public static string isdebug = "";
        public static string postver = "";
        public static string yhkver = "";
        public static string merflag = "";
        public static string scan = "";
        public static string appid = "";
        public static string selnetix = "";
        public static string apitype = "";
        public static string inputtype = "";
        public static string outputtype = "";
        public static string smac = "";
        public static string ipaddr = "";
        public static string ipport = "";
        public static string timeout = "";
        public static string comno = "";
        public static string baudrate = "";
        public static string times = "";
        public static string sleepflag = "";
        public static string gjymmerid = "";
        public static string gjymterid = "";
        public static string gjymqudao = "";
        public static string gjymkey = "";
        public static string gjymip = "";
        public static string gjymport = "";
        public static string gjymmerid2 = "";
        public static string gjymterid2 = "";
        public static string gjymqudao2 = "";
        public static string gjymkey2 = "";
        public static string yhkflag = "";

        //运行状态
        public static PayWin payWin;
        public static ManageWin manageWin;
        public static DanPinWin danPinWin;
        public static bool paywinIsOpen;
        public static bool managewinIsOpen;
        public static bool isOpenDanPinWin;
        public static bool IsTranRunning;

        //操作员
        public static string UserId = "";
        public static DateTime loginDateTime;

        //输入框
        public static string syglPwdInput;
        public static string tempInput;

        //取坐标
        public static int zbTempX;
        public static int zbTempY;
    }
}
