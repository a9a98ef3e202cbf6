/*
 * Holds a text position as line, column and absolute character index, with value equality over all
 * three. The shift helpers move the column and the absolute index together.
 */
namespace ParserNet
{
    public struct TextPositionInfo
    {
        public int LineIndex;
        public int LineColumnIndex;
        public int AbsoluteIndex;

        /// <summary>
        /// The line index stays unchanged, so the result is correct only while the shift stays
        /// within one line; for example, column 3 at index 40 shifted by 2 gives column 5 at index
        /// 42.
        /// </summary>
        public TextPositionInfo Offset(int value)
        {
            return new TextPositionInfo() { AbsoluteIndex = AbsoluteIndex + value, LineColumnIndex = LineColumnIndex + value, LineIndex = LineIndex, };
        }
        public TextPositionInfo AddColumns(int value)
        {
            return new TextPositionInfo() { AbsoluteIndex = AbsoluteIndex + value, LineColumnIndex = LineColumnIndex + value, LineIndex = LineIndex, };
        }
        public override int GetHashCode()
        {
            // XOR of the three fields, consistent with Equals, which compares the same three.
            return AbsoluteIndex ^ LineColumnIndex ^ LineIndex;
        }
        public override bool Equals(object? obj)
        {
            if (!(obj is TextPositionInfo)) return false;
            var p = (TextPositionInfo)obj;
            return p.AbsoluteIndex == this.AbsoluteIndex && p.LineColumnIndex == this.LineColumnIndex && p.LineIndex == this.LineIndex;
        }
    }
}
