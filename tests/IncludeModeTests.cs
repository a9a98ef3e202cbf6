/*
 * Runs one table of include modes through both the tree parser and the XML parser over the calc
 * automaton, so each must build the same shape when one symbol is set to a mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ParserNet.Tests
{
    public class IncludeModeTests
    {
        /// <summary>
        /// Each row gives text, symbol, mode and shape. With term: Self keeps terms but nothing
        /// under them, Descendant drops terms and lifts their children, None drops terms and
        /// everything under them, and SelfMoreOneChild drops the term of 1, which has one child,
        /// but keeps the term of 2*3.
        /// </summary>
        public static readonly TheoryData<string, string, IncludeSymbolMode, string> Modes = new()
        {
            { "1+2*3", "term", IncludeSymbolMode.Self, "expr:1+2*3[term:1 term:2*3]" },
            { "1+2*3", "term", IncludeSymbolMode.Descendant, "expr:1+2*3[factor:1[number:1] factor:2[number:2] factor:3[number:3]]" },
            { "1+2*3", "term", IncludeSymbolMode.None, "expr:1+2*3" },
            { "1+2*3", "term", IncludeSymbolMode.SelfMoreOneChild, "expr:1+2*3[factor:1[number:1] term:2*3[factor:2[number:2] factor:3[number:3]]]" },
            { "1+(2*3)", "factor", IncludeSymbolMode.Descendant, "expr:1+(2*3)[term:1[number:1] term:(2*3)[expr:2*3[term:2*3[number:2 number:3]]]]" },
        };

        /// <summary>
        /// Parses on another thread, so a parse that never returns fails the test, and gives the
        /// tree below the root as name:text[children].
        /// </summary>
        private static string Shape<T>(BaseTreeParser<T> parser, string text, string symbol, IncludeSymbolMode mode,
            Func<T, string> name, Func<T, IEnumerable<T>> children) where T : class
        {
            parser.SetIncludeMode(symbol, mode);
            Task<bool> parse = Task.Run(() => parser.Parse(text));
            // A parse that loops fails here after ten seconds instead of holding up the run;
            // Result is read only after the wait succeeded.
            Assert.True(parse.Wait(TimeSpan.FromSeconds(10)), "Parse did not return.");
            Assert.True(parse.Result);
            string ShapeOf(T node) => name(node) + (children(node).Any() ? "[" + string.Join(" ", children(node).Select(ShapeOf)) + "]" : "");
            return string.Join(" ", children(parser.ParseRoot).Select(ShapeOf));
        }

        [Theory]
        [MemberData(nameof(Modes))]
        public void TreeParserKeepsTheNodesOfEachMode(string text, string symbol, IncludeSymbolMode mode, string expected)
        {
            var parser = new CalcTreeParser(Parser.LoadAutoma(TestAutomata.Calc(false)));

            Assert.Equal(expected, Shape(parser, text, symbol, mode, node => node.SymbolName + ":" + node.Text, node => node.Children));
        }

        [Theory]
        [MemberData(nameof(Modes))]
        public void XmlParserKeepsTheElementsOfEachMode(string text, string symbol, IncludeSymbolMode mode, string expected)
        {
            var parser = new CalcXmlParser(Parser.LoadAutoma(TestAutomata.Calc(false)));

            // XML elements are named by symbol and give their text through SymbolText, so the same
            // strings come out.
            Assert.Equal(expected, Shape(parser, text, symbol, mode, element => element.Name + ":" + element.SymbolText(), element => element.Elements()));
        }
    }
}
