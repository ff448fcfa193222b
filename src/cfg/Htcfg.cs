/*
 * Holds the trigger settings that Appcfg exposes as htcfg: an on/off flag string, a single event
 * code and action code, screen coordinates kept as strings, a delay as an int, and a list of
 * HtOneEvent entries that each carry their own action steps. All members are pass-through
 * properties without checks, so the coordinates can hold non-numeric text and the delay can be
 * negative.
 */
using System.Collections.Generic;

namespace FenteVia.cfg
{
    class Htcfg
    {
        //是否触发
        string _isHtFlag = "0";
        //哪一种情况触发
        string _htevent = "01";
        //执行说明
        string _htaction = "01";
        //坐标 x
        string _localX = "0";
        //坐标 y
        string _localY = "0";
        //延时多少
        int _keySleep=100;
        //执行动作
        List<HtOneEvent> _eventList = new List<HtOneEvent>();

        public string isHtFlag
        {
            get
            {
                return _isHtFlag;
            }

            set
            {
                _isHtFlag = value;
            }
        }

        public string htevent
        {
            get
            {
                return _htevent;
            }

            set
            {
                _htevent = value;
            }
        }

        public string htaction
        {
            get
            {
                return _htaction;
            }

            set
            {
                _htaction = value;
            }
        }

        public string localX
        {
            get
            {
                return _localX;
            }

            set
            {
                _localX = value;
            }
        }

        public string localY
        {
            get
            {
                return _localY;
            }

            set
            {
                _localY = value;
            }
        }

        /// <summary>
        /// Unlike the coordinates, the delay is an int defaulting to 100, so it needs no parsing,
        /// but nothing here limits it to non-negative values.
        /// </summary>
        public int KeySleep
        {
            get
            {
                return _keySleep;
            }

            set
            {
                _keySleep = value;
            }
        }

        /// <summary>
        /// The list starts empty. The setter replaces it by reference, and assigning null leaves
        /// EventList null.
        /// </summary>
        public List<HtOneEvent> EventList
        {
            get
            {
                return _eventList;
            }

            set
            {
                _eventList = value;
            }
        }
    }
}
