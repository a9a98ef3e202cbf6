/*
 * Turns a TextReader into one token per character, where the token id is the character code and
 * end of input is token 0, while tracking absolute, line and column positions.
 */
using System;
using System.IO;

namespace ParserNet
{
    public class CharTokenizer : ITokenizer, IDisposable
    {
        protected TextReader _textReader;
        protected TextPositionInfo _textPosition;

        public void OpenText(TextReader reader)
        {
            _textReader = reader;
            _textPosition = new TextPositionInfo();
        }

        /// <summary>
        /// Ids below 32 get a '#' name: 0 is #END, 1 is #EXIT, others their number such as #9; the
        /// rest show as the character itself, so 65 gives "A".
        /// </summary>
        public string GetTokenName(int tokenId)
        {
            string name;
            if (tokenId < 32)
            {
                name = "#";
                if (tokenId == 0)
                {
                    name += "END";
                }
                else if (tokenId == 1)
                {
                    name += "EXIT";
                }
                else
                {
                    name += tokenId.ToString();
                }
            }
            else
            {
                name = ((char)tokenId).ToString();
            }
            return name;
        }

        public TokenInfo GetNextToken()
        {
            TokenInfo token = new TokenInfo();

            int c = _textReader.Read();
            // TextStart and TextEnd both take the position before this character, since each token
            // spans exactly one character.
            token.TextStart = _textPosition;
            token.TextEnd = _textPosition;
            // TextReader.Read returns -1 at end of input, which becomes token 0; later calls keep
            // returning 0 and still advance the position.
            token.Token = c < 0 ? 0 : c;

            _textPosition.AbsoluteIndex++;
            // A newline moves to column 0 of the next line; \r counts as an ordinary column.
            if (token.Token == '\n')
            {
                _textPosition.LineColumnIndex = 0;
                _textPosition.LineIndex++;
            }
            else
            {
                _textPosition.LineColumnIndex++;
            }
            return token;
        }

        public TextPositionInfo TextPostion
        {
            get { return _textPosition; }
        }

        public TextReader TextReader
        {
            get { return _textReader; }
        }


        /// <summary>
        /// Disposes the reader it was given and forgets it, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_textReader != null)
            {
                _textReader.Dispose();
            }
            _textReader = null;
        }
    }
}
