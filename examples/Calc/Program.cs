using System;
using System.IO;
using ParserNet;

namespace CalcExample
{
    /// <summary>
    /// Parses the expression given on the command line with the calc automata that ship beside
    /// this program (calc.lexic, calc.automa) and prints its tree, one node a line.
    /// </summary>
    public static class Program
    {
        private class CalcParser : TreeParser
        {
            public Automa Calc;

            public override Automa Automa => Calc;
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Calc \"12 + 3*(4 - 5)\"");
                return 2;
            }
            var tokenizer = new LexicParser(LexicAutoma.LoadLex(Path.Combine(AppContext.BaseDirectory, "calc.lexic")));
            tokenizer.OpenText(new StringReader(args[0]));
            var parser = new CalcParser
            {
                Calc = Parser.LoadAutoma(Path.Combine(AppContext.BaseDirectory, "calc.automa")),
                ParseText = args[0],
            };
            if (!parser.Parse(tokenizer))
            {
                TokenInfo? last = parser.LastValidToken;
                Console.WriteLine(last == null ? "Does not parse: no valid token."
                    : $"Does not parse after the last valid token, at line {last.TextEnd.LineIndex + 1}, column {last.TextEnd.LineColumnIndex + 1}.");
                return 1;
            }
            parser.DeriveRoot.ToString(0, Console.Out);
            return 0;
        }
    }
}
