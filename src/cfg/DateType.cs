/*
 * Holds a code/description pair, used for the entries of the lookup lists that Appcfg.ResetParam
 * fills.
 */
namespace FenteVia.cfg
{
    class DateType
    {
        string _val = "00";
        string _des = "";
        public DateType(string vals, string dess)
        {
            _val = vals;
            des = dess;
        }
        public string val
        {
            get
            {
                return _val;
            }

            set
            {
                _val = value;
            }
        }
        public string des
        {
            get
            {
                return _des;
            }

            set
            {
                _des = value;
            }
        }
        /// <summary>
        /// The parameterless constructor leaves val as "00" and des as an empty string.
        /// </summary>
        public DateType()
        {
        }
    }
}
