/*
 * Runs the example's Main with the console redirected: a valid expression exits 0 and prints the
 * tree, "1 +" exits 1 with a position message.
 */
using System;
using System.IO;

namespace ParserNet.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void ExampleParsesWithTheShippedAutomata()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, CalcExample.Program.Main(new[] { "12 + 3*(4 - 5)" }));
                Assert.Equal(1, CalcExample.Program.Main(new[] { "1 +" }));
            }
            finally
            {
                Console.SetOut(console);
            }
            // The last valid token in "1 +" is '+', ending at column index 2, printed one-based as
            // column 3.
            Assert.Equal(ParserTests.LexicCalcTree + "Does not parse after the last valid token, at line 1, column 3."
                + Environment.NewLine, output.ToString());
        }
    }
}
