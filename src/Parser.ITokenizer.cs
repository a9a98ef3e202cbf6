/*
 * Adds an OpenText overload that opens a file by name for any tokenizer.
 */
using System.IO;

namespace ParserNet
{
    public static class ITokenizerExtender
    {
        public static void OpenText(this ITokenizer tokenizer, string fileName)
        {
            tokenizer.OpenText(new StreamReader(fileName));
        }
    }
}
