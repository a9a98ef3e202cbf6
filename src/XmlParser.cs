/*
 * Builds the parse result as an XElement tree. Each symbol becomes an element named after its
 * symbol text, carrying its id, alternative and start position, and closing it adds the matched
 * text and its length. Children are reached through the elements of the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ParserNet
{
    public abstract class XmlParser : BaseTreeParser<XElement>
    {
        protected override int GetNodeSymbolId(XElement node)
        {
            // Parsing a node that has no id attribute throws.
            return int.Parse(node.Attribute("id")!.Value);
        }

        protected override XElement CreateNode()
        {
            // The element name is the symbol text, so every symbol name used must be a valid XML
            // name.
            XElement element = new XElement(this.Automa!.Symbols[_parseSymbolId]);
            element.Add(new XAttribute("id", _parseSymbolId));
            element.Add(new XAttribute("alt", _parseAltIndex));
            element.Add(new XAttribute("start", _parseTextPosition.AbsoluteIndex));
            // The row is stored one-based; the column is stored as the position gives it.
            element.Add(new XAttribute("row", _parseTextPosition.LineIndex + 1));
            element.Add(new XAttribute("col", _parseTextPosition.LineColumnIndex));
            return element;
        }
        protected override XElement CreateRootNode()
        {
            return new XElement("root");
        }
        protected override void AppendChild(XElement parent, XElement child)
        {
            parent.Add(child);
        }
        protected override XElement? GetParent(XElement node)
        {
            return node.Parent;
        }
        protected override void CloseNode(XElement node, TextPositionInfo textEnd)
        {
            int s = int.Parse(node.Attribute("start")!.Value);
            // The length is inclusive: start 10 and end 14 give 5.
            int l = textEnd.AbsoluteIndex - s + 1;
            // The substring is clipped to the rest of the text. With a text of 12 characters and
            // start 10, only 2 characters are taken, while length still records the unclipped
            // value.
            string v = _parseText!.Substring(s, Math.Min(_parseText.Length - s, l));
            // Newlines and tabs become spaces, so the text attribute stays on one line.
            v = v.Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');

            node.Add(new XAttribute("text", v));
            node.Add(new XAttribute("length", l));
        }
        protected override void RemoveChild(XElement parent, XElement child)
        {
            child.Remove();
        }
        protected override XElement GetChild(XElement parent, int index)
        {
            // ElementAt and Count walk the child elements each call, so the cost grows with the
            // number of children.
            return parent.Elements().ElementAt(index);
        }
        protected override int GetChildCount(XElement parent)
        {
            return parent.Elements().Count();
        }
    }
}
