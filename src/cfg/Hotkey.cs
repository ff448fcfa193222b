/*
 * Groups nine hotkey settings as OneKey objects, one per field, each built with a distinct first
 * argument from "1" to "9" and a second string. Appcfg creates one instance. The properties here
 * hand out and replace the OneKey objects by reference without any checks, so nothing stops two
 * properties from ending up with the same object or the same first argument after assignment.
 */
namespace FenteVia.cfg
{
    internal class Hotkey
    {
        /// <summary>
        /// The first arguments do not follow field order: translog gets "3" while pay gets "1" and
        /// glqh gets "2". Only glqh has a second argument other than a single space.
        /// </summary>
        private OneKey _translog = new OneKey("3", " ");
        private OneKey _pay = new OneKey("1", " ");
        private OneKey _glqh = new OneKey("2", "左右键");
        private OneKey _cxdd = new OneKey("4", " ");
        private OneKey _ddcx = new OneKey("5", " ");
        private OneKey _jjb = new OneKey("6", " ");
        private OneKey _mbcx = new OneKey("7", " ");
        private OneKey _jjbcx = new OneKey("8", " ");
        private OneKey _sqtk = new OneKey("9", " ");

        /// <summary>
        /// Returning the stored object means a change made to it through this getter alters the
        /// configuration directly.
        /// </summary>
        public OneKey translog
        {
            get
            {
                return _translog;
            }

            set
            {
                _translog = value;
            }
        }

        public OneKey pay
        {
            get
            {
                return _pay;
            }

            set
            {
                _pay = value;
            }
        }

        public OneKey glqh
        {
            get
            {
                return _glqh;
            }

            set
            {
                _glqh = value;
            }
        }

        public OneKey cxdd
        {
            get
            {
                return _cxdd;
            }

            set
            {
                _cxdd = value;
            }
        }

        public OneKey ddcx
        {
            get
            {
                return _ddcx;
            }

            set
            {
                _ddcx = value;
            }
        }

        public OneKey jjb
        {
            get
            {
                return _jjb;
            }

            set
            {
                _jjb = value;
            }
        }

        public OneKey mbcx
        {
            get
            {
                return _mbcx;
            }

            set
            {
                _mbcx = value;
            }
        }

        public OneKey jjbcx
        {
            get
            {
                return _jjbcx;
            }

            set
            {
                _jjbcx = value;
            }
        }

        public OneKey sqtk
        {
            get
            {
                return _sqtk;
            }

            set
            {
                _sqtk = value;
            }
        }
    }
}
