/*
 * Holds one step of an HtOneEvent action list: a type code defaulting to "01", the first code in
 * Appcfg's action list, and a value string defaulting to "0". Both are stored unchecked.
 */
namespace FenteVia.cfg
{
    internal class HtOneAction
    {
        private string _actionType = "01";
        private string _actionValue = "0";

        public string ActionType
        {
            get
            {
                return _actionType;
            }

            set
            {
                _actionType = value;
            }
        }

        public string ActionValue
        {
            get
            {
                return _actionValue;
            }

            set
            {
                _actionValue = value;
            }
        }
    }
}
