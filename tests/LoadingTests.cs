/*
 * Loads the generated calc automata through every entry point and checks that a changed header
 * byte is refused with the expected message.
 */
using System;
using System.IO;

namespace ParserNet.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void ParseAutomatonLoadsFromFileBytesAndStream()
        {
            byte[] bytes = TestAutomata.Calc(false);
            string fileName = Path.GetTempFileName();
            File.WriteAllBytes(fileName, bytes);
            Automa fromFile = new Automa();
            fromFile.Load(fileName);

            string[] symbols = { "expr", "term", "factor", "number" };
            // Symbols come back in the order they were written.
            Assert.Equal(symbols, fromFile.Symbols);
            Assert.Equal(symbols, Parser.LoadAutoma(fileName).Symbols);
            Assert.Equal(symbols, Parser.LoadAutoma(bytes).Symbols);
            Assert.Equal(symbols, Parser.LoadAutoma(new MemoryStream(bytes)).Symbols);
            File.Delete(fileName);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(4)]
        public void WrongMagicOrVersionIsRefused(int index)
        {
            byte[] bytes = TestAutomata.Calc(false);
            // Offsets 0 and 4 lie in the header; the parse automaton gives one message for either.
            bytes[index]++;
            Assert.Equal("Invalid automa format.", Assert.Throws<Exception>(() => Parser.LoadAutoma(bytes)).Message);
        }

        [Fact]
        public void LexicAutomatonLoadsFromFileBytesAndReader()
        {
            byte[] bytes = TestAutomata.CalcLexic();
            string fileName = Path.GetTempFileName();
            File.WriteAllBytes(fileName, bytes);

            LexicAutoma lexic = LexicAutoma.LoadLex(fileName);
            Assert.Equal(new[] { "number", "op", "lparen", "rparen", "ws" }, lexic.Symbols);
            // The empty terminal of number stands for the symbol name; op lists its four terminals
            // in order.
            Assert.Equal(new[] { "number", "+", "-", "*", "/", "(", ")" }, lexic.TokenNameList);
            // ws, index 4, was written with null terminals, which marks it not included.
            Assert.False(lexic.LexSymbols[4].Included);
            Assert.Equal(lexic.TokenNameList, LexicAutoma.LoadLex(bytes).TokenNameList);
            // The reader must use UTF-16 like the writer, since names are written as UTF-16
            // characters.
            Assert.Equal(lexic.TokenNameList, LexicAutoma.LoadLex(new BinaryReader(new MemoryStream(bytes), System.Text.Encoding.Unicode)).TokenNameList);
            File.Delete(fileName);
        }

        [Theory]
        [InlineData(0, "Invalid lexic format.")]
        [InlineData(4, "Lexic format version not supported.")]
        public void WrongLexicMagicOrVersionIsRefused(int index, string message)
        {
            byte[] bytes = TestAutomata.CalcLexic();
            // Offset 0 falls in the magic int and offset 4 is the version byte after it, and each
            // has its own message.
            bytes[index]++;
            Assert.Equal(message, Assert.Throws<Exception>(() => LexicAutoma.LoadLex(bytes)).Message);
        }
    }
}
