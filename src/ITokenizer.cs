/*
 * Declares the tokenizer contract that the parser pulls numbered tokens and text positions from.
 */
namespace ParserNet
{
    public interface ITokenizer
    {
        void OpenText(System.IO.TextReader reader);
        string? GetTokenName(int tokenId);
        TokenInfo GetNextToken();

        TextPositionInfo TextPostion { get; }
        System.IO.TextReader TextReader { get; }
    }
}
