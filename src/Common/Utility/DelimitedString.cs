namespace Renlerio.Common.Utility
{
    using System.Text;

    /// <summary>
    /// Builds a string of values with the separator between them.
    /// </summary>
    public class DelimitedString
    {
        private readonly string _separator;
        private readonly StringBuilder _text = new StringBuilder();

        public DelimitedString(string separator)
        {
            _separator = separator;
        }

        /// <summary>
        /// Gets the length of the text built so far.
        /// </summary>
        public int Length
        {
            get { return _text.Length; }
        }

        public void Append(string value)
        {
            if (_text.Length > 0)
            {
                _text.Append(_separator);
            }

            _text.Append(value);
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
