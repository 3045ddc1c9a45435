/*
 * Exception type that only carries a message, passed to the base Exception.
 */
using System;

namespace PCBA.Logic.Exceptions
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
