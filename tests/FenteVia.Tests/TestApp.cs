using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using FenteVia.Tools;

namespace FenteVia.Tests
{
    /// <summary>
    /// The program's files and start-up for a test. The program folder (GlobalValues.AppPath) is the test output
    /// folder, as LogoWin.Window_Loaded sets it to the exe folder. Install() lays a fresh install there: no
    /// FenteVia.db, no OcrConfig.ini, cfg.json and pos.ini as shipped. Loaded() runs the data part of
    /// LogoWin.Window_Loaded: LoadIniFile, initCfgJson, the table checks, setParamDes and initPaymentType.
    /// LogoWin's own private methods run on an instance whose constructor never ran, so no WPF code runs;
    /// Check() (machine binding and the windows) is left out.
    /// </summary>
    static class TestApp
    {
        public static string Dir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
        }

        public static string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>Fresh install, then the start-up data path.</summary>
        public static void Start()
        {
            Install();
            Loaded();
        }

        public static void Install()
        {
            GlobalValues.AppPath = Dir;
            GlobalValues.cfgJson = null;
            SQLiteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            File.Delete(PathOf("FenteVia.db"));
            File.Delete(PathOf("OcrConfig.ini"));
            File.Copy(PathOf("shipped/cfg.json"), PathOf("cfg.json"), true);
            File.Copy(PathOf("shipped/pos.ini"), PathOf("pos.ini"), true);
        }

        /// <summary>LogoWin.Window_Loaded up to Check().</summary>
        public static void Loaded()
        {
            GlobalValues.AppPath = Dir;
            object logoWin = FormatterServices.GetUninitializedObject(typeof(LogoWin));
            typeof(LogoWin).GetField("dbmanage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(logoWin, new DBManage());
            Call(logoWin, "LoadIniFile");
            Call(logoWin, "initCfgJson");

            // As in LogoWin.Window_Loaded
            if (!DBManage.CheckExistsTable("tb_settlement"))
            {
                DBManage.CreateSettlementTable();
            }
            else if (DBManage.getTableColumnCount("tb_settlement") == 8)
            {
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
            DBManage.setParamDes("status", "03", "已撤销");

            Call(logoWin, "initPaymentType");
        }

        /// <summary>Runs SQL on the program's database (test set-up only); args are @p0, @p1, ...</summary>
        public static void Sql(string sql, params object[] args)
        {
            using (SQLiteConnection conn = DBManage.GetMyConn())
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, args[i]);
                cmd.ExecuteNonQuery();
            }
        }

        private static void Call(object target, string method)
        {
            try
            {
                target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}
