/*
 * Runs a table-driven automaton over a token stream and reports grammar structure through the
 * OnSymbolStart and OnSymbolEnd hooks. While a hook runs, the protected fields hold the symbol,
 * the alternative and the text position it concerns. Parse looks up one transition per token.
 * Tokens whose transition offers several symbol paths are held back until a single-path token, a
 * dead end or the end token arrives; then they are resolved backwards by path correlation and
 * replayed forwards. Recursive path sections are pushed on a stack together with their return
 * state, and they are popped when a transition has no next state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ParserNet
{
    public abstract class Parser
    {
        /// <summary>
        /// These fields hold the event being reported: text position, alternative, symbol id and
        /// source text are read by subclass hooks during OnSymbolStart, OnSymbolEnd and OnEndParse.
        /// </summary>
        protected TextPositionInfo _parseTextPosition;
        protected int _parseAltIndex;
        protected int _parseSymbolId;
        protected string? _parseText;
        /// <summary>
        /// Set on every token that has a valid transition, so after Parse returns false,
        /// LastValidToken marks the last token the automaton accepted.
        /// </summary>
        protected TokenInfo? _lastValidToken;

        public abstract Automa? Automa { get; }

        public static Automa LoadAutoma(byte[] resource)
        {
            // The bytes are read through a MemoryStream over the array, with no file access.
            return LoadAutoma(new MemoryStream(resource));
        }
        public static Automa LoadAutoma(string fileName)
        {
            // The file stream is disposed as soon as Load returns, so the whole automaton must be
            // read inside Load.
            using (FileStream fs = File.OpenRead(fileName))
            {
                return LoadAutoma(fs);
            }
        }
        public static Automa LoadAutoma(System.IO.Stream stream)
        {
            Automa automa = new Automa();
            // The reader decodes strings as UTF-16 (Encoding.Unicode), so the binary data must be
            // written the same way.
            automa.Load(new System.IO.BinaryReader(stream, Encoding.Unicode));
            return automa;
        }

        public string? ParseText { get => _parseText; set => _parseText = value; } 
        /// <summary>
        /// Execute the current parser.
        /// </summary>
        /// <param name="tokenizer">specifies which the tokenizer is used.</param>
        public bool Parse(ITokenizer tokenizer)
        {
            int curState = 0;
            int curElementIndex = 0;
            int clusterCount = 0;

            // Publishing this automaton lets SymbolPath.ToString() name symbols from this parser's
            // table.
            Automa.Current = this.Automa;

            OffsetList<ParseElement> parseElements = new OffsetList<ParseElement>();
            List<ParseStackElement> pathStack = new List<ParseStackElement>();
            List<SymbolPath> splitRecursiveList = new List<SymbolPath>();

            ParseElement prevElement = new ParseElement();
            ParseElement curElement = new ParseElement();

            this._parseTextPosition = tokenizer.TextPostion;
            _parseSymbolId = Automa.NULL_SYMBOL_ID;
            _parseAltIndex = 0;

            OnBeginParse();

            curElement.Clear();
            prevElement.Clear();

            curElement.TokenInfo = tokenizer.GetNextToken();

            do
            {
                bool clusterElement = false;
                // The transition depends only on the current state and the token number; a
                // transition that is not valid leaves Path unset.
                curElement.TransInfo = Automa.GetTransition(curState, curElement.TokenInfo.Token);

                if (curElement.TransInfo.IsValid)
                {
                    // A cluster element has several candidate paths and cannot be reported yet, so
                    // it is only counted and kept in parseElements.
                    clusterElement = curElement.TransInfo.PathCount > 1;

                    if (clusterElement)
                    {
                        clusterCount++;
                    }
                    else if (curElement.TransInfo.PathCount > 0)
                    {
                        curElement.Path = curElement.TransInfo.GetPath(0);
                    }

                    _lastValidToken = curElement.TokenInfo;
                }

                // The element records how deep the recursion stack was when its token was read.
                curElement.AutomaIndex = pathStack.Count;
                parseElements[curElementIndex] = curElement;

                // Pending elements are resolved and replayed when this element is not ambiguous,
                // when the automaton hits a dead end, or when the end token (0) arrives.
                if (!clusterElement || curElement.TransInfo.NextState == Automa.NULL_STATE_INDEX || curElement.TokenInfo.Token == 0)
                {
                    if (clusterCount > 0)
                    {
                        // When the run of ambiguous elements ends in a dead end or in state 1, the
                        // last held element is taken as the reference path for resolving the run,
                        // using the last recursive section of its first path.
                        if (curElement.TransInfo.NextState == Automa.NULL_STATE_INDEX || curElement.TransInfo.NextState == 1)
                        {
                            curElement = parseElements[curElementIndex - 1];
                            curElement.Path = curElement.TransInfo.GetPath(0).GetLastRecursiveSection(0);
                        }
                    }

                    int cei = curElementIndex - 1;
                    // Resolution walks backwards: each held element picks the candidate whose last
                    // recursive section best matches the path chosen after it. That choice then
                    // becomes the reference for the element before it.
                    for (; clusterCount > 0; clusterCount--)
                    {
                        var ce = parseElements[cei];
                        int bestCorr = 0;

                        for (int i = 0; i < ce.TransInfo.PathCount; i++)
                        {
                            SymbolPath transPath = ce.TransInfo.GetPath(i).GetLastRecursiveSection(0);
                            // GetCorrelation scores 5 for each leading element with the same
                            // symbol and alternative, and 3 when only the symbol matches, then
                            // adds 1 for each Loop element in the candidate; two fully matching
                            // leading elements, for example, give 10.
                            int corr = curElement.Path.GetCorrelation(transPath);
                            if (corr > bestCorr)
                            {
                                ce.Path = ce.TransInfo.GetPath(i);
                                // ParseElement is a struct, so the changed copy must be written
                                // back into the list.
                                parseElements[cei] = ce;
                                bestCorr = corr;
                            }
                        }

                        curElement = ce;
                        cei--;
                    }

                    // Replays every element from the earliest resolved one up to the current one
                    // in token order, so that the hooks fire in text order.
                    while (cei < curElementIndex)
                    {
                        // reading next parse element
                        cei++;
                        curElement = parseElements[cei];

                        // closing the previous element.
                        if (!prevElement.IsEmptyPath)
                        {
                            int clIndex = 0;
                            // clIndex becomes the length of the shared prefix of the two paths; it
                            // stops at the first position where the symbols differ or where the
                            // current path begins a new symbol.
                            int n = Math.Min(prevElement.Path.Elements.Length, curElement.Path == null ? 0 : curElement.Path.Elements.Length);
                            for (clIndex = 0; clIndex < n; clIndex++)
                            {
                                if (curElement.Path!.Elements[clIndex].Begin ||
                                    curElement.Path.Elements[clIndex].SymbolId != prevElement.Path.Elements[clIndex].SymbolId)
                                {
                                    break;
                                }
                            }

                            // Symbols end at the previous token's end; a zero-length previous
                            // token uses the current token's end instead.
                            if (prevElement.TokenInfo !=null && prevElement.TokenInfo.TextLength > 0)
                            {
                                _parseTextPosition = prevElement.TokenInfo.TextEnd;
                            }
                            else
                            {
                                _parseTextPosition = curElement.TokenInfo!.TextEnd;
                            }

                            // Symbols deeper than the shared prefix are closed from the innermost
                            // outwards; group elements (symbol id 255) raise no event.
                            for (int i = prevElement.Path.Elements.Length - 1; i >= clIndex; i--)
                            {
                                if (SymbolPath.IsPathElementSymbol(prevElement.Path.Elements[i]))
                                {
                                    _parseSymbolId = prevElement.Path.Elements[i].SymbolId;
                                    _parseAltIndex = prevElement.Path.Elements[i].AltIndex;
                                    OnSymbolEnd();
                                }
                            }
                        }

                        // starting the current element.
                        _parseTextPosition = curElement.TokenInfo!.TextStart;

                        if (!curElement.IsEmptyPath)
                        {
                            // Only elements flagged Begin open a symbol, from the outermost to the
                            // innermost, so a symbol that continues from the previous token is not
                            // reopened.
                            for (int i = 0; i < curElement.Path!.Elements.Length; i++)
                            {
                                if (curElement.Path.Elements[i].Begin && 
                                    SymbolPath.IsPathElementSymbol(curElement.Path.Elements[i]))
                                {
                                    _parseSymbolId = curElement.Path.Elements[i].SymbolId;
                                    _parseAltIndex = curElement.Path.Elements[i].AltIndex;
                                    OnSymbolStart();
                                }
                            }

                            // The path is cut before each recursive element. For example, A / B(R
                            // @7) / C(R @9) / D gives [A], [B] and [C, D]: the element keeps [C,
                            // D], and [A] is pushed with state 7 and [B] with state 9.
                            curElement.Path.SplitRecursive(splitRecursiveList, true);
                            if (splitRecursiveList.Count > 1)
                            {
                                curElement.Path = splitRecursiveList[splitRecursiveList.Count - 1];
                            }

                            for (int s = 0; s < splitRecursiveList.Count - 1; s++)
                            {
                                ParseStackElement stackElement;
                                stackElement.State = splitRecursiveList[s + 1].Elements[0].PushState;
                                stackElement.Path = splitRecursiveList[s];
                                pathStack.Add(stackElement);
                            }
                            // The list is appended to, not replaced, by SplitRecursive, so it must
                            // be emptied before the next element.
                            splitRecursiveList.Clear();
                        }

                        prevElement = curElement;
                    }
                }

                if (curElement.TransInfo!.NextState == Automa.NULL_STATE_INDEX)
                {
                    // With no pop symbol or an empty stack there is nowhere to return to, so the
                    // parse fails here without calling OnEndParse.
                    if (curElement.TransInfo.PopSymbolId == Automa.NULL_SYMBOL_ID || pathStack.Count == 0)
                    {
                        return false;
                    }
                    prevElement.Clear();
                    // Popping restores the suspended path as the previous element so that its
                    // symbols are closed against the next replayed element; the current token is
                    // not consumed and is retried in the restored state.
                    prevElement.Path = pathStack[pathStack.Count - 1].Path;
                    curState = pathStack[pathStack.Count - 1].State;
                    pathStack.RemoveAt(pathStack.Count - 1);
                }
                else
                {
                    curState = curElement.TransInfo.NextState;

                    // Held cluster elements must survive until they are resolved, so the list is
                    // emptied only after an unambiguous step.
                    if (!clusterElement)
                    {
                        parseElements.Clear();
                    }

                    curElement.Clear();
                    curElement.TokenInfo = tokenizer.GetNextToken();
                    curElementIndex++;
                }
            } while (prevElement.TokenInfo == null || prevElement.TokenInfo.Token != 0);


            // Start plus TextLength minus one equals the last token's TextEnd.AbsoluteIndex; line
            // and column keep their last values.
            _parseTextPosition.AbsoluteIndex =
                prevElement.TokenInfo.TextStart.AbsoluteIndex + prevElement.TokenInfo.TextLength - 1;

            OnEndParse();
            // Reaching the end token is not enough: the parse succeeds only when the automaton
            // stands in state 1.
            return curState == 1;
        }

        public TokenInfo? LastValidToken => _lastValidToken;

        protected virtual void OnBeginParse() { }
        protected virtual void OnEndParse() { }
        protected virtual void OnSymbolStart() { }
        protected virtual void OnSymbolEnd() { }

        /// <summary>
        /// This is a value type, so copies taken from parseElements are independent until they are
        /// stored back.
        /// </summary>
        private struct ParseElement
        {
            public SymbolPath? Path;
            public AutomaTransitionInfo? TransInfo;
            public TokenInfo? TokenInfo;
            /// <summary>
            /// AutomaIndex is -1 after Clear.
            /// </summary>
            public int AutomaIndex;

            public void Clear()
            {
                this.Path = null;
                this.TransInfo = null;
                this.TokenInfo = null;
                AutomaIndex = -1;
            }
            /// <summary>
            /// A null path and a zero-length path are both treated as empty and raise no events.
            /// </summary>
            public bool IsEmptyPath => Path == null || Path.Elements.Length == 0; 
        }
        private struct ParseStackElement
        {
            /// <summary>
            /// This is the state to resume in after popping, taken from the PushState of the
            /// recursive element that follows the stored path section.
            /// </summary>
            public int State;
            public SymbolPath? Path;
        }
    }
}
