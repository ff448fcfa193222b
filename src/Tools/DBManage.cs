using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace FenteVia.Tools
{
    /// <summary>
    /// 本地数据库(SQLite)操作，库文件 FenteVia.db 在程序目录，首次使用时按 schema.sql 建库
    /// </summary>
    class DBManage
    {
        /// <summary>
        /// Resolved against GlobalValues.AppPath, not the current directory.
        /// </summary>
        private const string DbFileName = "FenteVia.db";
        private const string SchemaFileName = "schema.sql";
        /// <summary>
        /// Guards database creation and the termsn counter. Monitor locks are re-entrant, so
        /// GetTemSn calling GetMyConn while holding this lock does not deadlock.
        /// </summary>
        private static readonly object dbLock = new object();

        //交接班表各版本字段：v1 8列，v2 26列，v3 52列
        private static readonly string[] settlementV1 = { "merna", "begintime", "endtime", "paynum", "payamount", "refundnum", "refundamount", "settlementamount" };
        private static readonly string[] settlementV2 = { "wpaynum", "wpayamt", "zpaynum", "zpayamt", "ypaynum", "ypayamt", "wvoidnum", "wvoidamt", "zvoidnum", "zvoidamt", "yvoidnum", "yvoidamt", "wrefundnum", "wrefundamt", "zrefundnum", "zrefundamt", "yrefundnum", "yrefundamt" };
        private static readonly string[] settlementV3 = { "totalnum", "totalamt", "userid", "merno", "terno",
            "posflag", "pospaynum", "pospayamt", "posvoidnum", "posvoidamt", "posrefundnum", "posrefundamt", "postotalnum", "postotalamt",
            "dpflag", "dpmerna", "dpmerno", "dpterno", "dppaynum", "dppayamt", "dpvoidnum", "dpvoidamt", "dprefundnum", "dprefundamt", "dptotalnum", "dptotalamt" };

        //交易类型 tb_maintrans.transid
        private const string TransPay = "1";
        /// <summary>
        /// ShiftWork filters on the literals '1', '2' and '3', which must match these values.
        /// </summary>
        private const string TransRefund = "2";
        private const string TransVoid = "3";
        private const string TransQuery = "4";

        #region 连接与通用方法
        /// <summary>
        /// 取得一个新的已打开连接，调用方负责关闭；库文件不存在时先建库
        /// </summary>
        public static SQLiteConnection GetMyConn()
        {
            string dbFile = Path.Combine(GlobalValues.AppPath, DbFileName);
            lock (dbLock)
            {
                // The check and creation run under the lock, so two first callers cannot both
                // build the schema; opening connections happens outside it.
                if (!File.Exists(dbFile))
                {
                    CreateDB(dbFile);
                }
            }
            // Every call makes a new connection, so the caller must dispose it.
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;");
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 建库：执行程序目录下的 schema.sql，失败时删除半成品库文件
        /// </summary>
        private static void CreateDB(string dbFile)
        {
            // Read before the try: if schema.sql is missing, no database file exists yet to clean
            // up.
            string schema = File.ReadAllText(Path.Combine(GlobalValues.AppPath, SchemaFileName), Encoding.UTF8);
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;"))
                {
                    conn.Open();
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    using (SQLiteCommand cmd = new SQLiteCommand(schema, conn, tran))
                    {
                        // The whole script runs as one command inside one transaction, so a
                        // failing statement leaves no partial schema committed.
                        cmd.ExecuteNonQuery();
                        tran.Commit();
                    }
                }
            }
            catch
            {
                // Pooled connections can keep the file open. Clearing the pools lets File.Delete
                // remove it, so the next GetMyConn builds the database again.
                SQLiteConnection.ClearAllPools();
                File.Delete(dbFile);
                throw;
            }
        }

        /// <summary>
        /// 生成命令，参数依次为 @p0、@p1 ...，null 按空串保存
        /// </summary>
        private static SQLiteCommand NewCmd(SQLiteConnection conn, string sql, object[] args)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            for (int i = 0; i < args.Length; i++)
            {
                // Names follow argument position: the third argument binds @p2.
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? "");
            }
            return cmd;
        }

        private static int ExecSql(string sql, params object[] args)
        {
            using (SQLiteConnection conn = GetMyConn())
            using (SQLiteCommand cmd = NewCmd(conn, sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 查询第一行第一列，无结果返回空串
        /// </summary>
        private static string ExecScalar(string sql, params object[] args)
        {
            using (SQLiteConnection conn = GetMyConn())
            using (SQLiteCommand cmd = NewCmd(conn, sql, args))
            {
                object o = cmd.ExecuteScalar();
                // Trimmed, so a value of only spaces comes back as "", the same as no row.
                return o == null || o is DBNull ? "" : o.ToString().Trim();
            }
        }
        #endregion

        #region 参数
        /// <summary>
        /// 读取参数 tb_param，不存在返回空串
        /// </summary>
        public string SeclectDB_Param(string sModel)
        {
            return ExecScalar("SELECT val FROM tb_param WHERE model=@p0", sModel);
        }

        /// <summary>
        /// 保存参数(不存在则新增)，成功返回 "0"，失败返回错误信息
        /// </summary>
        public string UpdateDB_Param(string sModel, string sVal)
        {
            try
            {
                // Returns "0", not "", on success.
                ExecSql("INSERT OR REPLACE INTO tb_param (model, val) VALUES (@p0, @p1)", sModel, sVal);
                return "0";
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("UpdateDB_Param：" + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// 保存参数描述(如交易状态码的中文说明)，已存在则更新
        /// </summary>
        public static void setParamDes(string sModel, string sVal, string sDes)
        {
            ExecSql("INSERT OR REPLACE INTO tb_paramdes (model, val, des) VALUES (@p0, @p1, @p2)", sModel, sVal, sDes);
        }

        /// <summary>
        /// 交易状态说明，未登记的状态码返回 "未知状态（码）"
        /// </summary>
        public static string GetStatusDes(string sCode)
        {
            try
            {
                // An empty description counts as unregistered.
                string des = ExecScalar("SELECT des FROM tb_paramdes WHERE model='status' AND val=@p0", sCode);
                if (!"".Equals(des))
                    return des;
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("GetStatusDes：" + ex.Message);
            }
            return "未知状态（" + sCode + "）";
        }

        /// <summary>
        /// 付款方式是否已登记
        /// </summary>
        public static bool CheckExistsPaymentType(string sCode)
        {
            return !"".Equals(ExecScalar("SELECT val FROM tb_paramdes WHERE model='paymenttype' AND val=@p0", sCode));
        }

        /// <summary>
        /// 登记付款方式
        /// </summary>
        public static void CreateNewPaymentType(string sCode, string sName)
        {
            setParamDes("paymenttype", sCode, sName);
        }

        /// <summary>
        /// 付款方式名称，未知或出错返回空串(catch 中也会调用，不抛异常)
        /// </summary>
        public static string GetPaymentType(string sCode)
        {
            try
            {
                return ExecScalar("SELECT des FROM tb_paramdes WHERE model='paymenttype' AND val=@p0", sCode);
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("GetPaymentType：" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 下一个终端流水号(1-999999循环)，失败返回空串
        /// </summary>
        public static string GetTemSn()
        {
            try
            {
                lock (dbLock)
                {
                    using (SQLiteConnection conn = GetMyConn())
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        int sn;
                        // The read and the write share one transaction under the lock, so two
                        // callers cannot get the same number.
                        using (SQLiteCommand cmd = NewCmd(conn, "SELECT val FROM tb_param WHERE model='termsn'", new object[0]))
                        {
                            object o = cmd.ExecuteScalar();
                            sn = CommonTools.strToInt(o == null ? "" : o.ToString()) + 1;
                        }
                        // Wraps around: a stored 999999 gives 1000000, which restarts at 1. Any
                        // other value outside the range restarts at 1 too.
                        if (sn < 1 || sn > 999999)
                            sn = 1;
                        using (SQLiteCommand cmd = NewCmd(conn, "INSERT OR REPLACE INTO tb_param (model, val) VALUES ('termsn', @p0)", new object[] { sn.ToString() }))
                        {
                            cmd.ExecuteNonQuery();
                        }
                        tran.Commit();
                        return sn.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("GetTemSn：" + ex.Message);
                return "";
            }
        }
        #endregion

        #region 建表
        /// <summary>
        /// 表是否存在
        /// </summary>
        public static bool CheckExistsTable(string sTable)
        {
            return !"".Equals(ExecScalar("SELECT name FROM sqlite_master WHERE type='table' AND name=@p0", sTable));
        }

        /// <summary>
        /// 表的列数
        /// </summary>
        public static int getTableColumnCount(string sTable)
        {
            // An unknown table yields 0.
            return CommonTools.strToInt(ExecScalar("SELECT COUNT(*) FROM pragma_table_info(@p0)", sTable));
        }

        /// <summary>
        /// 创建交接班表(最新 52 列)
        /// </summary>
        public static void CreateSettlementTable()
        {
            // Produces "merna TEXT, begintime TEXT, ..., dptotalamt TEXT": 8 + 18 + 26 = 52
            // columns, all TEXT, in array order.
            string cols = string.Join(" TEXT, ", settlementV1.Concat(settlementV2).Concat(settlementV3)) + " TEXT";
            // There is no IF NOT EXISTS, so this throws when the table is already there.
            ExecSql("CREATE TABLE tb_settlement (" + cols + ")");
        }

        /// <summary>
        /// 交接班表 8 列升级到 26 列(分渠道统计)，并接着升级到最新
        /// </summary>
        public static void modifySettlementV2()
        {
            // V3 follows, so an 8-column table ends with all 52 columns in one call.
            AddSettlementColumns(settlementV2);
            modifySettlementV3();
        }

        /// <summary>
        /// 交接班表 26 列升级到 52 列(操作员、POS、单品)
        /// </summary>
        public static void modifySettlementV3()
        {
            AddSettlementColumns(settlementV3);
        }

        /// <summary>
        /// 补上交接班表缺少的列
        /// </summary>
        private static void AddSettlementColumns(string[] cols)
        {
            using (SQLiteConnection conn = GetMyConn())
            {
                List<string> exists = new List<string>();
                using (SQLiteCommand cmd = NewCmd(conn, "SELECT name FROM pragma_table_info('tb_settlement')", new object[0]))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        exists.Add(reader["name"].ToString().ToLower());
                }
                // Only missing columns are added, so a rerun after a partial upgrade continues
                // where it stopped.
                foreach (string col in cols.Where(c => !exists.Contains(c)))
                {
                    using (SQLiteCommand cmd = NewCmd(conn, "ALTER TABLE tb_settlement ADD COLUMN " + col + " TEXT", new object[0]))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 创建操作员表
        /// </summary>
        public static void CreateUserTable()
        {
            // Every user query in this class uses the name tb_user_new.
            ExecSql("CREATE TABLE tb_user_new (id INTEGER PRIMARY KEY AUTOINCREMENT, username TEXT, password TEXT, createtime TEXT, lastlogintime TEXT, status TEXT, reserve TEXT)");
        }

        /// <summary>
        /// 清空交接班记录
        /// </summary>
        public void ClearSettlement()
        {
            ExecSql("DELETE FROM tb_settlement");
        }

        /// <summary>
        /// 清空交易记录，成功返回空串，失败返回提示信息
        /// </summary>
        public string ClearMainTrans()
        {
            try
            {
                ExecSql("DELETE FROM tb_maintrans; DELETE FROM tb_orderinfo; DELETE FROM tb_orderdetail;");
                return "";
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("ClearMainTrans：" + ex.Message);
                return "清理交易记录失败！[ " + ex.Message + " ]";
            }
        }
        #endregion

        #region 商户
        /// <summary>
        /// 保存下载的终端密钥：存入商户号终端号相同的各商户行(下载前管理窗口已写入号码，通用与单品商户可相同)；
        /// 都没有时，商户号终端号与当前单品商户一致则存为单品商户(qdbs 1)，否则存为通用商户(qdbs 0)
        /// </summary>
        public bool UpdateTermKey(string sMerNa, string sMerNo, string sTermNo, string sTermKey, string sBankFlag)
        {
            try
            {
                // Updates every row with these numbers. When the general and single-item merchants
                // share numbers, both rows get the key.
                int n = ExecSql("UPDATE tb_merchant SET merna=@p0, termkey=@p1, bankflag=@p2 WHERE merno=@p3 AND termno=@p4",
                    sMerNa, sTermKey, sBankFlag, sMerNo, sTermNo);
                if (n > 0)
                {
                    return true;
                }
                string sQdbs = "0";
                // The GlobalValues numbers are trimmed before comparing; the arguments are
                // compared as given.
                if (sMerNo.Equals(GlobalValues.MerNoDp.Trim()) && sTermNo.Equals(GlobalValues.TermNoDp.Trim())
                    && !(sMerNo.Equals(GlobalValues.MerNo.Trim()) && sTermNo.Equals(GlobalValues.TermNo.Trim())))
                {
                    sQdbs = "1";
                }
                return ExecSql("INSERT OR REPLACE INTO tb_merchant (merna, merno, termno, termkey, bankflag, qdbs) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                    sMerNa, sMerNo, sTermNo, sTermKey, sBankFlag, sQdbs) > 0;
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("UpdateTermKey：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 按商户号终端号取终端密钥，找不到返回空串
        /// </summary>
        public static string GetTermKey(string sMerNo, string sTermNo)
        {
            try
            {
                // Null becomes "" and both numbers are trimmed before matching.
                return ExecScalar("SELECT termkey FROM tb_merchant WHERE merno=@p0 AND termno=@p1",
                    (sMerNo ?? "").Trim(), (sTermNo ?? "").Trim());
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("GetTermKey：" + ex.Message);
                return "";
            }
        }
        #endregion

        #region 操作员
        /// <summary>
        /// 操作员登录：0 无此账号，1 已停用，2 密码错，3 读库失败，4 成功(记录登录时间)
        /// </summary>
        public static int LoginUser(string sName, string sPwd, string sLoginTime)
        {
            try
            {
                string pwd = null, status = null;
                using (SQLiteConnection conn = GetMyConn())
                using (SQLiteCommand cmd = NewCmd(conn, "SELECT password, status FROM tb_user_new WHERE username=@p0", new object[] { sName }))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // Only the first row for the name is read.
                    if (!reader.Read())
                        return 0;
                    pwd = reader["password"].ToString();
                    status = reader["status"].ToString().Trim();
                }
                // Status is checked before the password, so a disabled account gets 1 whatever
                // password was typed. Only "1" counts as enabled.
                if (!"1".Equals(status))
                    return 1;
                if (!pwd.Equals(sPwd))
                    return 2;
                // The login time is stored only on success.
                ExecSql("UPDATE tb_user_new SET lastlogintime=@p0 WHERE username=@p1", sLoginTime, sName);
                return 4;
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("LoginUser：" + ex.Message);
                return 3;
            }
        }

        /// <summary>
        /// 操作员是否存在
        /// </summary>
        public static bool CheckUserExist(string sName)
        {
            return !"".Equals(ExecScalar("SELECT id FROM tb_user_new WHERE username=@p0", sName));
        }

        /// <summary>
        /// 新增操作员，状态为启用
        /// </summary>
        public static void InstertUser(string sName, string sPwd, string sCreateTime)
        {
            ExecSql("INSERT INTO tb_user_new (username, password, createtime, lastlogintime, status, reserve) VALUES (@p0, @p1, @p2, '', '1', '')",
                sName, sPwd, sCreateTime);
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        public static void ResetUserPwd(string sName, string sPwd)
        {
            ExecSql("UPDATE tb_user_new SET password=@p0 WHERE username=@p1", sPwd, sName);
        }

        /// <summary>
        /// 启用("1")或停用("0")操作员
        /// </summary>
        public static bool setUserStatus(string sName, string sStatus)
        {
            try
            {
                return ExecSql("UPDATE tb_user_new SET status=@p0 WHERE username=@p1", sStatus, sName) > 0;
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("setUserStatus：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 删除操作员
        /// </summary>
        public static bool DeleteUser(string sName)
        {
            try
            {
                return ExecSql("DELETE FROM tb_user_new WHERE username=@p0", sName) > 0;
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("DeleteUser：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 全部操作员，按创建顺序；出错返回空列表
        /// </summary>
        public static List<User> getAllUser()
        {
            List<User> list = new List<User>();
            try
            {
                using (SQLiteConnection conn = GetMyConn())
                using (SQLiteCommand cmd = NewCmd(conn, "SELECT * FROM tb_user_new ORDER BY id", new object[0]))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        User user = new User();
                        user.Id = reader["id"].ToString();
                        user.UserName = reader["username"].ToString().Trim();
                        user.Password = reader["password"].ToString();
                        user.CreateTime = reader["createtime"].ToString().Trim();
                        user.LastLoginTime = reader["lastlogintime"].ToString().Trim();
                        user.Status = reader["status"].ToString().Trim();
                        user.Reserve = reader["reserve"].ToString().Trim();
                        list.Add(user);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("getAllUser：" + ex.Message);
            }
            return list;
        }
        #endregion

        #region 交易流水 tb_maintrans
        /// <summary>
        /// 新增一条流水，操作员、打印次数、已退金额自动填写
        /// </summary>
        private static bool InsertTrans(Dictionary<string, string> row)
        {
            try
            {
                // These three always overwrite whatever the caller put in the row.
                row["userid"] = GlobalValues.UserId;
                row["printtimes"] = "0";
                row["refundamount"] = "0";
                // Column names are the dictionary keys, all fixed strings set in this class; each
                // value binds to @ plus its key.
                string sql = "INSERT INTO tb_maintrans (" + string.Join(", ", row.Keys) + ") VALUES (@" + string.Join(", @", row.Keys) + ")";
                using (SQLiteConnection conn = GetMyConn())
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    foreach (KeyValuePair<string, string> kv in row)
                        cmd.Parameters.AddWithValue("@" + kv.Key, (kv.Value ?? "").Trim());
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("InsertTrans：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 按流水号更新，流水不存在返回 false
        /// </summary>
        private static bool UpdateTrans(string sSysNo, Dictionary<string, string> row)
        {
            try
            {
                // The key parameter has its own name, so a "sysno" entry in row cannot collide
                // with it.
                string sql = "UPDATE tb_maintrans SET " + string.Join(", ", row.Keys.Select(k => k + "=@" + k)) + " WHERE sysno=@sysno_key";
                using (SQLiteConnection conn = GetMyConn())
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    foreach (KeyValuePair<string, string> kv in row)
                        cmd.Parameters.AddWithValue("@" + kv.Key, (kv.Value ?? "").Trim());
                    cmd.Parameters.AddWithValue("@sysno_key", sSysNo ?? "");
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("UpdateTrans：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 由接口请求参数生成流水
        /// </summary>
        private static Dictionary<string, string> PaylistRow(Dictionary<string, string> paylist, string sTransId, string sSysNo, string sUpdateDate, string sOrigSysNo)
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            row["sysno"] = sSysNo;
            row["origsysno"] = sOrigSysNo;
            row["transid"] = sTransId;
            row["updatetime"] = sUpdateDate;
            row["backcode"] = "";
            string[,] map = { { "merno", "MerNo" }, { "termno", "TermNo" }, { "bankflag", "BankFlag" }, { "termsn", "TermSn" },
                { "senddate", "TransDt" }, { "accountno", "AccountNo" }, { "orderamount", "OrderAmount" }, { "paymenttype", "PaymentType" }, { "backorderno", "BackOrderNo" } };
            for (int i = 0; i < map.GetLength(0); i++)
            {
                string v;
                // Keys missing from paylist are stored as "".
                row[map[i, 0]] = paylist.TryGetValue(map[i, 1], out v) ? v : "";
            }
            return row;
        }

        /// <summary>
        /// 由原交易生成 POS 流水
        /// </summary>
        private static Dictionary<string, string> PosRow(MainTrans mt, string sTransId, string sSysNo, string sDateTime, string sPosTransId)
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            row["sysno"] = sSysNo;
            row["origsysno"] = mt.sysNo;
            row["transid"] = sTransId;
            row["transidchild"] = sPosTransId;
            row["appnameid"] = mt.appNameId;
            row["merno"] = mt.merNo;
            row["termno"] = mt.termNo;
            row["bankflag"] = mt.bankFlag;
            row["accountno"] = mt.accountNo;
            row["orderamount"] = mt.orderAmount;
            row["paymenttype"] = mt.paymentType;
            row["backorderno"] = mt.backOrderNo;
            row["senddate"] = sDateTime;
            row["updatetime"] = CommonTools.addSplitToDt2(sDateTime);
            row["backcode"] = "";
            return row;
        }

        /// <summary>
        /// POS 返回结果(resCode、resMsg、amt 元、traceNo、refNo ...)转为流水字段
        /// </summary>
        private static Dictionary<string, string> PosResult(string sJson, out string sResCode, out int iAmt)
        {
            JObject jo;
            try
            {
                // Unparsable text gives an empty object. All fields then become "" and the amount
                // 0, while posjson still keeps the raw text.
                jo = JObject.Parse(sJson);
            }
            catch (Exception)
            {
                jo = new JObject();
            }
            // A missing key casts to null, stored as "".
            sResCode = (string)jo["resCode"] ?? "";
            iAmt = YuanToFen((string)jo["amt"]);
            Dictionary<string, string> row = new Dictionary<string, string>();
            row["backcode"] = sResCode;
            row["backmsg"] = (string)jo["resMsg"] ?? "";
            row["payamount"] = iAmt.ToString();
            row["backorderno"] = (string)jo["refNo"] ?? "";
            row["termsn"] = (string)jo["traceNo"] ?? "";
            row["backdate"] = CommonTools.getDt("yyyyMMddHHmmss");
            row["posjson"] = sJson;
            return row;
        }

        /// <summary>
        /// 元转分，如 "12.50" 得 1250，负号忽略，非数字得 0
        /// </summary>
        private static int YuanToFen(string sYuan)
        {
            decimal d;
            // Uses the invariant culture with the minus sign stripped. "-3.10" gives 310 and
            // "1,250.00" gives 125000.
            if (sYuan == null || !decimal.TryParse(sYuan.Replace("-", ""), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d))
                return 0;
            // Halves round to even: "0.125" gives 12 and "0.135" gives 14.
            return (int)Math.Round(d * 100);
        }

        private static bool IsFinalCode(string sCode)
        {
            // UpdateQuery and UpdateQueryPos treat these codes as final and avoid overwriting
            // them.
            return "00".Equals(sCode) || "02".Equals(sCode) || "03".Equals(sCode);
        }

        /// <summary>
        /// 退款/撤销成功后更新原交易：累计已退金额，全额退款置 02，撤销置 03
        /// </summary>
        private static bool MarkOrigTrans(string sOrigSysNo, string sCode, int iAmt, string sOrderAmount, string sPriorRefund)
        {
            // For example, an order of 10000 with 3000 already refunded and a refund of 7000
            // reaches 10000, so backcode becomes 02. A total of 9000 would keep the original code.
            int total = CommonTools.strToInt(sPriorRefund) + iAmt;
            Dictionary<string, string> row = new Dictionary<string, string>();
            row["refundamount"] = total.ToString();
            // A void sets 03 regardless of the amounts.
            if ("03".Equals(sCode) || total >= CommonTools.strToInt(sOrderAmount))
            {
                row["backcode"] = sCode;
            }
            return UpdateTrans(sOrigSysNo, row);
        }

        /// <summary>
        /// 扫码收款下单记录
        /// </summary>
        public static bool InsertPay(Dictionary<string, string> paylist, string sSysNo, string sUpdateDate)
        {
            Dictionary<string, string> row = PaylistRow(paylist, TransPay, sSysNo, sUpdateDate, "");
            // paylist must contain QrCode and TotalAmount. The indexer throws otherwise, outside
            // the catch in InsertTrans.
            row["accountno"] = paylist["QrCode"];
            row["orderamount"] = paylist["TotalAmount"];
            return InsertTrans(row);
        }

        /// <summary>
        /// 扫码收款结果，respSysNo 为平台流水号
        /// </summary>
        public static bool UpdatePay(string sSysNo, string sRspCode, string sRspMsg, string sPayAmount, string sRespSysNo, string sBackOrderNo, string sPaymentType)
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            row["backcode"] = sRspCode;
            row["backmsg"] = sRspMsg;
            row["payamount"] = sPayAmount;
            row["orderno"] = sRespSysNo;
            row["backorderno"] = sBackOrderNo;
            row["paymenttype"] = sPaymentType;
            row["backdate"] = CommonTools.getDt("yyyyMMddHHmmss");
            return UpdateTrans(sSysNo, row);
        }

        /// <summary>
        /// 单品营销订单信息
        /// </summary>
        public static void InsertOrderInfo(string sSysNo, string sSendDate, string sActivityName, string sAmount)
        {
            try
            {
                ExecSql("INSERT INTO tb_orderinfo (sysno, senddate, activityname, amount) VALUES (@p0, @p1, @p2, @p3)", sSysNo, sSendDate, sActivityName, sAmount);
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("InsertOrderInfo：" + ex.Message);
            }
        }

        /// <summary>
        /// 单品营销订单结果(实付与优惠金额)
        /// </summary>
        public static bool UpdateOrderInfo(string sSysNo, string sPayAmount, string sActivityName, string sDctAmount, string sMerDctAmount)
        {
            try
            {
                return ExecSql("UPDATE tb_orderinfo SET payamount=@p0, activityname=@p1, dctamount=@p2, merdctamount=@p3 WHERE sysno=@p4",
                    sPayAmount, sActivityName, sDctAmount, sMerDctAmount, sSysNo) > 0;
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("UpdateOrderInfo：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 单品营销商品明细
        /// </summary>
        public static void InsertOrderDetail(string sSysNo, string sGoodsId, int iPrice, int iSum)
        {
            try
            {
                ExecSql("INSERT INTO tb_orderdetail (sysno, goods_id, price, sum) VALUES (@p0, @p1, @p2, @p3)", sSysNo, sGoodsId, iPrice, iSum);
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("InsertOrderDetail：" + ex.Message);
            }
        }

        /// <summary>
        /// 平台返回的商品明细(goodsInfo 数组，按 id 对应)存入各商品行
        /// </summary>
        public static bool UpdateOrderDetail(string sSysNo, string sGoodsInfo)
        {
            try
            {
                // sGoodsInfo must be a JSON array. Each element is stored compactly on the row
                // with the same sysno and goods_id; unmatched ids update nothing.
                foreach (JToken goods in JArray.Parse(sGoodsInfo))
                {
                    ExecSql("UPDATE tb_orderdetail SET respinfo=@p0 WHERE sysno=@p1 AND goods_id=@p2",
                        goods.ToString(Newtonsoft.Json.Formatting.None), sSysNo, (string)goods["id"]);
                }
                return true;
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("UpdateOrderDetail：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// POS 收款记录，金额为元(两位小数)，存为分
        /// </summary>
        public static bool InsertPayPos(string sSysNo, string sAmount, string sDateTime, string sAppName, string sPaymentType, string sTransId)
        {
            // Built from an empty MainTrans; the fields set below are the ones a new POS payment
            // supplies.
            Dictionary<string, string> row = PosRow(new MainTrans(), TransPay, sSysNo, sDateTime, sTransId);
            row["origsysno"] = "";
            row["appnameid"] = sAppName;
            row["paymenttype"] = sPaymentType;
            // The amount arrives in yuan: "88.80" is stored as 8880.
            row["orderamount"] = YuanToFen(sAmount).ToString();
            return InsertTrans(row);
        }

        /// <summary>
        /// POS 收款结果
        /// </summary>
        public static bool UpdatePayPos(string sSysNo, string sJson, string sAppName)
        {
            string code;
            int amt;
            Dictionary<string, string> row = PosResult(sJson, out code, out amt);
            row["appnameid"] = sAppName;
            return UpdateTrans(sSysNo, row);
        }

        /// <summary>
        /// 扫码退款记录
        /// </summary>
        public static bool InsertRefund(Dictionary<string, string> paylist, string sSysNo, string sUpdateDate, string sOrigSysNo)
        {
            Dictionary<string, string> row = PaylistRow(paylist, TransRefund, sSysNo, sUpdateDate, sOrigSysNo);
            // The refund amount, not the original order total, goes into orderamount.
            row["orderamount"] = paylist["RefundAmount"];
            return InsertTrans(row);
        }

        /// <summary>
        /// 扫码退款结果，成功时累计原交易已退金额
        /// </summary>
        public static bool UpdateRefund(string sSysNo, string sOrigSysNo, string sRespSysNo, string sBackOrderNo, string sRspCode, string sRspMsg,
            string sRefundAmount, string sOrderAmount, string sPriorRefund)
        {
            return UpdateBack(TransRefund, sSysNo, sOrigSysNo, sRespSysNo, sBackOrderNo, sRspCode, sRspMsg, sRefundAmount, sOrderAmount, sPriorRefund);
        }

        /// <summary>
        /// 扫码撤销记录
        /// </summary>
        public static bool InsertVoid(Dictionary<string, string> paylist, string sSysNo, string sUpdateDate, string sOrigSysNo)
        {
            Dictionary<string, string> row = PaylistRow(paylist, TransVoid, sSysNo, sUpdateDate, sOrigSysNo);
            // Void rows also take paylist["RefundAmount"].
            row["orderamount"] = paylist["RefundAmount"];
            return InsertTrans(row);
        }

        /// <summary>
        /// 扫码撤销结果，成功时原交易置为已撤销
        /// </summary>
        public static bool UpdateVoid(string sSysNo, string sOrigSysNo, string sRespSysNo, string sBackOrderNo, string sRspCode, string sRspMsg,
            string sRefundAmount, string sOrderAmount, string sPriorRefund)
        {
            return UpdateBack(TransVoid, sSysNo, sOrigSysNo, sRespSysNo, sBackOrderNo, sRspCode, sRspMsg, sRefundAmount, sOrderAmount, sPriorRefund);
        }

        private static bool UpdateBack(string sTransId, string sSysNo, string sOrigSysNo, string sRespSysNo, string sBackOrderNo, string sRspCode, string sRspMsg,
            string sRefundAmount, string sOrderAmount, string sPriorRefund)
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            row["backcode"] = sRspCode;
            row["backmsg"] = sRspMsg;
            row["payamount"] = sRefundAmount;
            row["orderno"] = sRespSysNo;
            row["backorderno"] = sBackOrderNo;
            row["backdate"] = CommonTools.getDt("yyyyMMddHHmmss");
            bool result = UpdateTrans(sSysNo, row);
            // Only "00" touches the original; a failed refund or void leaves it unchanged.
            if (result && "00".Equals(sRspCode))
            {
                // For a void the amount is still added to refundamount; code 03 is set either way.
                result = MarkOrigTrans(sOrigSysNo, TransVoid.Equals(sTransId) ? "03" : "02", CommonTools.strToInt(sRefundAmount), sOrderAmount, sPriorRefund);
            }
            return result;
        }

        /// <summary>
        /// POS 退款记录(32/12/52 全额，34/14/54 部分)
        /// </summary>
        public static bool InsertRefundPos(MainTrans mt, string sSysNo, string sDateTime, string sPosTransId)
        {
            return InsertTrans(PosRow(mt, TransRefund, sSysNo, sDateTime, sPosTransId));
        }

        /// <summary>
        /// POS 退款结果，成功时累计原交易已退金额
        /// </summary>
        public static bool UpdateRefundPos(string sSysNo, string sOrigSysNo, string sJson, string sOrderAmount, string sPriorRefund)
        {
            string code;
            int amt;
            bool result = UpdateTrans(sSysNo, PosResult(sJson, out code, out amt));
            if (result && "00".Equals(code))
            {
                // The refunded amount comes from the amt of the POS reply, not from the request.
                result = MarkOrigTrans(sOrigSysNo, "02", amt, sOrderAmount, sPriorRefund);
            }
            return result;
        }

        /// <summary>
        /// POS 撤销记录
        /// </summary>
        public static bool InsertVoidPos(MainTrans mt, string sSysNo, string sDateTime, string sPosTransId)
        {
            return InsertTrans(PosRow(mt, TransVoid, sSysNo, sDateTime, sPosTransId));
        }

        /// <summary>
        /// POS 撤销结果，成功时原交易置为已撤销
        /// </summary>
        public static bool UpdateVoidPos(string sSysNo, string sOrigSysNo, string sJson)
        {
            string code;
            int amt;
            bool result = UpdateTrans(sSysNo, PosResult(sJson, out code, out amt));
            if (result && "00".Equals(code))
            {
                // With "0" order and prior amounts, refundamount becomes just this amount, and
                // code 03 is set regardless.
                result = MarkOrigTrans(sOrigSysNo, "03", amt, "0", "0");
            }
            return result;
        }

        /// <summary>
        /// 扫码查询记录，原交易为 origSysNo
        /// </summary>
        public static bool InsertQuery(Dictionary<string, string> paylist, string sSysNo, string sUpdateDate, string sOrigSysNo)
        {
            Dictionary<string, string> row = PaylistRow(paylist, TransQuery, sSysNo, sUpdateDate, sOrigSysNo);
            // Query rows store NewTermSn, not TermSn.
            row["termsn"] = paylist["NewTermSn"];
            return InsertTrans(row);
        }

        /// <summary>
        /// 扫码查询结果：mt.sysNo 为查询记录，mt.origSysNo 为原交易；
        /// 查得最终状态(00/02/03)或原交易此前尚无最终状态时，原交易同步为查询结果
        /// </summary>
        public static bool UpdateQuery(MainTrans mt, string sPrevBackCode)
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            row["backcode"] = mt.backCode;
            row["backmsg"] = mt.backMsg;
            row["payamount"] = mt.payAmount;
            row["orderno"] = mt.orderNo;
            row["backorderno"] = mt.backOrderNo;
            row["paymenttype"] = mt.paymentType;
            row["feeamt"] = mt.feeAmt;
            row["backdate"] = mt.backDate;
            bool result = UpdateTrans(mt.sysNo, row);
            // For example, if the original is already 00 and the query returns a non-final code,
            // only the query row changes. An original without a final code takes any query result.
            if (result && (IsFinalCode(mt.backCode) || !IsFinalCode(sPrevBackCode)))
            {
                result = UpdateTrans(mt.origSysNo, row);
            }
            return result;
        }

        /// <summary>
        /// POS 查询记录，原交易为 mt.sysNo
        /// </summary>
        public static bool InsertQueryPos(MainTrans mt, string sDateTime, string sPosTransId, string sSysNo)
        {
            return InsertTrans(PosRow(mt, TransQuery, sSysNo, sDateTime, sPosTransId));
        }

        /// <summary>
        /// POS 查询结果，查询成功且原交易此前尚无最终状态时原交易置为成功
        /// </summary>
        public static bool UpdateQueryPos(MainTrans mt, string sSysNo, string sJson, string sPrevBackCode)
        {
            string code;
            int amt;
            Dictionary<string, string> row = PosResult(sJson, out code, out amt);
            bool result = UpdateTrans(sSysNo, row);
            // Only a "00" reply updates the original, and only when the original was not already
            // final.
            if (result && "00".Equals(code) && !IsFinalCode(sPrevBackCode))
            {
                // Keeps the original row's own POS reply text.
                row.Remove("posjson");
                result = UpdateTrans(mt.sysNo, row);
            }
            return result;
        }

        /// <summary>
        /// 打印次数加一，key 为小票第 9 个字段(流水号)
        /// </summary>
        public static void UpdatePrintTimes(string sSysNo)
        {
            try
            {
                // CAST turns "" into 0, so the first print gives 1. An unknown sysno updates
                // nothing.
                ExecSql("UPDATE tb_maintrans SET printtimes=CAST(printtimes AS INTEGER)+1 WHERE sysno=@p0", sSysNo);
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("UpdatePrintTimes：" + ex.Message);
            }
        }

        /// <summary>
        /// 取一笔交易：sType "0" 按流水号 sSysNo，否则按平台订单号 sBackOrderNo；sTransId 非空时限定交易类型。
        /// 找不到返回空对象(不返回 null)，origSysNo 为找到记录的流水号
        /// </summary>
        public static MainTrans GetOrigMainTransInfo(string sType, string sSysNo, string sBackOrderNo, string sTransId)
        {
            MainTrans mt = new MainTrans();
            try
            {
                string where = "0".Equals(sType) ? "sysno=@p0" : "backorderno=@p0";
                // An empty @p1 disables the type filter. If several rows match, the one with the
                // largest sysno wins.
                string sql = "SELECT * FROM tb_maintrans WHERE " + where + " AND (@p1='' OR transid=@p1) ORDER BY sysno DESC LIMIT 1";
                using (SQLiteConnection conn = GetMyConn())
                using (SQLiteCommand cmd = NewCmd(conn, sql, new object[] { "0".Equals(sType) ? sSysNo : sBackOrderNo, sTransId }))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        mt.sysNo = reader["sysno"].ToString().Trim();
                        // origSysNo points at the found row itself, so follow-up transactions
                        // reference it.
                        mt.origSysNo = mt.sysNo;
                        mt.transId = reader["transid"].ToString().Trim();
                        mt.transIdChild = reader["transidchild"].ToString().Trim();
                        mt.appNameId = reader["appnameid"].ToString().Trim();
                        mt.merNo = reader["merno"].ToString().Trim();
                        mt.termNo = reader["termno"].ToString().Trim();
                        mt.bankFlag = reader["bankflag"].ToString().Trim();
                        mt.termSn = reader["termsn"].ToString().Trim();
                        mt.sendDate = reader["senddate"].ToString().Trim();
                        mt.accountNo = reader["accountno"].ToString().Trim();
                        mt.orderAmount = reader["orderamount"].ToString().Trim();
                        mt.refundAmount = reader["refundamount"].ToString().Trim();
                        mt.paymentType = reader["paymenttype"].ToString().Trim();
                        mt.orderNo = reader["orderno"].ToString().Trim();
                        mt.backOrderNo = reader["backorderno"].ToString().Trim();
                        mt.backCode = reader["backcode"].ToString().Trim();
                        mt.backMsg = reader["backmsg"].ToString().Trim();
                        mt.backDate = reader["backdate"].ToString().Trim();
                        mt.payAmount = reader["payamount"].ToString().Trim();
                        mt.feeAmt = reader["feeamt"].ToString().Trim();
                        mt.printTimes = reader["printtimes"].ToString().Trim();
                        mt.userId = reader["userid"].ToString().Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("GetOrigMainTransInfo：" + ex.Message);
            }
            // On a miss or an error the object comes back unfilled.
            return mt;
        }
        #endregion

        #region 交接班
        /// <summary>
        /// 交接班统计：上次交班结束到现在的交易，存入 tb_settlement。
        /// 返回 "开始时间,结束时间,收款笔数,收款金额(分),退款笔数,退款金额(分),结算金额(分)"，失败返回空串
        /// </summary>
        public static string ShiftWork()
        {
            try
            {
                using (SQLiteConnection conn = GetMyConn())
                {
                    // Periods are compared as text, so this format must match the updatetime
                    // values in tb_maintrans.
                    string sEnd = CommonTools.getDt("yyyy-MM-dd HH:mm:ss");
                    //首次交班统计此前全部交易，开始时间取最早一笔
                    string sLast = ShiftScalar(conn, "SELECT MAX(endtime) FROM tb_settlement");
                    // Only begintime uses this value; the counting below uses sLast.
                    string sBegin = "".Equals(sLast) ? ShiftScalar(conn, "SELECT MIN(updatetime) FROM tb_maintrans") : sLast;
                    if ("".Equals(sBegin))
                        sBegin = sEnd;
                    // The lower bound is exclusive and the upper inclusive, so a row at the
                    // previous end time belongs to the previous shift. With no earlier shift sLast
                    // is "", and every non-empty updatetime is later than "".
                    string[] range = { sLast, sEnd };
                    // Payments still count after a later refund or void (02, 03). Those come back
                    // through their own refund and void rows, so each side is counted once.
                    const string pay = "transid='1' AND backcode IN ('00','02','03')";
                    // Refund totals include voids.
                    const string back = "transid IN ('2','3') AND backcode='00'";

                    Dictionary<string, string> row = new Dictionary<string, string>();
                    row["userid"] = GlobalValues.UserId;
                    row["merna"] = GlobalValues.MerNa;
                    row["merno"] = GlobalValues.MerNo;
                    row["terno"] = GlobalValues.TermNo;
                    row["begintime"] = sBegin;
                    row["endtime"] = sEnd;
                    int[] p = ShiftSum(conn, pay, range, null);
                    int[] r = ShiftSum(conn, back, range, null);
                    row["paynum"] = p[0].ToString();
                    row["payamount"] = p[1].ToString();
                    row["refundnum"] = r[0].ToString();
                    row["refundamount"] = r[1].ToString();
                    // For example, a 10000 payment and a 3000 refund give paynum 1, refundnum 1,
                    // settlementamount 7000 fen and totalnum 2.
                    row["settlementamount"] = (p[1] - r[1]).ToString();
                    row["totalnum"] = (p[0] + r[0]).ToString();
                    // The *amt columns are in yuan via CentToYuan, while payamount, refundamount
                    // and settlementamount stay in fen.
                    row["totalamt"] = CommonTools.CentToYuan((p[1] - r[1]).ToString());

                    //微信、支付宝、云闪付
                    string[] channels = { "w", "z", "y" };
                    for (int i = 0; i < channels.Length; i++)
                    {
                        // The channels map to paymenttype "01", "02" and "03" in that order.
                        string type = "0" + (i + 1);
                        ShiftColumns(row, channels[i] + "pay", ShiftSum(conn, pay + " AND paymenttype=@x", range, type));
                        ShiftColumns(row, channels[i] + "void", ShiftSum(conn, "transid='3' AND backcode='00' AND paymenttype=@x", range, type));
                        ShiftColumns(row, channels[i] + "refund", ShiftSum(conn, "transid='2' AND backcode='00' AND paymenttype=@x", range, type));
                    }

                    //POS：有银行卡交易为 1，只有扫码POS为 2
                    int[] pp = ShiftSum(conn, pay + " AND transidchild<>''", range, null);
                    int[] pv = ShiftSum(conn, "transid='3' AND backcode='00' AND transidchild<>''", range, null);
                    int[] pr = ShiftSum(conn, "transid='2' AND backcode='00' AND transidchild<>''", range, null);
                    ShiftColumns(row, "pospay", pp);
                    ShiftColumns(row, "posvoid", pv);
                    ShiftColumns(row, "posrefund", pr);
                    row["postotalnum"] = (pp[0] + pv[0] + pr[0]).ToString();
                    row["postotalamt"] = CommonTools.CentToYuan((pp[1] - pv[1] - pr[1]).ToString());
                    // 0 with no POS rows; 1 when any POS payment, void or refund has paymenttype
                    // "04"; otherwise 2.
                    row["posflag"] = pp[0] + pv[0] + pr[0] == 0 ? "0"
                        : ShiftSum(conn, "(" + pay + " OR " + back + ") AND transidchild<>'' AND paymenttype=@x", range, "04")[0] > 0 ? "1" : "2";

                    //单品商户：只统计单品商户号的流水，未设置单品商户时为 0
                    const string dpMer = " AND merno<>'' AND merno=@x";
                    // dpflag follows the setting, independent of the counted rows.
                    row["dpflag"] = GlobalValues.isOpenDanPin ? "1" : "0";
                    row["dpmerna"] = GlobalValues.MerNaDp;
                    row["dpmerno"] = GlobalValues.MerNoDp;
                    row["dpterno"] = GlobalValues.TermNoDp;
                    int[] dp = ShiftSum(conn, pay + dpMer, range, GlobalValues.MerNoDp);
                    int[] dv = ShiftSum(conn, "transid='3' AND backcode='00'" + dpMer, range, GlobalValues.MerNoDp);
                    int[] dr = ShiftSum(conn, "transid='2' AND backcode='00'" + dpMer, range, GlobalValues.MerNoDp);
                    ShiftColumns(row, "dppay", dp);
                    ShiftColumns(row, "dpvoid", dv);
                    ShiftColumns(row, "dprefund", dr);
                    row["dptotalnum"] = (dp[0] + dv[0] + dr[0]).ToString();
                    row["dptotalamt"] = CommonTools.CentToYuan((dp[1] - dv[1] - dr[1]).ToString());

                    string sql = "INSERT INTO tb_settlement (" + string.Join(", ", row.Keys) + ") VALUES (@" + string.Join(", @", row.Keys) + ")";
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    {
                        foreach (KeyValuePair<string, string> kv in row)
                            cmd.Parameters.AddWithValue("@" + kv.Key, kv.Value ?? "");
                        cmd.ExecuteNonQuery();
                    }
                    // Only the first eight-column fields are returned, with all amounts in fen.
                    return string.Join(",", sBegin, sEnd, row["paynum"], row["payamount"], row["refundnum"], row["refundamount"], row["settlementamount"]);
                }
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("ShiftWork：" + ex.Message);
                return "";
            }
        }

        private static string ShiftScalar(SQLiteConnection conn, string sql)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                object o = cmd.ExecuteScalar();
                // MAX or MIN over no rows gives NULL, returned as "".
                return o == null || o is DBNull ? "" : o.ToString();
            }
        }

        /// <summary>
        /// 时间段内符合条件的流水：笔数与实付金额合计(分)
        /// </summary>
        private static int[] ShiftSum(SQLiteConnection conn, string where, string[] range, string x)
        {
            // CAST counts "" as 0, and IFNULL gives 0 when nothing matches.
            string sql = "SELECT COUNT(*), IFNULL(SUM(CAST(payamount AS INTEGER)), 0) FROM tb_maintrans WHERE updatetime>@b AND updatetime<=@e AND " + where;
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@b", range[0]);
                cmd.Parameters.AddWithValue("@e", range[1]);
                cmd.Parameters.AddWithValue("@x", x ?? "");
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    // An aggregate query always returns one row, so Read always succeeds.
                    return new int[] { Convert.ToInt32(reader[0]), Convert.ToInt32(reader[1]) };
                }
            }
        }

        private static void ShiftColumns(Dictionary<string, string> row, string prefix, int[] sum)
        {
            row[prefix + "num"] = sum[0].ToString();
            row[prefix + "amt"] = CommonTools.CentToYuan(sum[1].ToString());
        }
        #endregion
    }
}
