/*
 * Loads the JSON configuration file and brings older files up to version 5, or builds a new
 * configuration when none is usable. Readjson parses the file into a JObject and then runs its
 * version checks in sequence, so one call can take a version-1 file through every upgrade,
 * rewriting the file via Writejson after each step. If the resulting object deserializes to an
 * Appcfg with no version, initCfg builds the configuration from the database "appcfg" parameter or
 * from a new Appcfg and writes it to the file. InitOrc supplies the OCR area settings from
 * OcrConfig.ini in the application folder.
 */
using IWshRuntimeLibrary;
using FenteVia.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace FenteVia.cfg
{
    class JsonHelper
    {
        /// <summary>
        /// Win32 call that copies the value of a key in an INI section into the buffer, or copies
        /// the supplied default when the key is absent; nSize caps the characters copied.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        public static JObject Readjson(string jsonfile, DBManage dBManage)
        {
            JObject jObject = new JObject();
            if (System.IO.File.Exists(jsonfile))
            {
                //文件存在，是否是第一阶段,是否增加OrcConfig对象
                try
                {
                    // The file is opened with FileShare.ReadWrite so reading still works when
                    // another handle holds it open. The reader is closed once the JSON is read,
                    // before the upgrades below call Writejson on the same path.
                    System.IO.FileStream fs = new System.IO.FileStream(jsonfile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                    System.IO.StreamReader sr = new System.IO.StreamReader(fs);
                    JsonTextReader jr = new JsonTextReader(sr);

                    // The cast throws if the top-level JSON is not an object; the catch below then
                    // leaves jObject as the empty object created above.
                    jObject = (JObject)JToken.ReadFrom(jr);//直接作为 JObject读取出来 
                    jr.Close();

                    //  Version = 1,没有orcConfig属性，增加该属性
                    if (jObject.Property("version") != null && jObject.Property("version").Value.ToString().Equals("1"))
                    {
                        jObject["version"] = "2";
                        // The OrcConfig is turned into a JObject by serializing it to a string and
                        // parsing that string back.
                        string json = JsonConvert.SerializeObject(InitOrc());
                        JObject jObj = (JObject)JsonConvert.DeserializeObject(json);
                        jObject["OrcConfig"] = jObj;
                        Writejson(jsonfile, jObject);//重新保存程序配置到文件里
                    }
                    //  Version = "2","S打印" 需要再包含 Print ,上传打印机标记
                    if (jObject.Property("version") != null && jObject.Property("version").Value.ToString().Equals("2"))
                    {
                        jObject["version"] = "3";
                        // Each later step rebuilds the object by deserializing into Appcfg,
                        // calling ResetParam and serializing again, so the saved JSON takes the
                        // shape that Appcfg serializes to.
                        Appcfg appcfg = JsonConvert.DeserializeObject<Appcfg>(jObject.ToString());
                        appcfg.ResetParam();
                        string json = JsonConvert.SerializeObject(appcfg);
                        jObject = (JObject)JsonConvert.DeserializeObject(json);
                        Writejson(jsonfile, jObject);
                    }
                    //  Version = 3,local is wrong
                    if (jObject.Property("version") != null && jObject.Property("version").Value.ToString().Equals("3"))
                    {
                        jObject["version"] = "4";
                        Appcfg appcfg = JsonConvert.DeserializeObject<Appcfg>(jObject.ToString());
                        appcfg.ResetParam();
                        // Joins localX and localY into a bracketed pair; for example, localX 120
                        // and localY 45 give "[120,45]".
                        string local = "[" + appcfg.htcfg.localX + "," + appcfg.htcfg.localY + "]";
                        HtOneEvent htOneEvent = new HtOneEvent();
                        HtOneAction htOneAction = new HtOneAction();
                        htOneAction.ActionValue = local;
                        // Clearing first leaves the new event with exactly one action, whatever
                        // its constructor put in the list, and the event list then gets replaced
                        // by that single event.
                        htOneEvent.actionList.Clear();
                        htOneEvent.actionList.Add(htOneAction);
                        appcfg.htcfg.EventList.Clear();
                        appcfg.htcfg.EventList.Add(htOneEvent);
                        string json = JsonConvert.SerializeObject(appcfg);
                        jObject = (JObject)JsonConvert.DeserializeObject(json);
                        Writejson(jsonfile, jObject);
                    }
                    // The version 4 to 5 step only reruns ResetParam and rewrites the file.
                    if (jObject.Property("version") != null && jObject.Property("version").Value.ToString().Equals("4"))
                    {
                        jObject["version"] = "5";
                        Appcfg appcfg = JsonConvert.DeserializeObject<Appcfg>(jObject.ToString());
                        appcfg.ResetParam();
                        string json = JsonConvert.SerializeObject(appcfg);
                        jObject = (JObject)JsonConvert.DeserializeObject(json);
                        Writejson(jsonfile, jObject);
                    }
                }
                catch (Exception ex)
                {
                    // Read or upgrade errors are only printed; jObject keeps whatever had been
                    // assigned before the failure.
                    System.Console.WriteLine(ex.Message);
                }
            }
            else
            {
                // A missing file is created empty and its handle closed at once, so a later
                // Writejson can open the same path.
                System.IO.File.Create(jsonfile).Close();
            }

            // An Appcfg with a null or empty version sends the load to initCfg, which also
            // overwrites the file.
            Appcfg appcfgFinal = JsonConvert.DeserializeObject<Appcfg>(jObject.ToString());
            if (jObject == null || String.IsNullOrEmpty(jObject.ToString()) || appcfgFinal.version == null || appcfgFinal.version.Equals(""))
            {
                jObject = initCfg(dBManage, jsonfile);
            }

            return jObject;
        }

        /// <summary>
        /// 将配置写入Json文件
        /// </summary>
        /// <param name="jsonfile">路径</param>
        /// <param name="jObject">配置</param> 
        public static void Writejson(string jsonfile, JObject jObject)
        {
            // Write errors are printed and swallowed, so callers get no sign that the file was not
            // saved.
            try
            {
                //更新文件数据
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(jsonfile))
                {
                    sw.Write(jObject.ToString());
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Writejson err:" + ex.Message);
            }
        }


        /// <summary>
        /// A stored version "1" is raised only to "2" here; the later upgrades run on the next
        /// Readjson of the written file.
        /// </summary>
        public static JObject initCfg(DBManage dbmanage, string jsonFilepath)
        {
            System.Console.WriteLine("initCfg");

            string result = dbmanage.SeclectDB_Param("appcfg");
            Appcfg appcfg;
            if (!String.IsNullOrEmpty(result))
            {
                appcfg = JsonConvert.DeserializeObject<Appcfg>(result);
                if (appcfg.version.Equals("1"))
                {
                    appcfg.version = "2";
                    appcfg.OrcConfig = InitOrc();
                }
            }
            else
            {
                appcfg = new Appcfg();
            }

            string json = JsonConvert.SerializeObject(appcfg);
            JObject jObj = (JObject)JsonConvert.DeserializeObject(json);
            Writejson(jsonFilepath, jObj);

            return jObj;
        }




        /// <summary>
        /// Reads the start point, end point and scale from the "system" section of OcrConfig.ini,
        /// under the keys px, py, pcx, pcy and scale.
        /// </summary>
        public static OrcConfig InitOrc()
        {
            System.Console.WriteLine("Version2");
            OrcConfig orcConf = new OrcConfig();
            // One 128-character buffer is reused for every key; each value is copied out with
            // ToString before the next call overwrites it, and a missing key yields "".
            StringBuilder temp = new StringBuilder(128);
            GetPrivateProfileString("system", "px", "", temp, 128, GlobalValues.AppPath + "\\OcrConfig.ini");
            orcConf.OrcStartX = temp.ToString();
            GetPrivateProfileString("system", "py", "", temp, 128, GlobalValues.AppPath + "\\OcrConfig.ini");
            orcConf.OrcStartY = temp.ToString();
            GetPrivateProfileString("system", "pcx", "", temp, 128, GlobalValues.AppPath + "\\OcrConfig.ini");
            orcConf.OrcEndX = temp.ToString();
            GetPrivateProfileString("system", "pcy", "", temp, 128, GlobalValues.AppPath + "\\OcrConfig.ini");
            orcConf.OrcEndY = temp.ToString();
            GetPrivateProfileString("system", "scale", "", temp, 128, GlobalValues.AppPath + "\\OcrConfig.ini");
            orcConf.OrcScale = temp.ToString();
            // A scale that parses below GlobalValues.scScaleMin or above scScaleMax is replaced
            // with "100"; the coordinates get no range check.
            int scale = CommonTools.strToInt(temp.ToString());
            if (scale < GlobalValues.scScaleMin || scale > GlobalValues.scScaleMax)
            {
                orcConf.OrcScale = "100";//异常数据纠正
            }
            return orcConf;
        }
    }

}
