/*
 * Two exception types that carry only a message, so callers can catch a missing record or an
 * existing duplicate apart from other errors.
 */
using System;

namespace Dallerel.Models.Exceptions
{
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }

    public class AlreadyExistException : Exception
    {
        public AlreadyExistException(string message) : base(message)
        {
        }
    }
}
