using System;

namespace SoldeLor.DB.Exceptions
{
    /// <summary>
    /// A store could not read or write its database.
    /// </summary>
    public class DBException : Exception
    {
        public DBException(string message) : base(message) { }
        public DBException(string message, Exception inner) : base(message, inner) { }
    }
}
