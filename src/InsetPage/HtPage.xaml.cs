/*
 * Builds and saves the 红头 settings page: an on/off switch plus a list of response events, each
 * holding one or more response actions. On construction the page loads the app config and rebuilds
 * the event and action rows in code. Every row control gets a name built from the row's tag and
 * registered in EventListStackPanel's name scope, and htEVList records which action grids belong
 * to which event. Saving walks htEVList, finds the controls again by those names, checks the
 * values, and writes the result to the JSON config file, GlobalValues and the tb_param table.
 * Dropdown options come from the htEventType and htActionType arrays of the loaded config, so
 * joAppCfg must be loaded before any row is built.
 */
using FenteVia.cfg;
using FenteVia.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace FenteVia.InsetPage
{
    /// <summary>
    /// HtPage.xaml 的交互逻辑
    /// </summary>
    public partial class HtPage : Page
    {
        /// <summary>
        /// Single shared page returned by GetInstance, created lazily on the first request.
        /// </summary>
        private static HtPage _instance = null;

        /// <summary>
        /// Lock object that guards the first creation in GetInstance.
        /// </summary>
        private static readonly object SynObject = new object();

        /// <summary>
        /// Next event index. AddEvent passes it and then increments it, which gives the tags E0,
        /// E1, E2 and so on. It never goes down when a row is removed, so a new row never reuses a
        /// name already registered in EventListStackPanel, where RegisterName throws on a
        /// duplicate.
        /// </summary>
        private int eventFlag = 0;

        /// <summary>
        /// Owning window, used to show status messages and to fetch coordinates. It may be null;
        /// getXY_Click and the save messages for success and for empty values check for this before
        /// use.
        /// </summary>
        private ManageWin _parentWin;

        /// <summary>
        /// 获取父窗体
        /// </summary>
        public ManageWin ParentWindow
        {
            get { return _parentWin; }
            set { _parentWin = value; }
        }

        /// <summary>
        /// Double-checked locking: the unlocked test skips the lock once the page exists, and the
        /// second test inside the lock stops two threads that both saw null from each creating a
        /// page.
        /// </summary>
        public static HtPage GetInstance()
        {
            if (_instance == null)
            {
                lock (SynObject)
                {
                    if (_instance == null)
                    {
                        _instance = new HtPage();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// 响应事件集合
        /// </summary>
        List<HtEventViewStruct> htEVList = new List<HtEventViewStruct>();

        /// <summary>
        /// 配置文件json路径
        /// </summary>
        private string jsonFilepath = @GlobalValues.AppPath + @"\" + GlobalValues.cfgFileName;

        /// <summary>
        /// 配置文件json
        /// </summary>
        private JObject joAppCfg = new JObject();

        /// <summary>
        /// 默认响应事件名
        /// </summary>
        private string dEventType = "01";

        /// <summary>
        /// 默认响应动作
        /// </summary>
        private string dActionType = "01";

        /// <summary>
        /// 默认响应动作值
        /// </summary>
        private string dActionValue = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        public HtPage()
        {
            // InitializeComponent must run first so that cbDySzHtkg, EventListStackPanel and the
            // page resources used by the row builders exist before Init fills them.
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Loads the config into joAppCfg, which the row builders later read their dropdown
            // options from, then sets the switch and rebuilds one event row per saved event. Saved
            // events with an empty htEvent are skipped. A saved event whose action list is empty
            // still gets one default action row. Only the string "1" turns the switch on; any
            // other value, including null, leaves it off.
            string eventValue = "";

            joAppCfg = CommonTools.getAppcfg();
            // Round-trips the JObject through its JSON text to get a typed Appcfg view of the same
            // settings.
            Appcfg appcfg = JsonConvert.DeserializeObject<Appcfg>(joAppCfg.ToString());
            Htcfg htcfg = appcfg.htcfg;

            //是否开户红头
            if ("1".Equals(htcfg.isHtFlag))
            {
                this.cbDySzHtkg.IsChecked = true;//红头开关
            }
            else
            {
                this.cbDySzHtkg.IsChecked = false;
            }

            //响应事件
            if (htcfg.EventList.Count > 0)
            {
                for (int i = 0; i < htcfg.EventList.Count; i++)
                {
                    eventValue = htcfg.EventList[i].htEvent;
                    if (JudgeNotNull(eventValue))
                    {
                        if (htcfg.EventList[i].actionList.Count > 0)
                        {
                            AddEvent(eventValue, htcfg.EventList[i].actionList);
                        }
                        else
                        {
                            AddEvent(eventValue, this.dActionType, this.dActionValue);
                        }
                    }
                }
            }
            else
            {
                // With no saved events, the page still shows one default event, E0, so the "+"
                // button for adding events is always present.
                // Resets the counter so the first row is E0, which is the row that gets the "+"
                // button instead of "-".
                this.eventFlag = 0;
                AddEvent(this.dEventType, this.dActionType, this.dActionValue);
            }


        }

        /// <summary>
        /// 红头设置保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbHtSzSave_Click(object sender, RoutedEventArgs e)
        {
            // Collects the switch state and every event row into a new Htcfg, then stores it in
            // three places: the JSON file, GlobalValues, and the appcfg row of tb_param. An event
            // whose dropdown has no selection is dropped without a message. An empty type or value
            // in any action of a kept event ends the save before anything is written.
            CommonTools.WriteLog("ht save");
            //响应事件
            ComboBox cbEventValue, cbActionType;
            TextBox tbActionValue;
            string tEventValue = "";
            string tActionFlag = "";//响应动作标识
            string tActionType = "";
            string tActionValue = "";
            SQLiteConnection conn = null;
            SQLiteCommand sqliteCmd = null;
            try
            {
                string sSql = string.Empty;
                string sValue = "0";
                // IsChecked is a nullable bool, so comparing it to true treats an indeterminate
                // null state as off. GlobalValues.isHtFlag is set here, before the rows are
                // checked, so it takes the new value even when the save returns early further
                // down.
                if (this.cbDySzHtkg.IsChecked == true)
                {
                    sValue = "1";
                    GlobalValues.isHtFlag = true;
                }
                else 
                {
                    sValue = "0";
                    GlobalValues.isHtFlag = false;
                }

                Htcfg ht = new Htcfg();
                ht.isHtFlag = sValue;

                // Rows are read in htEVList order, which is the order they were added, so saved
                // events keep their on-screen order.
                for (int i = 0; i < this.htEVList.Count; i++)
                {
                    //响应事件
                    cbEventValue = (this.EventListStackPanel.FindName("combox_" + this.htEVList[i].EventFlag) as ComboBox);
                    // The dropdown is found by the name AddEventGrid registered, built from the
                    // row's tag, for example combox_E1. Convert.ToString of a null SelectedValue
                    // gives an empty string, so an unselected event fails JudgeNotNull and is left
                    // out.
                    tEventValue = Convert.ToString(cbEventValue.SelectedValue).Trim();

                    if (JudgeNotNull(tEventValue))
                    {
                        HtOneEvent oneHtEvent = new HtOneEvent();
                        oneHtEvent.htEvent = tEventValue;
                        //响应动作
                        for (int j = 0; j < this.htEVList[i].actionGridList.Count; j++)
                        {
                            // Each action grid's Tag holds its flag, for example E1A0, which names
                            // its dropdown combox_E1A0 and its text box textBox_E1A0.
                            tActionFlag = this.htEVList[i].actionGridList[j].Tag.ToString().Trim();
                            cbActionType = (this.EventListStackPanel.FindName("combox_" + tActionFlag) as ComboBox);
                            tActionType = Convert.ToString(cbActionType.SelectedValue).Trim();

                            tbActionValue = (this.EventListStackPanel.FindName("textBox_" + tActionFlag) as TextBox);
                            tActionValue = tbActionValue.Text.Trim();

                            // Both parts are required after trimming; a blank in any action of a
                            // kept event stops the whole save.
                            if (JudgeNotNull(tActionType) && JudgeNotNull(tActionValue))
                            {
                                HtOneAction oneHtAction = new HtOneAction();
                                oneHtAction.ActionType = tActionType;
                                oneHtAction.ActionValue = tActionValue;
                                oneHtEvent.actionList.Add(oneHtAction);
                            }
                            else
                            {
                                CommonTools.WriteErrorLog("Flag-" + tActionFlag + " [ActionType:" + tActionType + " ActionValue: " + tActionValue + "]其中一个为空");

                                if (ParentWindow != null)
                                {
                                    ParentWindow.ShowHtMessage("不允许有空值");
                                }

                                // Returning here leaves the file, GlobalValues.htEventList and the
                                // database unchanged. conn is still null, so the finally block has
                                // nothing to close.
                                return;
                            }
                        }

                        ht.EventList.Add(oneHtEvent);
                    }
                }

                // The in-memory event list is set before the file and database writes, so it holds
                // the new events even if one of those writes throws.
                GlobalValues.htEventList = ht.EventList;

                //修改整个json文件
                joAppCfg = CommonTools.getAppcfg();
                // The config is loaded afresh rather than taken from the start-up copy, and only
                // htcfg is replaced, so all other sections come from the freshly loaded config.
                // ResetParam is called on it before serialization.
                Appcfg appcfg = JsonConvert.DeserializeObject<Appcfg>(joAppCfg.ToString());
                appcfg.ResetParam();
                appcfg.htcfg = ht;
                string cgfstr = JsonConvert.SerializeObject(appcfg);
                // Serializing the typed object and parsing it back gives the JObject that
                // JsonHelper and GlobalValues.cfgJson take.
                JObject jsons1 = (JObject)JsonConvert.DeserializeObject(cgfstr);

                // The file is written before the database. If the UPDATE then throws, the file
                // already holds the new settings while the catch reports failure.
                JsonHelper.Writejson(this.jsonFilepath, jsons1);

                // Formatting.None gives compact single-line JSON for the val column.
                string cjoAppCfgStr = jsons1.ToString(Formatting.None);

                GlobalValues.cfgJson = jsons1;
                conn = DBManage.GetMyConn();
                // Only the row whose model is appcfg is updated. If no such row exists,
                // ExecuteNonQuery changes nothing and raises no error.
                sSql = "UPDATE tb_param SET val=@val WHERE model = 'appcfg' ";
                sqliteCmd = new SQLiteCommand(sSql, conn);
                // The JSON is passed as a parameter, so quotes inside it need no escaping in the
                // SQL text.
                sqliteCmd.Parameters.AddWithValue("@val", cjoAppCfgStr);
                sqliteCmd.ExecuteNonQuery();

                if (ParentWindow != null)
                {
                    ParentWindow.ShowHtMessage("保存成功");
                }

            }
            catch (Exception ex)
            {
                // Any failure ends up here, from a control not found by name to a file or database
                // error, and its message is shown in the parent window.
                Debug.WriteLine("dev  ex:" + ex.Message);
                ParentWindow.ShowHtMessage("保存失败[ " + ex.Message + " ]");
            }
            finally
            {
                // conn is non-null only once GetMyConn has returned, so an early exception or
                // return skips the Close.
                if (conn != null)
                {
                    conn.Close();
                }
            }

        }

        /// <summary>
        /// 响应事件增加（用于初始化的方法重载）
        /// </summary>
        private void AddEvent(string eventValue, string firstActionType, string firstActionValue)
        {
            // Used for the start-up default and by the event "+" button. The row's first action
            // gets the given type and value; as action index 0 it carries the action "+" button.
            // eventFlag++ passes the current index and then advances it, so the first call builds
            // E0, the only event row with the "+" button.
            Grid addGrid = AddEventGrid(this.eventFlag++, eventValue);

            HtEventViewStruct htev = new HtEventViewStruct();
            htev.EventFlag = addGrid.Tag.ToString();
            htev.EventGrid = addGrid;
            // The entry must be in htEVList before AddAction runs, because AddAction finds it by
            // tag and builds nothing when no entry matches.
            htEVList.Add(htev);

            StackPanel actionStackPanel = (addGrid.FindName("stackPanel_" + htev.EventFlag) as StackPanel);
            AddAction(actionStackPanel, addGrid.Tag.ToString(), firstActionType, firstActionValue);
        }

        /// <summary>
        /// Rebuilds a saved event, skipping actions whose type or value is empty. If none were
        /// added, the entry's ActionFlag is still 0 and one default action row is added, so every
        /// event keeps an action 0 with its "+" button. Example: a saved list of two actions where
        /// only the second has both fields gives one row, E0A0, holding the second action.
        /// </summary>
        private void AddEvent(string eventValue, List<HtOneAction> actionList)
        {
            string actionType = "";
            string actionValue = "";

            Grid addGrid = AddEventGrid(this.eventFlag++, eventValue);

            HtEventViewStruct htev = new HtEventViewStruct();
            htev.EventFlag = addGrid.Tag.ToString();
            htev.EventGrid = addGrid;
            htEVList.Add(htev);

            StackPanel actionStackPanel = (addGrid.FindName("stackPanel_" + htev.EventFlag) as StackPanel);
            for (int i = 0; i < actionList.Count; i++)
            {
                actionType = actionList[i].ActionType;
                actionValue = actionList[i].ActionValue;
                if(JudgeNotNull(actionType) && JudgeNotNull(actionValue))
                {
                    AddAction(actionStackPanel, addGrid.Tag.ToString(), actionType, actionValue);
                }
            }

            // Finds this event's entry again to read how many action rows AddAction created for
            // it.
            if (htEVList.Count > 0)
            {
                int i = 0;
                for (i = 0; i < htEVList.Count; i++)
                {
                    if (htEVList[i].EventFlag.Equals(addGrid.Tag.ToString()))
                    {
                        if (htEVList[i].ActionFlag == 0)
                        {
                            AddAction(actionStackPanel, addGrid.Tag.ToString(), this.dActionType, this.dActionValue);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 响应事件删除
        /// </summary>
        /// <param name="removeGrid"></param>
        private void RemoveEvent(Grid removeGrid)
        {
            // Drops the event's entry by tag, so save no longer reads the row, then removes its
            // grid from the panel. The names registered for its controls stay in the name scope;
            // because eventFlag only grows, they are never registered again.
            if (htEVList.Count > 0)
            {
                for (int i = 0; i < htEVList.Count; i++)
                {
                    if (htEVList[i].EventFlag.Equals(removeGrid.Tag.ToString()))
                    {
                        htEVList.RemoveAt(i);
                        break;
                    }
                }
            }

            this.EventListStackPanel.Children.Remove(removeGrid);
        }

        /// <summary>
        /// 响应事件Grid
        /// </summary>
        /// <param name="cEventIndex"></param>
        /// <param name="eventValue"></param>
        /// <returns></returns>
        private Grid AddEventGrid(int cEventIndex, string eventValue)
        {
            // Builds one event row and returns it: a Grid tagged with its flag ("E" plus
            // cEventIndex), a label, an event dropdown, a "+" or "-" button, and an empty
            // StackPanel for the actions. Each registered name is derived from the flag, and that
            // is how save and AddEvent find these controls again.
            string des;
            string val;
            Grid oneEventGrid = new Grid();
            string eFlag = "E" + cEventIndex.ToString();
            oneEventGrid.Name = "Grid_" + eFlag;
            oneEventGrid.Tag = eFlag;
            oneEventGrid.SetValue(StyleProperty, base.Resources["EventGridStyle"]);
            this.EventListStackPanel.Children.Add(oneEventGrid);
            this.EventListStackPanel.RegisterName(oneEventGrid.Name, oneEventGrid);

            //响应事件标识
            Label cLabel = new Label();
            cLabel.SetValue(StyleProperty, base.Resources["ItemLabelStyle"]);
            cLabel.Margin = new Thickness(0, 0, 0, 0);
            cLabel.Content = "响应事件:";
            oneEventGrid.Children.Add(cLabel);

            //响应事件
            ComboBox combox = new ComboBox();
            combox.Name = "combox_" + eFlag;
            combox.SetValue(StyleProperty, base.Resources["ComboBoxStyle"]);
            combox.Width = 180;
            combox.Margin = new Thickness(90, 0, 0, 0);
            oneEventGrid.Children.Add(combox);
            this.EventListStackPanel.RegisterName(combox.Name, combox);

            //数据源
            List<CategoryInfo> eveList = new List<CategoryInfo>();

            // Options come from joAppCfg's htEventType array. Each entry needs des, the shown
            // text, and val, the stored value. A missing key makes ToString throw on null.
            JArray htEType = JArray.Parse(joAppCfg.GetValue("htEventType").ToString());
            for (int i = 0; i < htEType.Count; i++)
            {
                des = htEType[i]["des"].ToString().Trim();
                val = htEType[i]["val"].ToString().Trim();
                CategoryInfo categoryInfo = new CategoryInfo() { Name = des, Value = val };
                eveList.Add(categoryInfo);
            }
            combox.ItemsSource = eveList;
            combox.DisplayMemberPath = "Name";
            combox.SelectedValuePath = "Value";
            // Selects by stored value. FindIndex returns -1 when eventValue is not among the
            // options, which leaves the dropdown empty, and save then drops the event.
            combox.SelectedIndex = eveList.FindIndex(s => s.Value == eventValue);

            // Only E0 gets "+", and every later row gets "-". So the first row can't be removed,
            // and there is always a button to add events.
            if (cEventIndex == 0)
            {
                Button cEventAddBtn1 = EventAddBtn(cEventIndex);
                oneEventGrid.Children.Add(cEventAddBtn1);
            }
            else
            {
                Button cEventDeleteBtn1 = EventDeleteBtn(oneEventGrid);
                oneEventGrid.Children.Add(cEventDeleteBtn1);
            }

            StackPanel cAtionListPanel = new StackPanel();
            // The top margin of 10 + 22 places the action list below the event dropdown line.
            cAtionListPanel.Margin = new Thickness(0, 10 + 22, 0, 0);
            cAtionListPanel.Name = "stackPanel_" + eFlag;
            cAtionListPanel.SetValue(StyleProperty, base.Resources["StackPanelStyle"]);
            oneEventGrid.Children.Add(cAtionListPanel);
            this.EventListStackPanel.RegisterName(cAtionListPanel.Name, cAtionListPanel);

            return oneEventGrid;
        }

        /// <summary>
        /// 响应事件添加按钮
        /// </summary>
        /// <param name="CEventIndex"></param>
        /// <returns></returns>
        private Button EventAddBtn(int CEventIndex)
        {
            //+ 响应事件增加按钮
            Button cEventAddBtn1 = new Button();
            // Clicking appends a new event row with the default event type and one default action,
            // at the next eventFlag index.
            cEventAddBtn1.SetValue(StyleProperty, base.Resources["ItemBtnStyle"]);
            cEventAddBtn1.Width = 25;
            cEventAddBtn1.Margin = new Thickness(300, 0, 0, 0);
            cEventAddBtn1.Content = "+";
            cEventAddBtn1.Click += new RoutedEventHandler(((sender, e) => AddEvent(this.dEventType, this.dActionType, this.dActionValue)));

            return cEventAddBtn1;
        }

        /// <summary>
        /// 响应事件删除按钮
        /// </summary>
        /// <param name="selfGrid"></param>
        /// <returns></returns>
        private Button EventDeleteBtn(Grid selfGrid)
        {
            //- 响应事件删除按钮
            Button cEventDeleteBtn1 = new Button();
            // The handler captures this row's grid, so a click removes exactly that row through
            // RemoveEvent.
            cEventDeleteBtn1.SetValue(StyleProperty, base.Resources["ItemBtnStyle"]);
            cEventDeleteBtn1.Width = 25;
            cEventDeleteBtn1.Content = "-";
            cEventDeleteBtn1.Margin = new Thickness(300, 0, 0, 0);
            cEventDeleteBtn1.Click += new RoutedEventHandler(((sender, e) => RemoveEvent(selfGrid)));

            return cEventDeleteBtn1;
        }

        /// <summary>
        /// 增加响应动作
        /// </summary>
        /// <param name="stackPanel"></param>
        /// <param name="cEventTag"></param>
        private void AddAction(StackPanel stackPanel, string cEventTag, string actionType, string actionValue)
        {
            // Appends an action row to the event whose tag is cEventTag, numbers it with that
            // event's ActionFlag, then advances the counter and records the grid. The counter
            // never goes down after RemoveAction, so names such as E0A3 stay unique in the name
            // scope.
            if (htEVList.Count > 0)
            {
                int i = 0;

                for (i = 0; i < htEVList.Count; i++)
                {
                    if (htEVList[i].EventFlag.Equals(cEventTag))
                    {
                        HtEventViewStruct _htEvt = htEVList[i];

                        //添加响应动作
                        Grid addActionGrid = AddActionGrid(_htEvt.ActionFlag, stackPanel, cEventTag, actionType, actionValue);
                        _htEvt.ActionFlag = _htEvt.ActionFlag + 1;
                        _htEvt.actionGridList.Add(addActionGrid);
                        // HtEventViewStruct is a class, so the changes above already apply to the
                        // stored entry; this puts the same object back in its place.
                        htEVList[i] = _htEvt;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 删除响应动作
        /// </summary>
        /// <param name="stackPanel"></param>
        /// <param name="cEventTag"></param>
        /// <param name="grid"></param>
        private void RemoveAction(StackPanel stackPanel, string cEventTag, Grid grid)
        {
            // Removes the action grid from its event's list, so save stops reading it, and then
            // from the panel. ActionFlag stays as it is.
            if (htEVList.Count > 0)
            {
                int i = 0;
                for (i = 0; i < htEVList.Count; i++)
                {
                    if (htEVList[i].EventFlag.Equals(cEventTag))
                    {
                        htEVList[i].actionGridList.Remove(grid);
                        break;
                    }
                }
            }

            stackPanel.Children.Remove(grid);
        }

        /// <summary>
        /// 响应动作Grid
        /// </summary>
        /// <param name="cActionFlag"></param>
        /// <param name="cAtionListPanel"></param>
        /// <param name="cEventTag"></param>
        /// <returns></returns>
        private Grid AddActionGrid(int cActionFlag, StackPanel cAtionListPanel, string cEventTag, string actionType, string actionValue)
        {
            // Builds one action row named from aFlag; for example, event E1 with index 2 gives
            // E1A2. The row holds an action-type dropdown, a caption label, a bordered text box, a
            // 取坐标 button and a "+" or "-" button. The dropdown's SelectionChanged handler sets the
            // caption, widths, input handlers and button visibility for the chosen mode.
            string des;
            string val;

            string aFlag = cEventTag + "A" + cActionFlag.ToString();

            //添加响应动作父类grid
            Grid curActionGrid = new Grid();
            curActionGrid.Tag = aFlag;
            curActionGrid.Name = "Grid_" + aFlag;
            curActionGrid.HorizontalAlignment = HorizontalAlignment.Left;
            curActionGrid.VerticalAlignment = VerticalAlignment.Top;
            curActionGrid.Margin = new Thickness(0, 10, 0, 0);
            curActionGrid.Height = 33;
            cAtionListPanel.Children.Add(curActionGrid);
            // Only the grid, the dropdown and the text box are registered; save finds the last two
            // by this flag.
            this.EventListStackPanel.RegisterName(curActionGrid.Name, curActionGrid);

            //响应动作标签
            Label cLabel = new Label();
            cLabel.SetValue(StyleProperty, base.Resources["ItemLabelStyle"]);
            cLabel.Margin = new Thickness(0, 0, 0, 0);
            cLabel.Content = "响应动作:";
            curActionGrid.Children.Add(cLabel);

            //响应动作下拉列表             
            ComboBox comboBox1 = new ComboBox();
            comboBox1.Name = "combox_" + aFlag;
            comboBox1.HorizontalAlignment = HorizontalAlignment.Left;
            comboBox1.VerticalAlignment = VerticalAlignment.Top;
            comboBox1.Width = 120;
            comboBox1.Height = 25;
            comboBox1.FontSize = 12;
            comboBox1.Margin = new Thickness(90, 0, 0, 0);
            curActionGrid.Children.Add(comboBox1);
            this.EventListStackPanel.RegisterName(comboBox1.Name, comboBox1);

            //响应动作数据源
            List<CategoryInfo> comboList = new List<CategoryInfo>();


            // Action options come from joAppCfg's htActionType array and are read the same way as
            // the event options.
            JArray htAType = JArray.Parse(joAppCfg.GetValue("htActionType").ToString());
            for (int i = 0; i < htAType.Count; i++)
            {
                des = htAType[i]["des"].ToString().Trim();
                val = htAType[i]["val"].ToString().Trim();
                CategoryInfo categoryInfo = new CategoryInfo() { Name = des, Value = val };
                comboList.Add(categoryInfo);
            }

            comboBox1.ItemsSource = comboList;
            comboBox1.DisplayMemberPath = "Name";
            comboBox1.SelectedValuePath = "Value";

            //坐标标签
            Label label2 = new Label();
            label2.SetValue(StyleProperty, base.Resources["ItemLabelStyle"]);
            label2.Margin = new Thickness(240, 0, 0, 0);
            curActionGrid.Children.Add(label2);

            //坐标输入框
            Border cBorder = new Border();
            cBorder.Name = "border_" + aFlag;
            cBorder.Width = 110;
            cBorder.SetValue(StyleProperty, base.Resources["BorderStyle"]);
            cBorder.Margin = new Thickness(330, 0, 0, 0);
            TextBox cTextBox = new TextBox();
            cTextBox.Name = "textBox_" + aFlag;
            cTextBox.Height = 23;
            cTextBox.Width = 110;
            cTextBox.SetValue(StyleProperty, base.Resources["ItemTextBoxStyle"]);
            cTextBox.Margin = new Thickness(3, 2, 0, 0);
            cBorder.Child = cTextBox;
            curActionGrid.Children.Add(cBorder);
            this.EventListStackPanel.RegisterName(cTextBox.Name, cTextBox);
            // Focus moves to the newest action's text box.
            cTextBox.Focus();

            //获取坐标按钮
            Button btn1 = new Button();
            btn1.Width = 80;
            btn1.Content = "取坐标";
            btn1.SetValue(StyleProperty, base.Resources["ItemBtnStyle"]);
            btn1.Margin = new Thickness(450, 0, 0, 0);
            btn1.Click += new RoutedEventHandler((sender, e) => getXY_Click(cTextBox));
            curActionGrid.Children.Add(btn1);

            // The cases go by list position, not by val, so the first three htActionType entries
            // get the coordinate, key and wait layouts in that order, and any other index leaves
            // the row as it was. Each case clears the text, so changing the type discards the old
            // value.
            comboBox1.SelectionChanged += new SelectionChangedEventHandler((sender, e) =>
                                     {
                                         switch (comboBox1.SelectedIndex)
                                         {
                                             case 0://按下
                                                 {
                                                     label2.Content = "坐标：";
                                                     cBorder.Width = 110;
                                                     cTextBox.Width = 110;
                                                     cTextBox.Text = "";

                                                     // The box is read-only because its value comes from
                                                     // the 取坐标 button through getXY_Click, so both input
                                                     // handlers are detached.
                                                     cTextBox.IsReadOnly = true;
                                                     // Removing with a new delegate works because
                                                     // delegates to the same method on the same object
                                                     // compare equal; removing one that isn't attached
                                                     // does nothing.
                                                     cTextBox.PreviewKeyDown -= new KeyEventHandler(processKey);
                                                     cTextBox.PreviewTextInput -= new TextCompositionEventHandler(processTextNumber);

                                                     btn1.Visibility = Visibility.Visible;

                                                 }
                                                 break;
                                             case 1://按键
                                                 {
                                                     label2.Content = "按键：";
                                                     cBorder.Width = 200;
                                                     cTextBox.Width = 200;

                                                     cTextBox.Text = "";

                                                     // Read-only blocks typed characters, while
                                                     // processKey still writes the captured shortcut into
                                                     // Text.
                                                     cTextBox.IsReadOnly = true;
                                                     cTextBox.PreviewTextInput -= new TextCompositionEventHandler(processTextNumber);
                                                     // Removing before adding keeps at most one
                                                     // processKey subscription, however often the user
                                                     // switches back to this mode.
                                                     cTextBox.PreviewKeyDown -= new KeyEventHandler(processKey);
                                                     cTextBox.PreviewKeyDown += new KeyEventHandler(processKey);

                                                     btn1.Visibility = Visibility.Collapsed;
                                                 }
                                                 break;
                                             case 2://等待
                                                 {
                                                     label2.Content = "时长（秒）：";
                                                     cBorder.Width = 200;
                                                     cTextBox.Width = 200;

                                                     cTextBox.Text = "";

                                                     // The box is editable here, but processTextNumber
                                                     // blocks any input that contains a character other
                                                     // than a digit, '.' or '-'.
                                                     cTextBox.IsReadOnly = false;
                                                     cTextBox.PreviewKeyDown -= new KeyEventHandler(processKey);


                                                     cTextBox.PreviewTextInput -= new TextCompositionEventHandler(processTextNumber);
                                                     cTextBox.PreviewTextInput += new TextCompositionEventHandler(processTextNumber);

                                                     btn1.Visibility = Visibility.Collapsed;
                                                 }
                                                 break;
                                         }
                                     });
            // The handler is attached before this line so that the first selection sets up the
            // row. The saved value is assigned after it because the handler clears the text. If
            // actionType is not among the options, the index stays -1, no selection change fires,
            // and the row keeps an empty caption and an editable text box with no input handlers.
            comboBox1.SelectedIndex = comboList.FindIndex(s => s.Value == actionType);
            cTextBox.Text = actionValue;

            // Action 0 of each event gets "+" and later ones get "-", so every event keeps at
            // least one action row.
            if (cActionFlag == 0)
            {
                Button cActionAddBtn = ActionAddBtn(cAtionListPanel, cEventTag);
                curActionGrid.Children.Add(cActionAddBtn);
            }
            else
            {
                Button cActionDeleteBtn = ActionDeleteBtn(cAtionListPanel, cEventTag, curActionGrid);
                curActionGrid.Children.Add(cActionDeleteBtn);
            }


            return curActionGrid;
        }

        /// <summary>
        /// 获取坐标
        /// </summary>
        /// <param name="textBox"></param>
        private void getXY_Click(TextBox textBox)
        {
            // Fills the box with the string returned by the parent window's Getzb_Click and puts
            // the caret at its end. Without a parent window nothing happens.
            if (_parentWin != null)
            {
                textBox.Text = _parentWin.Getzb_Click();
                textBox.SelectionStart = textBox.Text.Length;
            }
        }

        /// <summary>
        /// 增加响应动作按钮
        /// </summary>
        /// <param name="cAtionListPanel"></param>
        /// <param name="cEventTag"></param>
        /// <returns></returns>
        private Button ActionAddBtn(StackPanel cAtionListPanel, string cEventTag)
        {
            // The new action uses the default type and value and joins the same panel under the
            // same event tag.
            Button cActionAddBtn1 = new Button();
            cActionAddBtn1.Width = 25;
            cActionAddBtn1.Margin = new Thickness(580, 0, 0, 0);
            cActionAddBtn1.SetValue(StyleProperty, base.Resources["ItemBtnStyle"]);
            cActionAddBtn1.Content = "+";
            cActionAddBtn1.Click += new RoutedEventHandler((sender, e) => AddAction(cAtionListPanel, cEventTag, this.dActionType, this.dActionValue));

            return cActionAddBtn1;
        }

        /// <summary>
        /// 删除响应动作按钮
        /// </summary>
        /// <param name="cAtionListPanel"></param>
        /// <param name="cEventTag"></param>
        /// <param name="grid"></param>
        /// <returns></returns>
        private Button ActionDeleteBtn(StackPanel cAtionListPanel, string cEventTag, Grid grid)
        {
            //- 响应动作删除按钮
            Button cActionDeleteBtn1 = new Button();
            // The handler captures the panel, the tag and this row's grid, so RemoveAction removes
            // exactly this row.
            cActionDeleteBtn1.Width = 25;
            cActionDeleteBtn1.SetValue(StyleProperty, base.Resources["ItemBtnStyle"]);
            cActionDeleteBtn1.Content = "-";
            cActionDeleteBtn1.Margin = new Thickness(580, 0, 0, 0);
            cActionDeleteBtn1.Click += new RoutedEventHandler((sender, e) => RemoveAction(cAtionListPanel, cEventTag, grid));

            return cActionDeleteBtn1;
        }

        /// <summary>
        /// 仅能输入数字-.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void processTextNumber(object sender, TextCompositionEventArgs e)
        {
            // e.Handled becomes true when the typed text contains any character outside 0-9, '.'
            // and '-', which cancels that input. It checks characters only, not number format:
            // "1-.2" is accepted, "a" is not.
            Regex re = new Regex("[^0-9.-]+");
            e.Handled = re.IsMatch(e.Text);
        }

        /// <summary>
        /// 键盘事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void processKey(object sender, KeyEventArgs e)
        {
            // Turns a key press into shortcut text and writes it into the read-only box. Modifiers
            // are compared for equality, so only a single Ctrl, Shift or Alt gets named; with two
            // held, such as Ctrl+Shift, sModifiers stays empty. Examples: Ctrl with S gives
            // "Ctrl+S", and Ctrl+Shift+S gives "S".
            string sModifiers = "";
            string sKey = "";
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                sModifiers = "Ctrl";
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
            {
                sModifiers = "Shift";
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Alt)
            {
                sModifiers = "Alt";
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                sModifiers = "";
            }

            // Key values from LeftShift to RightAlt are the six modifier keys themselves, so
            // pressing one of them gives no key name.
            if (e.Key >= Key.LeftShift && e.Key <= Key.RightAlt)
            {
                sKey = "";
            }
            else if (e.Key == Key.System)
            {
                // With Alt held (or F10) the real key is in SystemKey; Alt alone gives no key name.
                sKey = e.SystemKey >= Key.LeftShift && e.SystemKey <= Key.RightAlt ? "" : e.SystemKey.ToString();
            }
            else
            {
                sKey = e.Key.ToString();
            }

            // When both parts are empty, for example Ctrl+Shift held with no other key, the text
            // stays as it was.
            if ("".Equals(sModifiers))
            {
                if (!"".Equals(sKey))
                {
                    (sender as TextBox).Text = sKey;
                }
            }
            else if ("".Equals(sKey))
            {
                if (!"".Equals(sModifiers))
                {
                    (sender as TextBox).Text = sModifiers;
                }
            }
            else
            {
                (sender as TextBox).Text = sModifiers + "+" + sKey;
            }
            (sender as TextBox).Select((sender as TextBox).Text.Length, 0);
        }

        /// <summary>
        /// 判断是否为空，空返回false
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private bool JudgeNotNull(string s)
        {
            // Only null and the empty string count as empty, and whitespace passes. Callers trim
            // first wherever blanks should count as empty.
            if (s == null || "".Equals(s))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// 响应事件的响应动作的一次性构造
    /// </summary>
    class HtEventViewStruct
    {
        /// <summary>
        /// 事件标识
        /// </summary>
        public string EventFlag = "";
        /// <summary>
        /// 动作数量计数
        /// </summary>
        public int ActionFlag = 0;


        /// <summary>
        /// 响应事件Grid控件
        /// </summary>
        public Grid EventGrid = new Grid();
        /// <summary>
        /// 响应动作Grid控件集合
        /// </summary>
        public List<Grid> actionGridList = new List<Grid>();
    }

}
