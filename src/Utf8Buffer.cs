/*
 * Collects the bytes of a single UTF-8 character. The lead byte fixes how many bytes the character
 * needs, and each later byte counts that number down. GetString decodes once the count reaches
 * zero. Callers feed bytes with Add, poll IsComplete, read with GetString and call Clear before
 * the next character.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Evdenia
{
    public class Utf8Buffer
    {
        private int _bytesFollow = 0;
        private readonly List<byte> _buffer = new List<byte>();

        public void Add(byte b)
        {
            if (_bytesFollow == 0) /* new utf8 char */
            {
                // The count includes the lead byte itself, which the decrement below removes. For
                // example, 0xE2 sets 3 and leaves 2 continuation bytes to come. Bytes 0x80–0xBF
                // and 0xF8–0xFF cannot start a character and throw.
                _bytesFollow = b switch
                {
                    <= 0x7F => /* 0xxxxxxx */ 1,
                    >= 0xC0 and <= 0xDF => /* 110xxxxx */ 2,
                    >= 0xE0 and <= 0xEF => /* 1110xxxx */ 3,
                    >= 0xF0 and <= 0xF7 => /* 11110xxx */ 4,
                    _ => throw new FormatException(Properties.Strings.FirstUtf8ByteNotValid),
                };
            }

            _buffer.Add(b);
            _bytesFollow--;
        }

        public bool IsComplete()
        {
            return _bytesFollow == 0;
        }

        public string GetString()
        {
            if (!IsComplete())
            {
                throw new FormatException(Properties.Strings.Utf8BytesNotComplete);
            }

            return Encoding.UTF8.GetString(_buffer.ToArray());
        }

        public void Clear()
        {
            _buffer.Clear();
            _bytesFollow = 0;
        }
    }
}
