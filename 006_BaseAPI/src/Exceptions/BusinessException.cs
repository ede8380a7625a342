/*
 * Declares an exception type that adds no fields or behavior, only passing an optional message and
 * cause to its base.
 */
using System;

namespace Base.API.Exceptions
{
    public class BusinessException : Exception
    {
        public BusinessException()
        {
        }

        public BusinessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so its stack trace survives the wrapping.
        /// </summary>
        public BusinessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
