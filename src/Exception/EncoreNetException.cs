/*
 * An exception with a message; the second constructor sets Source to the type's full name, and a
 * null type throws NullReferenceException.
 */
using System;

namespace Encore.Exception
{
    public class EncoreNetException : System.Exception
    {
        public EncoreNetException(string message)
            : base(message)
        {
        }

        public EncoreNetException(string message, Type sourceType)
            : base(message)
        {
            Source = sourceType.FullName;
        }
    }
}
