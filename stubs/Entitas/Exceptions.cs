// Stand-in for Entitas' exceptions: EntitasException (a message and a hint) and the retain/release errors.
using System;

namespace Entitas
{
    public class EntitasException : Exception
    {
        public EntitasException(string message, string hint) : base(hint != null ? message + "\n" + hint : message)
        {
        }
    }

    public class EntityIsAlreadyRetainedByOwnerException : EntitasException
    {
        public EntityIsAlreadyRetainedByOwnerException(object owner) : base("'" + owner + "' cannot retain entity!", "Entity is already retained by this object!")
        {
        }
    }

    public class EntityIsNotRetainedByOwnerException : EntitasException
    {
        public EntityIsNotRetainedByOwnerException(object owner) : base("'" + owner + "' cannot release entity!", "Entity is not retained by this object!")
        {
        }
    }
}
