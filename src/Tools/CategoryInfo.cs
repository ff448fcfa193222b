/*
 * Holds a name and value pair, both as strings, with no behaviour beyond the properties.
 */
using Newtonsoft.Json.Linq;

namespace FenteVia.Tools

{
    class CategoryInfo
    {
        //名称
        public string Name { get; set; }

        //值
        public string Value { get; set; }

    }
}
