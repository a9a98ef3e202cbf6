/*
 * Nodes of a derivation tree: each records a symbol id, an alternative index and inclusive start
 * and end positions into the source text held by its DeriveNodeRoot. Text is cut lazily from the
 * root's text, and SetParent, called by DeriveNodeCollection, keeps Parent and Root right through
 * the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ParserNet
{
    public class DeriveNode
    {
        protected string _text;

        public DeriveNodeRoot Root;
        public int AltIndex;
        public int SymbolId;
        public TextPositionInfo TextStart;
        public TextPositionInfo TextEnd;
        public DeriveNodeCollection Children;
        public DeriveNode Parent;
        public object Tag;

        public DeriveNode()
        {
            Children = new DeriveNodeCollection(this);
            // Starts with no symbol, so SymbolName returns null until SymbolId is set.
            SymbolId = Automa.NULL_SYMBOL_ID;
        }

        public string SymbolName
        {
            get
            {
                if (this.Root != null && SymbolId != Automa.NULL_SYMBOL_ID)
                {
                    return Root.GetSymbolName(SymbolId);
                }
                return null;
            }
        }

        public string Text
        {
            get
            {
                // Computed once and cached, so later changes to the positions or to the root's
                // text do not change it; it needs Root, so a detached node throws here.
                if (_text == null)
                {
                    _text = Root.Text.Substring(TextStart.AbsoluteIndex, TextLength);
                }
                return _text;
            }
        }

        public override string ToString()
        {
            return this.SymbolName + " = " + this.Text;
        }

        protected internal void SetParent(DeriveNode parent)
        {
            Parent = parent;
            // Root is copied from the parent at the moment of attachment and passed down to the
            // node's descendants, so a subtree built first follows it too.
            Root = Parent == null ? null : Parent.Root;
            foreach (DeriveNode child in Children)
            {
                child.SetParent(this);
            }
        }

        /// <summary>
        /// Writes one line per node except the one without a parent, indented (indentLevel - 1) * 3
        /// spaces; called on a root with 0, its children get no indent and grandchildren 3 spaces.
        /// Tabs and line breaks become spaces so each node stays on one line.
        /// </summary>
        public void ToString(int indentLevel, TextWriter writer)
        {
            if (Parent != null)
            {
                string text = this.Text.Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');
                writer.Write(new string(' ', (indentLevel - 1) * 3));
                writer.Write(this.SymbolName);
                writer.Write(" \"");
                writer.Write(text);
                writer.Write("\"\r\n");
            }
            foreach (DeriveNode child in Children)
            {
                child.ToString(indentLevel + 1, writer);
            }
        }

        /// <summary>
        /// TextEnd is inclusive, so start 4 and end 6 give 3 characters; the length is capped at
        /// what remains of the root text, so with a 5-character text the same node gets 1.
        /// </summary>
        public int TextLength
        {
            get
            {
                return Math.Min(Root.Text.Length - TextStart.AbsoluteIndex,
                    TextEnd.AbsoluteIndex - TextStart.AbsoluteIndex + 1);
            }
        }

        /// <summary>
        /// Returns a snapshot array, so Children can change while it is iterated.
        /// </summary>
        public IEnumerable<DeriveNode> ChildrenArray
        {
            get
            {
                return Children.ToArray();
            }
        }
    }

    /// <summary>
    /// Tree root: holds the whole text and the symbol names, and sets Root to itself so nodes
    /// attached below inherit it.
    /// </summary>
    public class DeriveNodeRoot : DeriveNode
    {
        public string FileName;
        public string[] Symbols;

        public DeriveNodeRoot(Parser parser, string text)
        {
            _text = text;
            Symbols = parser.Automa.Symbols;
            Root = this;
        }

        public string GetSymbolName(int symbolId)
        {
            return Symbols[symbolId];
        }

        /// <summary>
        /// Replaces only the root's text; child nodes that already cached their Text keep the old
        /// value.
        /// </summary>
        public void LoadText(string text)
        {
            _text = text;
        }
    }
}
