/*
 * Pairs an event code, defaulting to "01" like the first entry of Appcfg's event list, with the
 * ordered list of HtOneAction steps for that event. The list starts empty and is handed out by
 * reference.
 */
using System.Collections.Generic;

namespace FenteVia.cfg
{
    class HtOneEvent
    {
        string _htEvent = "01";
        List<HtOneAction> _actionList = new List<HtOneAction>();

        public string htEvent
        {
            get
            {
                return _htEvent;
            }

            set
            {
                _htEvent = value;
            }
        }

        public List<HtOneAction> actionList
        {
            get
            {
                return _actionList;
            }

            set
            {
                _actionList = value;
            }
        }
    }
}
