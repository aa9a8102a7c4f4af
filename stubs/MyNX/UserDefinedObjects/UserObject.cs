// Replacement of the MyNX helper library: UserObject, a user-defined object kept in a part with its own data
// slots, and UserObjectManager, which creates such objects in a part and finds them there.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NXOpen.UserDefinedObjects
{
    public abstract class UserObject : DisplayableObject
    {
        /// <summary>The part CreateUserObject is making an object in.</summary>
        [ThreadStatic] internal static BasePart CreatingIn;

        protected UserObject() : base(CreatingIn) { }

        /// <summary>Called once the object is made, before it is handed out: sets the slot capacities and defaults.</summary>
        protected internal virtual void Init() { }

        protected UserObjectSlots<string> Strings { get; } = new UserObjectSlots<string>();
    }

    /// <summary>A fixed number of values of one kind; Capacity sets the number, keeping the values already there.</summary>
    public class UserObjectSlots<T>
    {
        private T[] element = new T[0];

        public int Capacity
        {
            get => element.Length;
            set => Array.Resize(ref element, value);
        }

        public T this[int index]
        {
            get => element[index];
            set => element[index] = value;
        }
    }

    public static class UserObjectManager
    {
        public static T CreateUserObject<T>(Part part) where T : UserObject
        {
            UserObject.CreatingIn = part;
            try
            {
                var userObject = (T)Activator.CreateInstance(typeof(T), true);
                userObject.Init();
                return userObject;
            }
            finally
            {
                UserObject.CreatingIn = null;
            }
        }

        /// <summary>The user objects of class T (subclasses included) in the part, in creation order.</summary>
        public static IEnumerable<T> AskAllUserObjects<T>(Part part) where T : UserObject => part.Objects.OfType<T>().ToArray();
    }
}
