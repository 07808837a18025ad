using System;

using System.Collections.Generic;

namespace QuameLor.Core
{
    /// <summary>
    /// Simple StringBuilder that automatically prunes lines from the stream ("Forgets") when the number of lines exceeds configured maximum
    /// </summary>
    public class ForgettingStringBuilder
    {
        /// <summary>
        /// Committed lines, oldest first. There are never more than _maxLines of them.
        /// </summary>
        private readonly Queue<string> _lines;
        private readonly ushort _maxLines;
        /// <summary>
        /// Text appended without a line break. LineCount counts it, but it is not in _lines.
        /// </summary>
        private string _currentLine;

        public ForgettingStringBuilder(ushort maxLines = 1000)
        {
            if (maxLines == 0)
            {
                throw new ArgumentException("A max of 0 lines is not sensible");
            }
            _maxLines = maxLines;
            _lines = new Queue<string>();
            _currentLine = string.Empty;
        }

        public int LineCount => (_lines.Count + (_currentLine.Length > 0 ? 1 : 0));

        public bool IsEmpty => (LineCount == 0);

        /// <summary>
        /// When full, drops the oldest line first. With a max of 3 and lines a, b, c, committing d
        /// leaves b, c, d.
        /// </summary>
        private void CommitLine(string value)
        {
            if (_lines.Count == _maxLines)
            {
                var x = _lines.Dequeue();
            }
            _lines.Enqueue(value);
        }

        public ForgettingStringBuilder AppendLine()
        {
            return AppendLine(string.Empty);
        }

        public ForgettingStringBuilder AppendLine(string str)
        {
            // Null is ignored entirely, whereas an empty string commits an empty line.
            if (str == null) 
            {
                return this;
            }
            if (_currentLine.Length == 0)
            {
                CommitLine(str);
            }
            else
            {
                // A pending partial line is finished with str and committed as a single line,
                // however long.
                Append(str);

                //append what we have (this must fit within our rules, but note it may be over-long!)
                CommitLine(_currentLine);
                _currentLine = string.Empty;
            }

            return this;
        }

        public ForgettingStringBuilder Append(string str)
        {
            AppendStringOverLineLimits(str);
            return this;
        }

        /// <summary>
        /// This will build up lines larger than the specified max lengths. When such lines are committed
        /// they will not be broken down into multiple lines because they were enterred as a single line
        /// They could however be combined with an adjacent line (CurrentLine) if the adjacent line is below the limit
        /// upon completion
        /// This was done so that NOTIFICATION section can traverse beyond the max limit of LogArea's viewport
        /// </summary>
        /// <param name="str"></param>
        private void AppendStringOverLineLimits(string str)
        {
            _currentLine += str;
        }

        public override string ToString()
        {
            // Joins only committed lines; text still pending from Append is not included.
            return string.Join(Environment.NewLine, _lines);
        }

        public void Clear()
        {
            _lines.Clear();
            _currentLine = string.Empty;
        }
    }
}
