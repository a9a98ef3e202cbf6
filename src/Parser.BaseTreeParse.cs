/*
 * Builds a tree of caller-defined nodes while the base Parser reports symbol starts and ends, with
 * a per-symbol include mode deciding which symbols get nodes. OnSymbolStart pushes the symbol's
 * mode and, unless it is skipped, appends a new node under the current node and descends into it;
 * OnSymbolEnd pops that mode and climbs back to the parent, pruning or collapsing nodes in
 * SelfMoreOneChild mode. The mode stack and _parseCurNode must stay in step, so each start needs
 * exactly one matching end. Subclasses supply node creation and tree access through the abstract
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ParserNet
{
    public abstract class BaseTreeParser<T> : Parser where T : class
    {
        /// <summary>
        /// Indexed by symbol id; null means no mode was ever set and every symbol counts as
        /// DescendantAndSelf.
        /// </summary>
        protected IncludeSymbolMode[] _includeModes;
        protected T _parseRoot;
        protected T _parseCurNode;
        /// <summary>
        /// Whether the most recent start or end was skipped; recomputed on each of those calls.
        /// </summary>
        protected bool _skip;
        protected Stack<IncludeSymbolMode> _modeStack;

        protected abstract void CloseNode(T node, TextPositionInfo textEnd);

        protected abstract int GetNodeSymbolId(T node);

        protected abstract T CreateNode();
        protected abstract T CreateRootNode();
        protected abstract void AppendChild(T parent, T child);
        protected abstract void RemoveChild(T parent, T child);
        protected abstract T GetChild(T parent, int index);
        protected abstract T GetParent(T node);
        protected abstract int GetChildCount(T parent);

        public IncludeSymbolMode GetIncludeMode(int symbolId)
        {
            if (_includeModes == null)
            {
                return IncludeSymbolMode.DescendantAndSelf;
            }
            return _includeModes[symbolId];
        }

        public T ParseRoot
        {
            get
            {
                return _parseRoot;
            }
            set
            {
                _parseRoot = value;
            }
        }

        public IncludeSymbolMode GetIncludeMode(string symbol)
        {
            int index = Array.IndexOf(Automa.Symbols, symbol);
            return GetIncludeMode(index);
        }

        /// <summary>
        /// The first call allocates the table with the enum's default value for every other symbol,
        /// so from then on unset symbols no longer read as DescendantAndSelf.
        /// </summary>
        public void SetIncludeMode(int symbolId, IncludeSymbolMode mode)
        {
            if (_includeModes == null)
            {
                _includeModes = new IncludeSymbolMode[Automa.Symbols.Length];
            }
            _includeModes[symbolId] = mode;
        }
        
        public void SetIncludeMode(string symbol, IncludeSymbolMode mode)
        {
            int index = Array.IndexOf(Automa.Symbols, symbol);
            SetIncludeMode(index, mode);
        }

        /// <summary>
        /// Resets all per-parse state, so one parser instance can build a fresh tree on each parse.
        /// </summary>
        protected override void OnBeginParse()
        {
            _parseRoot = CreateRootNode();
            _parseCurNode = _parseRoot;
            _modeStack = new Stack<IncludeSymbolMode>();
            _skip = false;
        }

        /// <summary>
        /// Closes every node still open at end of input by replaying OnSymbolEnd with each node's
        /// own symbol id, which climbs one level per call until the root is reached.
        /// </summary>
        protected override void OnEndParse()
        {
            while (_parseCurNode != null && _parseCurNode != _parseRoot)
            {
                _parseSymbolId = GetNodeSymbolId(_parseCurNode);
                OnSymbolEnd();
            }
        }

        protected override void OnSymbolEnd()
        {
            // Popped for every symbol, so the stack holds the open ancestors, as at its start.
            IncludeSymbolMode mode = _modeStack.Pop();
            // IsSkipped runs after the pop, so it sees only the ancestors, just as OnSymbolStart
            // saw them before its push, and the end makes the same skip decision the start did.
            _skip = IsSkipped(mode);
            if (!_skip)
            {
                if (_parseCurNode != _parseRoot)
                {
                    // The child count and parent are read before CloseNode and before any removal,
                    // because the node may be detached below.
                    int childrenCount = GetChildCount(_parseCurNode);
                    var parentNode = GetParent(_parseCurNode);
                    CloseNode(_parseCurNode, _parseTextPosition);
                    // SelfMoreOneChild keeps a node only when it has two or more children: with
                    // none it is removed, with one it is replaced by that child, appended to the
                    // parent after the removal. For example a node with a single child X leaves X
                    // directly under the parent.
                    if (mode == IncludeSymbolMode.SelfMoreOneChild)
                    {
                        if (childrenCount <= 1)
                        {
                            if (childrenCount == 0)
                            {
                                RemoveChild(parentNode, _parseCurNode);
                            }
                            else
                            {
                                var firstChild = GetChild(_parseCurNode, 0);
                                RemoveChild(parentNode, _parseCurNode);
                                AppendChild(parentNode, firstChild);
                            }
                        }
                    }
                    _parseCurNode = parentNode;
                }
            }
        }

        protected override void OnSymbolStart()
        {
            // determine if we need to create a new node
            IncludeSymbolMode mode = GetIncludeMode(_parseSymbolId);
            // Checked before the push, so the decision rests on this symbol's mode and its
            // ancestors' modes only.
            _skip = IsSkipped(mode);
            _modeStack.Push(mode);
            if (!_skip)
            {
                //append a new node to the tree
                T childNode = CreateNode();
                AppendChild(_parseCurNode, childNode);
                _parseCurNode = childNode;
            }
        }

        /// <summary>
        /// A symbol gets no node if it is Descendant or None, or if an open ancestor on the mode
        /// stack is None or Self, so content below those ancestors gets no nodes; a Self symbol
        /// keeps its own.
        /// </summary>
        protected bool IsSkipped(IncludeSymbolMode mode)
        {
            return mode == IncludeSymbolMode.Descendant || mode == IncludeSymbolMode.None ||
                _modeStack.Contains(IncludeSymbolMode.None) ||
                _modeStack.Contains(IncludeSymbolMode.Self);
        }

        /// <summary>
        /// Closes the current node and then each ancestor in turn until GetParent returns null, all
        /// ending at the last valid token's end.
        /// </summary>
        protected void Close()
        {
            T node = _parseCurNode;
            while (node != null)
            {
                CloseNode(node, LastValidToken.TextEnd);
                node = GetParent(node);
            }
        }
    }
}
