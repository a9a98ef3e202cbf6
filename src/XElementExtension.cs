/*
 * Reads the id, text and alt attributes of XML symbol nodes.
 */
using System.Xml.Linq;

namespace ParserNet
{
    public static class XElementExtension
    {
        public static int Symbol(this XElement element)
        {
            // A node without an id yields Automa.NULL_SYMBOL_ID instead of throwing.
            if (element.Attribute("id") == null)
            {
                return Automa.NULL_SYMBOL_ID;
            }
            return int.Parse(element.Attribute("id")!.Value);
        }
        public static string SymbolText(this XElement element)
        {
            // Reading .Value throws NullReferenceException when the attribute is missing;
            // int.Parse in Alternative also throws FormatException on text that is not a number.
            return element.Attribute("text")!.Value;
        }
        public static int Alternative(this XElement element)
        {
            return int.Parse(element.Attribute("alt")!.Value);
        }
    }
}
