/*
 * Acts as the startup window. On load it sets the application path, reads the INI settings and the
 * JSON payment config, creates or migrates local tables, seeds payment types, then runs Check.
 * Check binds the database to one machine: on the first run it stores a hardware-derived ID under
 * the "systemsn" parameter, and on later runs it compares the current ID with the stored one. If
 * the "initflag" parameter is "1", it opens MainWin and registers one AmountCallback with both
 * SpyUtil and SocketHelper so that incoming amounts reach that window; otherwise it asks for
 * merchant setup. In either branch this window then closes itself.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Management;
using Window = System.Windows.Window;
using Newtonsoft.Json.Linq;
using FenteVia.cfg;
using FenteVia.Tools;

namespace FenteVia
{
    /// <summary>
    /// LogoWin.xaml 的交互逻辑
    /// </summary>
    public partial class LogoWin : Window
    {
        /// <summary>
        /// This instance reads and writes parameters and is passed to the JSON loader, while table
        /// creation and migration go through static DBManage members.
        /// </summary>
        DBManage dbmanage = new DBManage();
        public LogoWin()
        {
            InitializeComponent();
            // Keeps this window off the taskbar.
            this.ShowInTaskbar = false;
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held, so other buttons are ignored here
            // instead of reaching it.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// 检查初始化状态
        /// </summary>
        public void Check()
        {
            // An exception from the database or window calls is shown in a message box, and the
            // Close calls further down are then skipped.
            try
            {
                //按机器序列号限制
                string param1 = "";
                // The machine ID is worked out on every start so it can be compared with the
                // stored value.
                string cpuid = GetCpuID();
                param1 = dbmanage.SeclectDB_Param("systemsn");
                // An empty stored value marks the first run on this database: the current machine
                // ID is saved, a desktop shortcut is created, and settlement and main transaction
                // data are cleared.
                if ("".Equals(param1))
                {

                    //单码机器首单 需刷 维护 系统审核 清理一次数据库数据
                    dbmanage.UpdateDB_Param("systemsn", cpuid);

                    //创建快捷方式
                    CreateShortCut();

                    //清理数据库
                    dbmanage.ClearSettlement();
                    string clearMsg = dbmanage.ClearMainTrans();
                    // ClearMainTrans returns a string, and only a non-empty result is shown to the
                    // user.
                    if (!"".Equals(clearMsg))
                    {
                        WpfMessageBox msgBox = new WpfMessageBox();
                        msgBox.gsMessage = clearMsg;
                        // ShowDialog blocks, so startup does not continue until this box is
                        // dismissed.
                        msgBox.ShowDialog();
                    }


                }
                else
                {
                    // A different stored ID means the database was bound to another machine, so
                    // the application is told to shut down.
                    if (!param1.Equals(cpuid))
                    {
                        MessageBox.Show("未获授权的终端！");
                        Application.Current.Shutdown();
                    }
                }

                string param2 = "";
                param2 = dbmanage.SeclectDB_Param("initflag");
                // Only the exact string "1" counts as initialised, and an empty or any other value
                // takes the setup branch.
                if ("1".Equals(param2))
                {
                    Hide();
                    MainWin win = new MainWin();
                    win.Show();

                    //实时接收收款金额
                    AmountCallback callback = new AmountCallback(win);
                    // The same callback instance is registered with both sources, so amounts from
                    // either one end up in MainWin.SetAmount.
                    SpyUtil.GetInstance().setAmountCallBack(callback);
                    SocketHelper.GetInstance().setAmountCallBack(callback);

                    // This window closes only after MainWin is shown and both callbacks are set.
                    this.Close();
                }
                else
                {

                    // In this branch MainWin is not opened, and this window closes after the
                    // message.
                    MessageBox.Show("请初始化商户信息");

                    this.Close();
                }
            }
            catch (Exception e)
            {
                // Only the message text is shown, and nothing is written to the error log here.
                MessageBox.Show(e.Message.ToString());
            }

        }

        /// <summary>
        /// 创建快捷方式
        /// </summary>
        private void CreateShortCut()
        {
            // Uses the Windows Script Host COM object to write a .lnk file.
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            dynamic shortcutFullName = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + @"好易联收银台.lnk";
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutFullName);
            // The target and the working directory both come from GlobalValues.AppPath, so this
            // must run after Window_Loaded has set it.
            shortcut.TargetPath = string.Format("{0}\\{1}", GlobalValues.AppPath, "FenteVia.exe");
            shortcut.WorkingDirectory = GlobalValues.AppPath;
            shortcut.Arguments = "-ano";
            // WindowStyle 1 starts the program in a normal window.
            shortcut.WindowStyle = 1;
            shortcut.Save();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set first because the INI path, the cfg path and the shortcut target are all built
            // from it.
            GlobalValues.AppPath = System.Windows.Forms.Application.StartupPath;
            
            //load首先加载ini文件
            LoadIniFile();
            //再加载支付配置文件
            initCfgJson();

            //创建本地数据库
            if (!DBManage.CheckExistsTable("tb_settlement"))
            {
                // Only a missing table is created here; an existing one goes to the column-count
                // checks below.
                DBManage.CreateSettlementTable();
            }
            else if (DBManage.getTableColumnCount("tb_settlement") == 8) {
                // Migration is chosen by column count: exactly 8 runs modifySettlementV2, exactly
                // 26 runs modifySettlementV3, and any other count is left alone, with at most one
                // step per launch.
                DBManage.modifySettlementV2();
            }
            else if (DBManage.getTableColumnCount("tb_settlement") == 26)
            {
                DBManage.modifySettlementV3();
            }

            if (!DBManage.CheckExistsTable("tb_user_new"))
            {
                DBManage.CreateUserTable();
            }

            // This is written on every load, before Check can open MainWin.
            DBManage.setParamDes("status", "03", "已撤销");
            //初始主扫付款方式
            initPaymentType();

            //检查初始化状态
            Check();
        }

        /// <summary>
        /// 机器编码生成
        /// 
        /// </summary>
        /// <returns></returns>
        private string GetCpuID()
        {
            // Candidates are tried in this order: BIOS serial, processor ID, disk model, computer
            // name. The first one that is non-empty and contains no space is returned.
            String cpuid = "";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS");
            ManagementObjectCollection moc = searcher.Get();
            // If WMI returns several BIOS objects, the serial of the last one is kept.
            foreach (ManagementObject mo in moc)
            {

                Object o = mo["SerialNumber"];


                cpuid = o == null ? "" : o.ToString();
                Console.WriteLine(cpuid);
            }
            // For example, "ABC123" is accepted, while "A B" or "" falls through to the next
            // source.
            if (!"".Equals(cpuid) && cpuid.Length > 0 && !cpuid.Contains(" "))
                return cpuid;
            
            cpuid = GetCPUSerialNumber();
            if (!"".Equals(cpuid) && cpuid.Length > 0 && !cpuid.Contains(" "))
                return cpuid;
           
            cpuid = GetDiskSerialNumber();
            if (!"".Equals(cpuid) && cpuid.Length > 0 && !cpuid.Contains(" "))
                return cpuid;

            // The computer name is returned without the space check.
            cpuid = GetComputerName();
            return cpuid;
        }

        private String GetCPUSerialNumber()
        {
            String strCpu = "";
            try
            {

            ManagementClass cimobject2 = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc2 = cimobject2.GetInstances();
            foreach (ManagementObject mo2 in moc2)
            {
                // Only the first processor is read; if its ProcessorId is null, ToString throws,
                // the error is logged and "" is returned.
                strCpu = mo2["ProcessorId"].ToString();
                break;
            }
            cimobject2.Dispose();
            moc2.Dispose();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message.ToString());
                CommonTools.WriteErrorLog(ex.Message.ToString());
            }
            return strCpu;
        }
        private String GetDiskSerialNumber()
        {
            String strDriveNumber = "";
            try
            {

            ManagementClass cimobject1 = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection moc1 = cimobject1.GetInstances();

            foreach (ManagementObject mo1 in moc1)
            {
                // This reads the drive's Model property; with several drives, the last one
                // enumerated wins.
                strDriveNumber = (string)mo1.Properties["Model"].Value;

            }
            moc1 = null;
            cimobject1 = null;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message.ToString());
                CommonTools.WriteErrorLog(ex.Message.ToString());
            }
            return strDriveNumber;
        }
        private String GetComputerName()
        {
            String computername = "";
            try
            {
                // GetEnvironmentVariable returns null when the variable is not set, and that null
                // is returned as is.
                computername = System.Environment.GetEnvironmentVariable("ComputerName");
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message.ToString());
                CommonTools.WriteErrorLog(ex.Message.ToString());
                // The "unknow" fallback applies only when reading the variable throws.
                computername = "unknow";
            }
            return computername;

        }

        /// <summary>
        /// 加载ini文件配置
        /// </summary>
        private void LoadIniFile()
        {
            // The file is AppPath joined with posIniFileName, and values come from the system, net
            // and com sections, each read with "" as the default.
            string iniFileName = GlobalValues.AppPath + "\\" + GlobalValues.posIniFileName;

            GlobalValues.mistransmode = INIHelper.Read(GlobalValues.systemSectionName, "mistransmode", "", iniFileName);
            GlobalValues.isdebug = INIHelper.Read(GlobalValues.systemSectionName, "isdebug", "", iniFileName);
            GlobalValues.postver = INIHelper.Read(GlobalValues.systemSectionName, "postver", "", iniFileName);
            GlobalValues.yhkver = INIHelper.Read(GlobalValues.systemSectionName, "yhkver", "", iniFileName);
            GlobalValues.merflag = INIHelper.Read(GlobalValues.systemSectionName, "merflag", "", iniFileName);
            GlobalValues.scan = INIHelper.Read(GlobalValues.systemSectionName, "scan", "", iniFileName);
            GlobalValues.appid = INIHelper.Read(GlobalValues.systemSectionName, "appid", "", iniFileName);
            GlobalValues.selnetix = INIHelper.Read(GlobalValues.systemSectionName, "selnetix", "", iniFileName);
            GlobalValues.apitype = INIHelper.Read(GlobalValues.systemSectionName, "apitype", "", iniFileName);
            GlobalValues.inputtype = INIHelper.Read(GlobalValues.systemSectionName, "inputtype", "", iniFileName);
            GlobalValues.outputtype = INIHelper.Read(GlobalValues.systemSectionName, "outputtype", "", iniFileName);
            GlobalValues.smac = INIHelper.Read(GlobalValues.systemSectionName, "smac", "", iniFileName);

            GlobalValues.ipaddr = INIHelper.Read(GlobalValues.netSectionName, "ipaddr", "", iniFileName);
            GlobalValues.ipport = INIHelper.Read(GlobalValues.netSectionName, "ipport", "", iniFileName);
            GlobalValues.timeout = INIHelper.Read(GlobalValues.netSectionName, "timeout", "", iniFileName);

            GlobalValues.comno = INIHelper.Read(GlobalValues.comSectionName, "comno", "", iniFileName);
            GlobalValues.baudrate = INIHelper.Read(GlobalValues.comSectionName, "baudrate", "", iniFileName);
            GlobalValues.times = INIHelper.Read(GlobalValues.comSectionName, "times", "", iniFileName);
            GlobalValues.sleepflag = INIHelper.Read(GlobalValues.comSectionName, "sleepflag", "", iniFileName);


            GlobalValues.gjymmerid = INIHelper.Read(GlobalValues.systemSectionName, "gjymmerid", "", iniFileName);
            GlobalValues.gjymterid = INIHelper.Read(GlobalValues.systemSectionName, "gjymterid", "", iniFileName);
            GlobalValues.gjymqudao = INIHelper.Read(GlobalValues.systemSectionName, "gjymqudao", "", iniFileName);
            GlobalValues.gjymkey = INIHelper.Read(GlobalValues.systemSectionName, "gjymkey", "", iniFileName);
            GlobalValues.gjymip = INIHelper.Read(GlobalValues.systemSectionName, "gjymip", "", iniFileName);
            GlobalValues.gjymport = INIHelper.Read(GlobalValues.systemSectionName, "gjymport", "", iniFileName);

            GlobalValues.gjymmerid2 = INIHelper.Read(GlobalValues.systemSectionName, "gjymmerid2", "", iniFileName);
            GlobalValues.gjymterid2 = INIHelper.Read(GlobalValues.systemSectionName, "gjymterid2", "", iniFileName);
            GlobalValues.gjymqudao2 = INIHelper.Read(GlobalValues.systemSectionName, "gjymqudao2", "", iniFileName);
            GlobalValues.gjymkey2 = INIHelper.Read(GlobalValues.systemSectionName, "gjymkey2", "", iniFileName);
            GlobalValues.yhkflag = INIHelper.Read(GlobalValues.systemSectionName, "yhkflag", "", iniFileName);

        }

        /// <summary>
        /// 读取cfg.json配置文件
        /// </summary>
        private void initCfgJson()
        {
            string cfgFileName = GlobalValues.AppPath + "\\" + GlobalValues.cfgFileName;
            try
            {
                // A failure is only written to the console, so GlobalValues.cfgJson is not
                // assigned by this call and loading carries on.
                GlobalValues.cfgJson = cfg.JsonHelper.Readjson(cfgFileName, dbmanage);
            }
            catch (Exception ex)
            {
                Console.WriteLine("logowin initCfgJson ex:" + ex.Message);
            }
        }

        /// <summary>
        /// 初始化主扫付款方式
        /// </summary>
        private void initPaymentType()
        {
            // The app config must hold a "paymentType" array whose entries carry "des" and "val".
            JObject appcfg = CommonTools.getAppcfg();

            string paymentTypeName = "";
            string paymentTypeCode = "";
            // The token is converted to text and parsed again to get a JArray.
            JArray paymentType = JArray.Parse(appcfg.GetValue("paymentType").ToString());
            for (int i = 0; i < paymentType.Count; i++)
            {
                paymentTypeName = paymentType[i]["des"].ToString().Trim();
                paymentTypeCode = paymentType[i]["val"].ToString().Trim();

                // Codes already stored are skipped, so running this on every load adds only new
                // codes and never renames an existing one.
                if (!DBManage.CheckExistsPaymentType(paymentTypeCode))
                {
                    DBManage.CreateNewPaymentType(paymentTypeCode, paymentTypeName);
                }
            }

        }

        /// <summary>
        /// 收款金额回调，更新主界面金额
        /// </summary>
        private class AmountCallback : IAmountCallBck
        {
            /// <summary>
            /// Holds the MainWin that Check opened.
            /// </summary>
            private MainWin sMainWin;

            public AmountCallback(MainWin main)
            {
                sMainWin = main;
            }

            /// <summary>
            /// Errors from SetAmount are logged and swallowed, so they do not travel back into
            /// SpyUtil or SocketHelper.
            /// </summary>
            public void updateView(string amount)
            {
                try
                {
                    sMainWin.SetAmount(amount);
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog(ex.Message);
                }
            }
        }


    }
}
