/*
 * Builds a DeriveNode tree by implementing the node operations of BaseTreeParser. New nodes take
 * the symbol, alternative and text position from the parser's current event fields, and closing a
 * node stores its end position. Children are kept in each node's Children list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ParserNet
{
    public abstract class TreeParser : BaseTreeParser<DeriveNode>
    {
        /// <summary>
        /// The cast matches CreateRootNode, which always returns a DeriveNodeRoot; it throws if the
        /// root field holds any other node type.
        /// </summary>
        public DeriveNodeRoot DeriveRoot => (DeriveNodeRoot)_parseRoot!;
        protected override void CloseNode(DeriveNode node, TextPositionInfo textEnd)
        {
            node.TextEnd = textEnd;
        }
        protected override DeriveNode CreateNode()
        {
            // This must run during OnSymbolStart, while the event fields describe the symbol being
            // opened.
            return new DeriveNode()
            {
                SymbolId = _parseSymbolId,
                AltIndex = _parseAltIndex,
                TextStart = _parseTextPosition,
                Root = this.DeriveRoot,
            };
        }
        protected override int GetNodeSymbolId(DeriveNode node)
        {
            return node.SymbolId;
        }
        protected override DeriveNode CreateRootNode()
        {
            // ParseText must be set before parsing; the root is built from the parser and that
            // text.
            return new DeriveNodeRoot(this, _parseText!);
        }
        protected override void AppendChild(DeriveNode parent, DeriveNode child)
        {
            parent.Children.Add(child);
        }
        protected override DeriveNode? GetParent(DeriveNode node)
        {
            return node.Parent;
        }
        protected override void RemoveChild(DeriveNode parent, DeriveNode child)
        {
            parent.Children.Remove(child);
        }
        protected override DeriveNode GetChild(DeriveNode parent, int index)
        {
            return parent.Children[index];
        }
        protected override int GetChildCount(DeriveNode parent)
        {
            return parent.Children.Count;
        }
    }
}
