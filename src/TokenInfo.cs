/*
 * Describes one token: its number, its name and its inclusive start and end positions.
 */
namespace ParserNet
{
    public class TokenInfo
    {
        public TextPositionInfo TextStart;
        public TextPositionInfo TextEnd;
        public int Token;
        public string? TokenName;
        public void Clear()
        {
            Token = -1;
            TextStart.AbsoluteIndex = 0;
            TextStart.LineColumnIndex = 0;
            TextStart.LineIndex = 0;
        }
        /// <summary>
        /// Any token number of 0 or below counts as final, including -1 after Clear.
        /// </summary>
        public bool IsFinal => Token <= 0;
        /// <summary>
        /// The end is inclusive: start 4 and end 6 give a length of 3.
        /// </summary>
        public int TextLength => TextEnd.AbsoluteIndex - TextStart.AbsoluteIndex + 1;

    }
}
