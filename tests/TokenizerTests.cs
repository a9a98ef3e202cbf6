/*
 * Reads token streams from CharTokenizer and from the calc LexicParser, checking ids, positions,
 * names, white-space skipping, the error token, symbol exclusion and reading from a file.
 */
using System.IO;
using System.Linq;

namespace ParserNet.Tests
{
    public class TokenizerTests
    {
        /// <summary>
        /// Reads up to and including the first token id of 0 or less, so END (0) or the error id -1
        /// ends the list.
        /// </summary>
        private static TokenInfo[] ReadAll(ITokenizer tokenizer)
        {
            var tokens = new System.Collections.Generic.List<TokenInfo>();
            do
            {
                tokens.Add(tokenizer.GetNextToken());
            }
            while (tokens.Last().Token > 0);
            return tokens.ToArray();
        }

        private static LexicParser OpenLexic(string text)
        {
            var lexic = new LexicParser(LexicAutoma.LoadLex(TestAutomata.CalcLexic()));
            lexic.OpenText(new StringReader(text));
            return lexic;
        }

        [Fact]
        public void CharTokenizerGivesOneTokenPerCharacterWithPositions()
        {
            var tokenizer = new CharTokenizer();
            tokenizer.OpenText(new StringReader("a\nb"));

            var tokens = ReadAll(tokenizer);
            Assert.Equal(new[] { 'a', '\n', 'b', 0 }, tokens.Select(t => t.Token));
            Assert.Equal(new[] { (0, 0, 0), (0, 1, 1), (1, 0, 2), (1, 1, 3) },
                tokens.Select(t => (t.TextStart.LineIndex, t.TextStart.LineColumnIndex, t.TextStart.AbsoluteIndex)));
            Assert.Equal(new[] { "#END", "#EXIT", "#5", "a" }, new[] { 0, 1, 5, 'a' }.Select(tokenizer.GetTokenName));
        }

        [Fact]
        public void LexicParserReadsLongestMatchesAndSkipsWhiteSpace()
        {
            var lexic = OpenLexic("12 + 3");

            var tokens = ReadAll(lexic);
            // In "12 + 3", number "12" spans 0 to 1, '+' 3 to 3 and "3" 5 to 5, end indices
            // inclusive; the spaces give no tokens.
            Assert.Equal(new[] { 10, 11, 10, 0 }, tokens.Select(t => t.Token));
            Assert.Equal(new[] { (0, 1), (3, 3), (5, 5) },
                tokens.Take(3).Select(t => (t.TextStart.AbsoluteIndex, t.TextEnd.AbsoluteIndex)));
            // LastToken is the END token just read.
            Assert.Same(tokens.Last(), lexic.LastToken);
            // A lexic token's name is its id, " - " and its terminal, or the symbol name for
            // number.
            Assert.Equal("11 - +", lexic.GetTokenName(11));
            Assert.Equal("10 - number", lexic.GetTokenName(10));
        }

        [Fact]
        public void LexicParserGivesMinusOneForACharacterThatStartsNoToken()
        {
            var lexic = OpenLexic("1 $");

            Assert.Equal(10, lexic.GetNextToken().Token);
            // '$' starts no token in state 0, so after the number comes -1.
            Assert.Equal(-1, lexic.GetNextToken().Token);
        }

        [Fact]
        public void ExcludedSymbolIsSkipped()
        {
            var lexic = OpenLexic("1 + 2");
            // Excluding op drops the '+' token the way white space is dropped.
            lexic.ExcludeSymbol("op");

            Assert.Equal(new[] { 10, 10, 0 }, ReadAll(lexic).Select(t => t.Token));
        }

        [Fact]
        public void OpenTextReadsAFile()
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, "1+2");
            // The file is deleted only after the using block has disposed the tokenizer.
            using (var tokenizer = new CharTokenizer())
            {
                tokenizer.OpenText(fileName);
                Assert.Equal(new[] { '1', '+', '2', 0 }, ReadAll(tokenizer).Select(t => t.Token));
            }
            File.Delete(fileName);
        }
    }
}
