using System;

namespace ValriNo
{
    /// <summary>
    /// Thrown by a site's parse when the page lacks what it must hold.
    /// </summary>
    public class ParserException : Exception
    {
        public ParserException(string message)
            : base(message)
        {
        }
    }
}
