/*
 * Builds binary parse and lexic automata for the tests. AutomatonWriter collects pop symbols and
 * rows keyed by state and token, then writes the header, symbol names, a 256-entry row table per
 * state, and the path and path-list tables that rows refer to by byte offset. TestAutomata uses it
 * for the calc grammar over characters or lexic tokens, the calc lexer, and an ambiguous statement
 * grammar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ParserNet.Tests
{
    /// <summary>
    /// Writes automaton files in the layout that Automa.Load and LexicAutoma.LoadLex read
    /// (shared/automaton-format.md). Paths are written as WriteText shows them, e.g.
    /// "expr / term / factor[1] / (B)(R @6)expr", with (E) and (L) as further prefixes.
    /// </summary>
    public class AutomatonWriter
    {
        private readonly string[] _symbols;
        /// <summary>
        /// One pop symbol index per state, NULL_SYMBOL_ID until Pop sets it.
        /// </summary>
        private readonly int[] _popSymbols;
        /// <summary>
        /// A later Row for the same state and token replaces the earlier one; each row keeps its
        /// next state and path strings.
        /// </summary>
        private readonly Dictionary<(int State, int Token), (int Next, string[] Paths)> _rows = new();

        public AutomatonWriter(string[] symbols, int stateCount)
        {
            _symbols = symbols;
            _popSymbols = Enumerable.Repeat(Automa.NULL_SYMBOL_ID, stateCount).ToArray();
        }

        public AutomatonWriter Pop(int state, string symbol)
        {
            _popSymbols[state] = Array.IndexOf(_symbols, symbol);
            return this;
        }

        public AutomatonWriter Row(int state, IEnumerable<int> tokens, int next, params string[] paths)
        {
            foreach (int token in tokens)
            {
                _rows[(state, token)] = (next, paths);
            }
            return this;
        }

        public AutomatonWriter Row(int state, int token, int next, params string[] paths)
        {
            return Row(state, new[] { token }, next, paths);
        }

        public byte[] ToBytes()
        {
            return Write(WriteAutoma);
        }

        /// <summary>
        /// Token ids run from 10 in symbol order, then terminal order; an empty terminal stands
        /// for the symbol's name. A symbol with null terminals is not included (white space).
        /// </summary>
        public byte[] ToLexicBytes(params string[]?[] terminals)
        {
            return Write(writer =>
            {
                writer.Write(0x3158454C);
                writer.Write((byte)1);
                WriteAutoma(writer);
                writer.Write(terminals.Length);
                // Token ids run on across symbols: CalcLexic's terminals give number 10, + - * /
                // 11 to 14, ( 15, ) 16, and ws none.
                int token = 10;
                foreach (string[]? symbolTerminals in terminals)
                {
                    // Each symbol entry is a constant 1 byte, an included flag that is 0 only for
                    // null terminals, then the terminal count and each id with its text.
                    writer.Write((byte)1);
                    writer.Write((byte)(symbolTerminals == null ? 0 : 1));
                    writer.Write(symbolTerminals?.Length ?? 0);
                    foreach (string terminal in symbolTerminals ?? Array.Empty<string>())
                    {
                        writer.Write(token++);
                        WriteString(writer, terminal);
                    }
                }
            });
        }

        private static byte[] Write(Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode))
            {
                write(writer);
            }
            return stream.ToArray();
        }

        private static void WriteString(BinaryWriter writer, string text)
        {
            // Length in characters, then the characters in the writer's UTF-16 encoding, two bytes
            // each.
            writer.Write(text.Length);
            writer.Write(text.ToCharArray());
        }

        private void WriteAutoma(BinaryWriter writer)
        {
            // A list's id is its byte offset: an 8-byte header, then 8 bytes a path element or
            // 4 bytes a path id.
            var pathIds = new Dictionary<string, int>();
            var pathListIds = new Dictionary<string, int>();
            int pathBytes = 0, pathListBytes = 0;
            foreach (string[] paths in _rows.Values.Select(row => row.Paths))
            {
                foreach (string path in paths.Where(path => !pathIds.ContainsKey(path)))
                {
                    pathIds[path] = pathBytes;
                    // "(B)expr / (B)term / (B)factor[0] / (B)number" has four elements, 8 + 32 =
                    // 40 bytes, so the next new path gets id 40 more than this one.
                    pathBytes += 8 + 8 * path.Split('/').Length;
                }
                string key = string.Join("|", paths);
                // Only rows with two or more paths need a list; a single path is referred to by
                // its own id.
                if (paths.Length > 1 && !pathListIds.ContainsKey(key))
                {
                    pathListIds[key] = pathListBytes;
                    pathListBytes += 8 + 4 * paths.Length;
                }
            }

            writer.Write(Automa.AUTOMA_BIN_MAGIC);
            writer.Write((byte)Automa.AUTOMA_BIN_VERSION);
            writer.Write(_symbols.Length);
            foreach (string symbol in _symbols)
            {
                WriteString(writer, symbol);
            }
            writer.Write(_popSymbols.Length);
            for (int state = 0; state < _popSymbols.Length; state++)
            {
                writer.Write(state);
                writer.Write(_popSymbols[state]);
                // Every state has a row for each token id below 0x100, so larger ids cannot be
                // written; a missing row gets NULL_STATE_INDEX and no paths.
                for (int token = 0; token < 0x100; token++)
                {
                    if (!_rows.TryGetValue((state, token), out var row))
                    {
                        row = (Automa.NULL_STATE_INDEX, Array.Empty<string>());
                    }
                    writer.Write(row.Next);
                    // A row points to nothing, to its one path's id, or to a path list's id, and
                    // the next int is 1 only for a list.
                    writer.Write(row.Paths.Length switch
                    {
                        0 => Automa.NULL_PATH_LIST_ID,
                        1 => pathIds[row.Paths[0]],
                        _ => pathListIds[string.Join("|", row.Paths)],
                    });
                    writer.Write(row.Paths.Length > 1 ? 1 : 0);
                }
            }

            // Paths are written after the table, then lists; the offsets above hold only if each
            // table meets its keys in the order they were added.
            WriteLists(writer, pathIds.Keys, '/', 8, element => WriteElement(writer, element));
            WriteLists(writer, pathListIds.Keys, '|', 4, path => writer.Write(pathIds[path]));
        }

        private static void WriteLists(BinaryWriter writer, ICollection<string> lists, char separator, int itemSize, Action<string> writeItem)
        {
            writer.Write(lists.Count);
            // Count and an int 0 open the table; each list then starts with its byte size and item
            // count, the 8 bytes counted in WriteAutoma.
            writer.Write(0);
            foreach (string list in lists)
            {
                string[] items = list.Split(separator);
                writer.Write(itemSize * items.Length);
                writer.Write(items.Length);
                foreach (string item in items)
                {
                    writeItem(item);
                }
            }
        }

        private void WriteElement(BinaryWriter writer, string element)
        {
            // Leading flags (B), (E), (L) or (R @n) in any order, a symbol name and an optional
            // [alternative]; trimming drops the spaces left by splitting at '/'.
            Match match = Regex.Match(element.Trim(), @"^((?:\((?:B|E|L|R @\d+)\))*)(\w+)(?:\[(\d+)\])?$");
            string flags = match.Groups[1].Value;
            Match push = Regex.Match(flags, @"R @(\d+)");
            // The number after R @ is written first, 0 without it.
            writer.Write(push.Success ? int.Parse(push.Groups[1].Value) : 0);
            // Then one int: symbol index, alternative shifted 8 bits, and bits 16 to 19 for B, E,
            // L and R; "(B)(R @6)expr" writes 6, then 0 | 1<<16 | 1<<19.
            writer.Write(Array.IndexOf(_symbols, match.Groups[2].Value)
                | (match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0) << 8
                | (flags.Contains("(B)") ? 1 << 16 : 0) | (flags.Contains("(E)") ? 1 << 17 : 0)
                | (flags.Contains("(L)") ? 1 << 18 : 0) | (push.Success ? 1 << 19 : 0));
        }
    }

    /// <summary>
    /// The grammars of shared/automaton-format.md, as tables for AutomatonWriter.
    /// </summary>
    public static class TestAutomata
    {
        private static readonly int[] Digits = Enumerable.Range('0', 10).ToArray();
        private static readonly int[] Letters = Enumerable.Range('a', 26).ToArray();
        private static readonly int[] WhiteSpace = { ' ', '\t', '\r', '\n' };

        /// <summary>
        /// expr = term {('+'|'-') term}; term = factor {('*'|'/') factor};
        /// factor = number | '(' expr ')'; over characters, or over the tokens of CalcLexic.
        /// </summary>
        public static byte[] Calc(bool lexic)
        {
            // Over lexic tokens a number is the single token 10; over characters it is any digit.
            int[] number = lexic ? new[] { 10 } : Digits;
            int[] addOps = lexic ? new[] { 11, 12 } : new int[] { '+', '-' };
            int[] mulOps = lexic ? new[] { 13, 14 } : new int[] { '*', '/' };
            int lparen = lexic ? 15 : '(';
            int rparen = lexic ? 16 : ')';
            // States 8 and 13 end a number or ')' inside parentheses, where ')' has no row, and
            // carry pop symbol expr.
            var calc = new AutomatonWriter(new[] { "expr", "term", "factor", "number" }, 14)
                .Row(0, number, 2, "(B)expr / (B)term / (B)factor[0] / (B)number")
                .Row(0, lparen, 5, "(B)expr / (B)term / (B)factor[1]")
                .Pop(8, "expr")
                .Pop(13, "expr");
            // States 2 to 7 and, inside parentheses, 8 to 13 (END only outside).
            for (int o = 0; o <= 6; o += 6)
            {
                foreach (int state in new[] { 2 + o, 7 + o })
                {
                    calc.Row(state, addOps, 3 + o, "expr").Row(state, mulOps, 4 + o, "expr / term");
                    if (o == 0)
                    {
                        // END is accepted only outside parentheses, from state 2 after a number or
                        // 7 after ')'.
                        calc.Row(state, 0, 1);
                    }
                }
                if (!lexic)
                {
                    // Over characters state 2+o loops on digits, so "12" is one number.
                    calc.Row(2 + o, Digits, 2 + o, "expr / term / factor[0] / number");
                }
                calc.Row(3 + o, number, 2 + o, "expr / (B)term / (B)factor[0] / (B)number")
                    .Row(3 + o, lparen, 5 + o, "expr / (B)term / (B)factor[1]")
                    .Row(4 + o, number, 2 + o, "expr / term / (B)factor[0] / (B)number")
                    .Row(4 + o, lparen, 5 + o, "expr / term / (B)factor[1]")
                    .Row(5 + o, number, 8, $"expr / term / factor[1] / (B)(R @{6 + o})expr / (B)term / (B)factor[0] / (B)number")
                    .Row(5 + o, lparen, 11, $"expr / term / factor[1] / (B)(R @{6 + o})expr / (B)term / (B)factor[1]")
                    .Row(6 + o, rparen, 7 + o, "expr / term / factor[1]");
            }
            return calc.ToBytes();
        }

        /// <summary>
        /// number (10), op (11 "+", 12 "-", 13 "*", 14 "/"), lparen (15), rparen (16), ws.
        /// </summary>
        public static byte[] CalcLexic()
        {
            // State 0 begins each token by its first character; digits and white space loop in
            // states 2 and 6, and the one-character tokens stop in 3 to 5, which have no rows.
            return new AutomatonWriter(new[] { "number", "op", "lparen", "rparen", "ws" }, 7)
                .Row(0, Digits, 2, "(B)(E)number")
                .Row(0, '+', 3, "(B)(E)op[0]")
                .Row(0, '-', 3, "(B)(E)op[1]")
                .Row(0, '*', 3, "(B)(E)op[2]")
                .Row(0, '/', 3, "(B)(E)op[3]")
                .Row(0, '(', 4, "(B)(E)lparen")
                .Row(0, ')', 5, "(B)(E)rparen")
                .Row(0, WhiteSpace, 6, "(B)(E)ws")
                .Row(0, 0, 1)
                .Row(2, Digits, 2, "(E)number")
                .Row(6, WhiteSpace, 6, "(E)ws")
                .ToLexicBytes(new[] { "" }, new[] { "+", "-", "*", "/" }, new[] { "(" }, new[] { ")" }, null);
        }

        /// <summary>
        /// stmt = assign | call; assign = name '=' name; call = name '(' ')'; over characters.
        /// </summary>
        public static byte[] Stmt()
        {
            // Both alternatives of stmt begin on a letter, so states 0 and 2 keep two paths until
            // '=' or '(' picks one.
            return new AutomatonWriter(new[] { "stmt", "assign", "call", "name" }, 7)
                .Row(0, Letters, 2, "(B)stmt[0] / (B)assign / (B)name", "(B)stmt[1] / (B)call / (B)name")
                .Row(2, Letters, 2, "stmt[0] / assign / name", "stmt[1] / call / name")
                .Row(2, '=', 3, "stmt[0] / assign")
                .Row(2, '(', 5, "stmt[1] / call")
                .Row(3, Letters, 4, "stmt[0] / assign / (B)name")
                .Row(4, Letters, 4, "stmt[0] / assign / name")
                .Row(4, 0, 1)
                .Row(5, ')', 6, "stmt[1] / call")
                .Row(6, 0, 1)
                .ToBytes();
        }
    }
}
