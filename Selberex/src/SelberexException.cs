/*
 * Root exception type that AuthenticationException derives from; it carries no message.
 */
using System;

namespace Selberex
{
    public class SelberexException : Exception
    {
        public SelberexException() : base()
        {
        }
    }
}
