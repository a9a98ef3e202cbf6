/*
 * A longest-match lexer that walks a LexicAutoma one character at a time and returns tokens with
 * start and end positions. GetNextToken peeks each character and follows the automaton while
 * transitions exist, and after every step recomputes two candidates from that step's paths: the
 * lowest-numbered included symbol ending there, and the lowest-numbered included symbol on any
 * path. When the automaton can go no further it emits the first candidate, else the second, else
 * -1 for unrecognized text. The position advances only for characters actually consumed.
 */
using System;
using System.Linq;
using System.IO;

namespace ParserNet
{
    public class LexicParser : ITokenizer
    {
        /// <summary>
        /// Token ids from the automaton start at 10 in TokenNameList.
        /// </summary>
        protected const int TOKEN_BASE_INDEX = 10;

        protected TextReader _textReader;
        protected TextPositionInfo _textPosition;
        protected TokenInfo _lastToken;
        /// <summary>
        /// Null when built with the parameterless constructor; GetNextToken and the lookup helpers
        /// need it set.
        /// </summary>
        protected LexicAutoma _automa;

        public LexicParser(LexicAutoma automa)
        {
            _textReader = null;
            _automa = automa;
            Reset();
        }

        public LexicParser()
        {
            _textReader = null;
            Reset();
        }

        /// <summary>
        /// Returns the position to index, line and column 0; OpenText calls it so each new text
        /// starts counting afresh.
        /// </summary>
        public void Reset()
        {
            _textPosition.AbsoluteIndex = 0;
            _textPosition.LineColumnIndex = 0;
            _textPosition.LineIndex = 0;
        }

        public void OpenText(TextReader reader)
        {
            _textReader = reader;
            Reset();
        }

        public LexicAutoma Automa
        {
            get { return _automa; }
        }

        public TextPositionInfo TextPostion
        {
            get { return _textPosition; }
        }

        public TextReader TextReader
        {
            get { return _textReader; }
        }

        /// <summary>
        /// Maps a symbol and its alternative index to the token id the lexer reports.
        /// </summary>
        protected int GetToken(int symbol, int altIndex)
        {
            return _automa.LexSymbols[symbol].TokenInfo[altIndex].Token;
        }

        protected bool IsSymbolIncluded(int symbol)
        {
            return _automa.LexSymbols[symbol].Included;
        }


        public TokenInfo GetNextToken()
        {
            int c = -1;
            int state = 0;
            AutomaTransitionInfo transition;

            SymbolPathElement match = new SymbolPathElement();
            match.SymbolId = ParserNet.Automa.NULL_SYMBOL_ID;
            SymbolPathElement longestMatch = new SymbolPathElement();
            longestMatch.SymbolId = ParserNet.Automa.NULL_SYMBOL_ID;
            TokenInfo tokenInfo = new TokenInfo();
            tokenInfo.TextStart = _textPosition;
            tokenInfo.Token = 0;
            TextPositionInfo endPosition = _textPosition;

            // The walk ends as soon as a token id is set or the peeked character is 0, so reaching
            // end of input without emitting a candidate returns token 0.
            do 
            {
                // Peek leaves the character in the reader, so one with no transition is left for
                // the next call; -1 at end of input becomes 0.
                c = Math.Max(0, _textReader.Peek());
                transition = _automa.GetTransition(state, c);
                // A transition into state 1 ends the token just like a missing transition.
                if (transition.IsValid && transition.NextState != 1)
                {
                    // Candidates are reset on each step, so they describe only the transition of
                    // the last consumed character.
                    match.SymbolId = longestMatch.SymbolId = ParserNet.Automa.NULL_SYMBOL_ID;
                    for (int i = 0; i < transition.PathCount; i++)
                    {
                        SymbolPath path = transition.GetPath(i);
                        for (int n = 0; n < path.Elements.Length; n++)
                        {
                            if (IsSymbolIncluded(path.Elements[n].SymbolId))
                            {
                                if (path.Elements[n].End)
                                {
                                    // Among elements that end here the lowest symbol id wins; with
                                    // elements for symbols 7 (ending) and 3 (not ending), match
                                    // becomes 7 and longestMatch 3, and 7 is emitted if the next
                                    // character stops the walk.
                                    if (path.Elements[n].SymbolId < match.SymbolId ||
                                        match.SymbolId == ParserNet.Automa.NULL_SYMBOL_ID)
                                    {
                                        match = path.Elements[n];
                                    }
                                }
                                if (path.Elements[n].SymbolId < longestMatch.SymbolId ||
                                        longestMatch.SymbolId == ParserNet.Automa.NULL_SYMBOL_ID)
                                {
                                    longestMatch = path.Elements[n];
                                }
                            }
                        }
                    }
                    // endPosition is the position of the character being consumed, which makes
                    // TextEnd inclusive.
                    endPosition = _textPosition;
                    state = transition.NextState;
                    _textReader.Read();
                    _textPosition.AbsoluteIndex++;
                    if (c == '\n')
                    {
                        _textPosition.LineColumnIndex = 0;
                        _textPosition.LineIndex++;
                    }
                    else
                    {
                        _textPosition.LineColumnIndex++;
                    }
                }
                else 
                {
                    // The character that stopped the walk is not consumed, so it begins the next
                    // token.
                    if (match.SymbolId != ParserNet.Automa.NULL_SYMBOL_ID)
                    {
                        tokenInfo.Token = GetToken(match.SymbolId, match.AltIndex);
                    }
                    else if (longestMatch.SymbolId != ParserNet.Automa.NULL_SYMBOL_ID)
                    {
                        tokenInfo.Token = GetToken(longestMatch.SymbolId, longestMatch.AltIndex);
                    }
                    else
                    {
                        // Nothing consumed and no transition from state 0 on a real character: the
                        // token is -1, spanning no characters, and that character stays unread.
                        if (state == 0 && tokenInfo.Token == 0 && c != 0)
                        {
                            tokenInfo.Token = -1;
                            endPosition = _textPosition;
                            break;
                        }
                        else
                        {
                            // Characters were consumed but no included symbol matched them; they
                            // are dropped and the walk restarts from state 0 at the current
                            // character.
                            state = 0;
                            tokenInfo.TextStart = _textPosition;
                        }
                    }
                }
            }
            while (c != 0 && tokenInfo.Token == 0);
            tokenInfo.TextEnd = endPosition;
            _lastToken = tokenInfo;
            return tokenInfo;
        }

        public TokenInfo LastToken
        {
            get { return _lastToken; }
        }

        /// <summary>
        /// Changes the shared LexicAutoma, so every LexicParser using that instance stops producing
        /// this symbol; Array.IndexOf gives -1 for an unknown name.
        /// </summary>
        public void ExcludeSymbol(int symbolId)
        {
            _automa.LexSymbols[symbolId].Included = false;
        }

        public void ExcludeSymbol(string symbolName)
        {
            int symbolId = Array.IndexOf(_automa.Symbols, symbolName);
            ExcludeSymbol(symbolId);
        }

        public string GetTokenName(int tokenId)
        {
            if (tokenId == 0)
            {
                return "#END";
            }
            if (tokenId == 1)
            {
                return "#EXIT";
            }
            if (tokenId < TOKEN_BASE_INDEX)
            {
                // Ids below the terminals, such as -1 for unrecognized text, are named by number.
                return "#" + tokenId.ToString();
            }
            // For example id 12 gives "12 - " followed by TokenNameList[2].
            return tokenId.ToString() + " - " + _automa.TokenNameList[tokenId - TOKEN_BASE_INDEX];
        }
    }
}
