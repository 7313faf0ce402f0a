/*
 * Exception subclass that adds no members; its three constructors only forward their arguments to
 * Exception.
 */
using System;

namespace Zaldatec
{
    public class RestApiConnectorException : Exception
    {
        public RestApiConnectorException()
        {

        }

        public RestApiConnectorException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        public RestApiConnectorException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
