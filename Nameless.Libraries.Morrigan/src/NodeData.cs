using System;
using System.Collections.Generic;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.Morrigan
{
    /// <summary>
    /// Node data object
    /// </summary>
	public class NodeData : IFormattable
	{
        private const string NAMESPACE = "Nameless.Libraries.Morrigan";
        private const string CLASSNAME = "NodeData";
        private const string VERSION = "1.0.0";

        private Dictionary<string, string> stringsData;

        private NamelessDefinition clDef;

        /// <summary>
        /// GET. Yggdrasil's definition for the class.
        /// </summary>
        public NamelessDefinition ClassDefinition
        {
            get { return clDef; }
        }

        /// <summary>
        /// The node content.
        /// </summary>
        public Object Content;

        /// <summary>
        /// GET. A dictionary with string keys and string values.
        /// </summary>
        public Dictionary<string, string> Strings
        {
            get { return stringsData; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data"></param>
        public NodeData(Object data)
        {
            clDef = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            clDef.SetMethodName("NodeData()::Constructor");
            // Strings is never null, so callers can add entries without creating the dictionary.
            stringsData = new Dictionary<string, string>();
            // Content is compared by value in Node's Contains and Remove.
            Content = data;
        }

        /// <summary>
        /// Show info as a string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Null content throws here, and through this the parent line of Node.ToString too.
            return Content.ToString();
        }

        /// <summary>
        /// Applies the format operation on the object.
        /// </summary>
        /// <param name="format">The format to apply.</param>
        /// <param name="formatProvider">The format provider to use.</param>
        /// <returns>The representation of the object using the format and format provider.</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ToString();
        }
    }
}
