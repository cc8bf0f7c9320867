/*
 * Exception type that carries only a message string for auth errors.
 */
using System;

namespace Dornenor.Auth
{
    public class AuthException : Exception
    {
        public AuthException(string message)
            : base(message)
        {
        }
    }
}
