using System;
using System.Collections.Generic;
using System.Text;

namespace LorneZo.SimpleGarvaren
{
    /// <summary>
    /// Collects the bytes read from a connection and cuts them into complete XML command elements.
    /// Bytes in front of an element's '<' are dropped.
    /// </summary>
    internal class MessageParser
    {
        private const byte lt = 0x3C;
        private List<byte> _buffer = new List<byte>();

        /// <summary>
        /// Appends the bytes and adds every complete element to messages. Returns true if at least
        /// one was added; an incomplete rest stays for the next call.
        /// </summary>
        public bool AddBytes(byte[] data, List<Message> messages)
        {
            bool found = false;
            _buffer.AddRange(data);

            while (true)
            {
                int start = _buffer.IndexOf(lt);
                if (start < 0)
                {
                    _buffer.Clear();
                    break;
                }
                _buffer.RemoveRange(0, start);

                if (!BaseCmd.StartsWithCompleteCommand(_buffer, 0, _buffer.Count))
                {
                    break;
                }

                // The shortest length that holds a complete element is where it ends; a longer
                // length is complete as well, so it can be searched for by halving.
                int low = 2, high = _buffer.Count;
                while (low < high)
                {
                    int mid = (low + high) / 2;
                    if (BaseCmd.StartsWithCompleteCommand(_buffer, 0, mid))
                        high = mid;
                    else
                        low = mid + 1;
                }

                byte[] element = _buffer.GetRange(0, low).ToArray();
                _buffer.RemoveRange(0, low);
                messages.Add(new Message("<" + GetTagName(element) + ">", element));
                found = true;
            }
            return found;
        }

        public void Reset()
        {
            _buffer.Clear();
        }

        public bool IsEmpty()
        {
            return _buffer.Count == 0;
        }

        /// <summary>
        /// The name after the opening '<', up to white space, '/' or '>'.
        /// </summary>
        private static string GetTagName(byte[] element)
        {
            int end = 1;
            while (end < element.Length && element[end] != '>' && element[end] != '/' && !char.IsWhiteSpace((char)element[end]))
            {
                end++;
            }
            return Encoding.GetEncoding(1252).GetString(element, 1, end - 1);
        }
    }
}
