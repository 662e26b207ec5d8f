/*
 * Exception type whose only content is the message passed to its constructor.
 */
using System;

namespace Telsalin.Markup
{
    public class MarkupException : Exception
    {
        public MarkupException(string msg) : base(msg)
        {
        }
    }
}
