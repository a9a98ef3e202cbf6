/*
 * Loads a table-driven automaton from a binary stream and answers transition queries on it. Load
 * fills four tables in stream order: symbol names, states with 256-entry next-state rows, a pooled
 * collection of symbol paths, and a pooled collection of path-id lists. GetTransition reads a
 * state's row for a token and, through GetTransitionPathList, turns the row entry into a list of
 * path ids, which AutomaTransitionInfo later turns into SymbolPath objects through GetPath.
 * GenerateEnum and WriteText render the loaded tables as C# source and as a readable dump.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace ParserNet
{
    public class Automa
    {
        public const int AUTOMA_BIN_MAGIC = 0x54554150;
        public const int AUTOMA_BIN_VERSION = 1;
        /// <summary>
        /// The NULL_ constants share -1 as the marker for an absent list, state, index or symbol,
        /// so checks compare against -1 rather than zero.
        /// </summary>
        public const int NULL_STATE_LIST_ID = -1;
        public const int NULL_PATH_LIST_ID = -1;
        public const int NULL_STATE_INDEX = -1;
        public const int NULL_SYMBOL_ID = -1;

        protected string[] _symbols;
        protected ListCollection<int> _pathListCollection;
        protected ListCollection<SymbolPathElement> _pathCollection;
        protected AutomaState[] _states;

        public static Automa Current;

        public void Load(string fileName)
        {
            // The reader decodes characters as UTF-16 (Encoding.Unicode), which
            // ReadStringWithPrefix relies on when it reads symbol names as raw chars; the file
            // stream is closed when Load returns or throws.
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName), System.Text.Encoding.Unicode))
            {
                Load(reader);
            }
        }

        public void Load(BinaryReader reader)
        {
            // The header is a 32-bit magic number followed by a single version byte, and both
            // checks run before any table is read.
            if (reader.ReadInt32() != AUTOMA_BIN_MAGIC)
            {
                throw new Exception("Invalid automa format.");
            }
            if (reader.ReadByte() != AUTOMA_BIN_VERSION)
            {
                throw new Exception("Invalid automa format.");
            }
            int i, n, count;

            // Sections must be read in exactly this order because the format has no section
            // offsets: each count is followed directly by its items.
            count = reader.ReadInt32();
            _symbols = new string[count];
            for (i = 0; i < count; i++)
            {
                _symbols[i] = AutomaReader.ReadStringWithPrefix(reader);
            }
            count = reader.ReadInt32();
            _states = new AutomaState[count];
            for (n = 0; n < count; n++)
            {
                // Each state record carries its full 256-entry row, so the state count also fixes
                // how many bytes this section spans.
                _states[n] = AutomaReader.ReadAutomaState(reader);
            }
            // Paths are keyed by byte offsets inside their section, not by ordinal, so the path
            // ids found in state rows are those offsets.
            _pathCollection = new ListCollection<SymbolPathElement>();
            _pathCollection.Load(reader, AutomaReader.ReadSymbolPathElement);
            _pathListCollection = new ListCollection<int>();
            _pathListCollection.Load(reader, AutomaReader.ReadInt32);
        }
        public string[] Symbols
        {
            get
            {
                return _symbols;
            }
        }

        /// <summary>
        /// stateId indexes _states directly, so an id outside the loaded range throws
        /// IndexOutOfRangeException.
        /// </summary>
        public AutomaState GetState(int stateId)
        {
            return _states[stateId];
        }

        /// <summary>
        /// pathId is an identifier key of _pathCollection, so it must be one of the offsets
        /// recorded during Load.
        /// </summary>
        public SymbolPath GetPath(int pathId)
        {
            return new SymbolPath(_pathCollection[pathId]);
        }

        public AutomaTransitionInfo GetTransition(int curState, int curToken)
        {
            return GetTransition(GetState(curState), curToken);
        }

        /// <summary>
        /// Turns one row entry into path ids: PathListId -1 gives an empty list, IsPathList set
        /// means PathListId names a pooled list, otherwise PathListId is itself a single path id
        /// wrapped in a one-item list. For example an entry with PathListId 40 and IsPathList false
        /// yields the list [40].
        /// </summary>
        public ListCollectionItem<int> GetTransitionPathList(AutomaState oldState, int token)
        {
            AutomaNextState nextState = oldState.NextState[token];
            if (nextState.PathListId == NULL_PATH_LIST_ID)
            {
                return new ListCollectionItem<int>();
            }
            else
            {
                if (nextState.IsPathList)
                {
                    return _pathListCollection[nextState.PathListId];
                }
                else
                {
                    return new ListCollectionItem<int>(nextState.PathListId);
                }
            }
        }

        /// <summary>
        /// Token -1 short-circuits to a transition with NextState -1, so IsValid is false and
        /// PathIdList stays null; callers check IsValid before PathCount. Other tokens index the
        /// 256-entry row, so they must lie in 0..255.
        /// </summary>
        public AutomaTransitionInfo GetTransition(AutomaState curState, int curToken)
        {
            AutomaTransitionInfo transition = new AutomaTransitionInfo();
            transition.Automa = this;

            if (curToken == -1)
            {
                transition.NextState = NULL_STATE_INDEX;
                return transition;
            }
            AutomaNextState nextState = curState.NextState[curToken];
            transition.NextState = nextState.State;
            // PopSymbolId belongs to the state, not to the row entry, so every token from the same
            // state reports the same value.
            transition.PopSymbolId = curState.PopSymbolId;
            transition.PathIdList = GetTransitionPathList(curState, curToken);
            return transition;
        }

        /// <summary>
        /// Converts a symbol name to PascalCase: underscores, hyphens and spaces are dropped and
        /// the next ASCII lowercase letter is uppercased, so "if_stmt" becomes "IfStmt" and
        /// "expr-list x" becomes "ExprListX"; other characters, capitals included, pass through
        /// unchanged.
        /// </summary>
        protected string ChangeCase(string name)
        {
            StringBuilder str = new StringBuilder();
            bool first = true;
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == '_' || name[i] == '-' || name[i] == ' ')
                {
                    first = true;
                }
                else
                {
                    if (first && name[i] >= 'a' && name[i] <= 'z')
                    {
                        str.Append((char)((name[i] - 'a') + 'A'));
                    }
                    else
                    {
                        str.Append(name[i]);
                    }
                    first = false;
                }
            }
            return str.ToString();
        }

        /// <summary>
        /// Emits a C# enum whose members are the symbol names run through ChangeCase, each valued
        /// by its index; symbols "expr" and "if_stmt" give Expr = 0 and IfStmt = 1,
        /// comma-separated, each on its own tab-indented line with CRLF breaks.
        /// </summary>
        public string GenerateEnum()
        {
            StringBuilder str = new StringBuilder();
            str.Append("public enum Symbol\r\n{");
            int i = 0;
            foreach (string symbol in _symbols)
            {
                if (i > 0)
                {
                    str.Append(",");
                }
                str.Append("\r\n\t").Append(ChangeCase(symbol)).Append(" = ").Append(i);
                i++;
            }
            str.Append("\r\n};");
            return str.ToString();
        }
        /// <summary>
        /// Dumps every state whose State field is not -1: a header line, then one line per token
        /// 0..255 with a valid transition, giving the token's name from the tokenizer, the next
        /// state and each path joined by " |---| ". The writer is closed at the end, so the caller
        /// cannot write to it afterwards.
        /// </summary>
        public void WriteText(TextWriter writer, ITokenizer tokenizer)
        {
            for (int n = 0; n < _states.Length; n++)
            {
                if (_states[n].State != NULL_STATE_INDEX)
                {
                    // Token 0 is used only to read the state's PopSymbolId, which does not depend
                    // on the token.
                    var transition = GetTransition(n, 0);
                    writer.Write("[State ");
                    writer.Write(n);
                    writer.Write("]");
                    if (transition.PopSymbolId != NULL_SYMBOL_ID)
                    {
                        writer.Write("(POP ");
                        writer.Write(_symbols[transition.PopSymbolId]);
                        writer.Write(")");
                    }
                    writer.WriteLine("");

                    for (int i = 0; i < 0x100; i++)
                    {
                        transition = GetTransition(n, i);
                        if (transition.IsValid)
                        {
                            string token = tokenizer.GetTokenName(i);
                            writer.Write(token);
                            writer.Write(" = ");
                            writer.Write(transition.NextState);
                            for (int t = 0; t < transition.PathCount; t++)
                            {
                                writer.Write(" |---| ");
                                SymbolPath path = transition.GetPath(t);
                                writer.Write(path.ToString(_symbols));
                            }
                            writer.WriteLine("");
                        }
                    }
                    writer.WriteLine("");
                }
            }
            writer.Close();
        }
    }

    public class AutomaNextState
    {
        public int State;
        public int PathListId;
        public bool IsPathList;
    }
}
