/*
 * Drives the calc and statement automata through the tree parser, the XML parser and a
 * hook-recording parser, over characters and over lexic tokens, checking trees, failure positions,
 * the choice of alternative and the nesting of start and end hooks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ParserNet.Tests
{
    /// <summary>
    /// Tree parser bound to one loaded automaton, with Tree giving DeriveRoot's printout as a
    /// string.
    /// </summary>
    public class CalcTreeParser : TreeParser
    {
        private readonly Automa _automa;

        public CalcTreeParser(Automa automa)
        {
            _automa = automa;
        }

        public override Automa Automa => _automa;

        public string Tree()
        {
            StringWriter writer = new StringWriter();
            DeriveRoot.ToString(0, writer);
            return writer.ToString();
        }
    }

    public static class ParserExtension
    {
        /// <summary>
        /// Parses the text over characters, or with the tokenizer given.
        /// </summary>
        public static bool Parse(this Parser parser, string text, ITokenizer? tokenizer = null)
        {
            // Without a tokenizer each character is one token; the text goes both to the tokenizer
            // and into ParseText.
            tokenizer ??= new CharTokenizer();
            tokenizer.OpenText(new StringReader(text));
            parser.ParseText = text;
            return parser.Parse(tokenizer);
        }
    }

    public class CalcXmlParser : XmlParser
    {
        private readonly Automa _automa;

        public CalcXmlParser(Automa automa)
        {
            _automa = automa;
        }

        public override Automa Automa => _automa;
    }

    public class ParserTests
    {
        /// <summary>
        /// Three spaces of indent a level; the blank line before the closing quotes leaves a
        /// newline after the last node.
        /// </summary>
        public const string CalcTree = """
            expr "12+3*(4-5)"
               term "12"
                  factor "12"
                     number "12"
               term "3*(4-5)"
                  factor "3"
                     number "3"
                  factor "(4-5)"
                     expr "4-5"
                        term "4"
                           factor "4"
                              number "4"
                        term "5"
                           factor "5"
                              number "5"

            """;

        /// <summary>
        /// The same tree, over lexic tokens, for "12 + 3*(4 - 5)".
        /// </summary>
        public static readonly string LexicCalcTree = CalcTree.Replace("+", " + ").Replace("4-5", "4 - 5").ReplaceLineEndings("\r\n");

        private static CalcTreeParser CharCalc() => new CalcTreeParser(Parser.LoadAutoma(TestAutomata.Calc(false)));

        [Fact]
        public void CalcOverCharactersGivesTheTree()
        {
            var parser = CharCalc();

            Assert.True(parser.Parse("12+3*(4-5)"));
            Assert.Equal(CalcTree.ReplaceLineEndings("\r\n"), parser.Tree());
            // Root, expr, second term "3*(4-5)", its second factor "(4-5)": alternative 1, the
            // parenthesised one.
            Assert.Equal(1, parser.DeriveRoot.Children[0].Children[1].Children[1].AltIndex);
        }

        [Fact]
        public void NestedParenthesesOpenALevelEach()
        {
            var parser = CharCalc();

            Assert.True(parser.Parse("((1))"));
            // Each parenthesis opens a new expr, "((1))", "(1)", "1"; the quoted text is the part
            // between the first two quote marks.
            Assert.Equal(new[] { "((1))", "(1)", "1" },
                parser.Tree().Split("\r\n").Where(line => line.Trim().StartsWith("expr")).Select(line => line.Split('"')[1]));

            // A path is cut before its recursive element, one section a level, into a list that is
            // cleared first.
            var path = new SymbolPath(new[] { new SymbolPathElement(), new SymbolPathElement { Recursive = true } });
            Assert.Equal(2, path.SplitRecursive(new List<SymbolPath> { path }, false));
        }

        /// <summary>
        /// Last valid start index per case: "(1+2" stops at '2' (3) since END is only accepted
        /// outside parentheses, "1+2)" at '2' (2) since ')' has no row there, "1+x" at '+' (1), and
        /// "" has no valid token, shown as -1.
        /// </summary>
        [Theory]
        [InlineData("(1+2", 3)]
        [InlineData("1+2)", 2)]
        [InlineData("1+x", 1)]
        [InlineData("", -1)]
        public void TextTheAutomatonDoesNotAcceptReturnsFalse(string text, int lastValid)
        {
            var parser = CharCalc();

            Assert.False(parser.Parse(text));
            Assert.Equal(lastValid, parser.LastValidToken?.TextStart.AbsoluteIndex ?? -1);
        }

        [Fact]
        public void CalcOverLexicTokensGivesTheSameShape()
        {
            // The lexic calc reads token ids 10 to 16 from CalcLexic, and the skipped white space
            // leaves the same shape with spaced text.
            var parser = new CalcTreeParser(Parser.LoadAutoma(TestAutomata.Calc(true)));
            var lexic = new LexicParser(LexicAutoma.LoadLex(TestAutomata.CalcLexic()));

            Assert.True(parser.Parse("12 + 3*(4 - 5)", lexic));
            Assert.Equal(LexicCalcTree, parser.Tree());
        }

        /// <summary>
        /// Both alternatives are carried through the letters of "ab"; '=' decides assign (0) and
        /// '(' decides call (1), and the name read before then still lands in the chosen branch.
        /// </summary>
        [Theory]
        [InlineData("ab=c", 0, "assign", "stmt assign name name")]
        [InlineData("ab()", 1, "call", "stmt call name")]
        public void AmbiguousTokensAreResolvedByTheTokenThatDecides(string text, int alternative, string symbol, string symbols)
        {
            var parser = new CalcTreeParser(Parser.LoadAutoma(TestAutomata.Stmt()));

            Assert.True(parser.Parse(text));
            DeriveNode stmt = parser.DeriveRoot.Children.Single();
            Assert.Equal(alternative, stmt.AltIndex);
            Assert.Equal(symbol, stmt.Children.Single().SymbolName);
            // Preorder names: "ab=c" gives stmt, assign and its two names.
            Assert.Equal(symbols, string.Join(" ", Descendants(stmt).Select(node => node.SymbolName)));
            Assert.Equal("ab", stmt.Children[0].Children[0].Text);
        }

        /// <summary>
        /// Preorder: a node, then each child's subtree in order.
        /// </summary>
        private static IEnumerable<DeriveNode> Descendants(DeriveNode node)
        {
            return new[] { node }.Concat(node.Children.SelectMany(Descendants));
        }

        [Fact]
        public void XmlParserGivesElementsWithAttributes()
        {
            var parser = new CalcXmlParser(Parser.LoadAutoma(TestAutomata.Calc(false)));

            Assert.True(parser.Parse("12+3*(4-5)"));
            XElement root = parser.ParseRoot;
            // The root element's Symbol is -1, outside the symbol range 0 to 3.
            Assert.Equal(-1, root.Symbol());
            Assert.Equal("expr term factor number term factor number factor expr term factor number term factor number",
                string.Join(" ", root.Descendants().Select(element => element.Name.LocalName)));
            // Factors in document order are "12", "3", "(4-5)"; the third is the parenthesised
            // one.
            XElement group = root.Descendants("factor").ElementAt(2);
            Assert.Equal((2, 1, "(4-5)"), (group.Symbol(), group.Alternative(), group.SymbolText()));
            // For "(4-5)": symbol 2, alternative 1, start 5, row 1 for the single line, column 5,
            // length 5.
            Assert.Equal(new[] { "2", "1", "5", "1", "5", "(4-5)", "5" },
                new[] { "id", "alt", "start", "row", "col", "text", "length" }.Select(name => group.Attribute(name)!.Value));
        }

        /// <summary>
        /// Parser that records each start and end hook with the symbol, alternative and text
        /// position the parser holds at that moment.
        /// </summary>
        private class HookRecorder : Parser
        {
            private readonly Automa _automa;
            public readonly List<(bool Start, int Symbol, int Alternative, int Position)> Hooks = new();

            public HookRecorder(Automa automa)
            {
                _automa = automa;
            }

            public override Automa Automa => _automa;

            protected override void OnSymbolStart()
            {
                Hooks.Add((true, _parseSymbolId, _parseAltIndex, _parseTextPosition.AbsoluteIndex));
            }

            protected override void OnSymbolEnd()
            {
                Hooks.Add((false, _parseSymbolId, _parseAltIndex, _parseTextPosition.AbsoluteIndex));
            }
        }

        [Fact]
        public void HooksMatchEveryStartWithAnEndInnermostFirst()
        {
            var parser = new HookRecorder(Parser.LoadAutoma(TestAutomata.Calc(false)));

            Assert.True(parser.Parse("12+3*(4-5)"));
            // A stack pairs each end with the latest open start, so a mismatch means hooks did not
            // nest.
            var open = new Stack<(bool Start, int Symbol, int Alternative, int Position)>();
            var spans = new List<(int Symbol, int Alternative, int Start, int End)>();
            foreach (var hook in parser.Hooks)
            {
                if (hook.Start)
                {
                    open.Push(hook);
                }
                else
                {
                    var start = open.Pop();
                    Assert.Equal((start.Symbol, start.Alternative), (hook.Symbol, hook.Alternative));
                    spans.Add((hook.Symbol, hook.Alternative, start.Position, hook.Position));
                }
            }
            Assert.Empty(open);
            // One span a node: the tree has 15 nodes.
            Assert.Equal(15, spans.Count);
            // number "12" runs from 0 to 1, the end being the index of its last character; factor
            // "(4-5)" runs from 5 to 9.
            Assert.Contains((3, 0, 0, 1), spans);
            Assert.Contains((2, 1, 5, 9), spans);
            // The outer expr ends last, after every inner symbol.
            Assert.Equal((0, 0, 0, 9), spans.Last());
        }
    }
}
