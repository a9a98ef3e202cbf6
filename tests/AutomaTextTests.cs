/*
 * Checks the two text forms of the calc automaton over characters: GenerateEnum numbers the
 * symbols in load order, and WriteText lists each state with any pop symbol, then its token rows.
 */
using System.IO;

namespace ParserNet.Tests
{
    public class AutomaTextTests
    {
        [Fact]
        public void GenerateEnumWritesTheSymbols()
        {
            Assert.Equal("public enum Symbol\r\n{\r\n\tExpr = 0,\r\n\tTerm = 1,\r\n\tFactor = 2,\r\n\tNumber = 3\r\n};",
                Parser.LoadAutoma(TestAutomata.Calc(false)).GenerateEnum());
        }

        [Fact]
        public void WriteTextNamesTokensStatesAndPops()
        {
            StringWriter writer = new StringWriter();
            Parser.LoadAutoma(TestAutomata.Calc(false)).WriteText(writer, new CharTokenizer());

            string text = writer.ToString();
            Assert.StartsWith("[State 0]", text);
            // Character '1' leads from state 0 to state 2; every path element is shown with an
            // alternative index, [0] where the writer gave none.
            Assert.Contains("\n1 = 2 |---| (B)expr[0] / (B)term[0] / (B)factor[0] / (B)number[0]", text);
            Assert.Contains("\n#END = 1\n", text);
            Assert.Contains("[State 8](POP expr)", text);
            Assert.Contains("[State 13](POP expr)", text);
            Assert.DoesNotContain("[State 2](POP", text);
        }
    }
}
