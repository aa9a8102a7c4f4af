// Replacement of the MyNX helper library: UserObject, a user-defined object kept in a part with its own data
// slots and links, and UserObjectManager, which creates such objects in a part and finds them there. Each UserObject
// class is registered with the host as a user-defined class (named by its [UserObject] attribute, else by the class
// name) the first time an object of it is made; the class's display, edit and update events go to the object's
// OnDisplay, OnEdit and OnUpdate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MyNX.Numerics;

namespace NXOpen.UserDefinedObjects
{
    /// <summary>
    /// The user-defined class a UserObject class is registered as. The friendly name and the two flags are for NX's
    /// own dialogs, which the stand-in has not.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UserObjectAttribute : Attribute
    {
        public UserObjectAttribute(string className, string friendlyName, bool flag1, bool flag2) { ClassName = className; }

        public string ClassName { get; }
    }

    public abstract class UserObject : UserDefinedObject
    {
        /// <summary>The part CreateUserObject is making an object in.</summary>
        [ThreadStatic] internal static BasePart CreatingIn;

        protected UserObject() : base(CreatingIn) { }

        /// <summary>Called once the object is made, before it is handed out: sets the slot capacities and defaults.</summary>
        protected internal virtual void Init() { }

        protected UserObjectSlots<string> Strings { get; } = new UserObjectSlots<string>();
        protected IntegerSlots Integers { get; } = new IntegerSlots();
        protected DoubleSlots Doubles { get; } = new DoubleSlots();
        /// <summary>Doubles that are lengths (NX converts them with the part's units).</summary>
        protected DoubleSlots Lengths { get; } = new DoubleSlots();

        /// <summary>The objects the Type1 links name.</summary>
        protected LinkList Link1 => new LinkList(this, LinkType.Type1);

        protected internal virtual void OnDisplay(UserDefinedDisplayEvent eventObject) { }
        protected internal virtual void OnEdit(UserDefinedEvent eventObject) { }
        protected internal virtual void OnUpdate(UserDefinedLinkEvent eventObject) { }

        /// <summary>Puts the object on the display: its display handler draws it.</summary>
        public void AddItemToDisplay() => RedisplayObject();
    }

    /// <summary>The links of one type, as the objects they name.</summary>
    public class LinkList : IEnumerable<UserDefinedObject.LinkDefinition>
    {
        private readonly UserDefinedObject owner;
        private readonly UserDefinedObject.LinkType type;

        internal LinkList(UserDefinedObject owner, UserDefinedObject.LinkType type)
        {
            this.owner = owner;
            this.type = type;
        }

        public void SetTaggedObjects(TaggedObject[] objects) =>
            owner.SetLinks(type, objects.Select(o => new UserDefinedObject.LinkDefinition { AssociatedObject = (NXObject)o }).ToArray());

        public IEnumerator<UserDefinedObject.LinkDefinition> GetEnumerator() => ((IEnumerable<UserDefinedObject.LinkDefinition>)owner.GetLinks(type)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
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

        public T[] Element => element.ToArray();

        /// <summary>Adds slots holding the values after the last one.</summary>
        public void Push(T[] values) => element = element.Concat(values).ToArray();
    }

    public class IntegerSlots : UserObjectSlots<int>
    {
        public bool GetLogical(int index) => this[index] != 0;
        public void SetLogical(int index, bool value) => this[index] = value ? 1 : 0;
    }

    public class DoubleSlots : UserObjectSlots<double>
    {
        public Vector3 GetVector(int index) => new Vector3(this[index], this[index + 1], this[index + 2]);

        public void SetVector(int index, Vector3d value)
        {
            this[index] = value.X;
            this[index + 1] = value.Y;
            this[index + 2] = value.Z;
        }

        public Point3 GetPoint(int index) => new Point3(this[index], this[index + 1], this[index + 2]);

        public void SetPoint(int index, Point3d value) => SetVector(index, new Vector3d(value.X, value.Y, value.Z));

        /// <summary>The frame kept in the twelve slots from <paramref name="index"/>: origin, then the X, Y and Z axes.</summary>
        public CSysBuilder GetCSysBuilder(int index) => new CSysBuilder(this, index);
    }

    /// <summary>A frame kept in twelve double slots: origin, then the X, Y and Z axes.</summary>
    public class CSysBuilder
    {
        private readonly DoubleSlots slots;
        private readonly int index;

        internal CSysBuilder(DoubleSlots slots, int index)
        {
            this.slots = slots;
            this.index = index;
        }

        public Point3d Origin
        {
            get => slots.GetPoint(index);
            set => slots.SetPoint(index, value);
        }

        public Matrix3x3 Matrix
        {
            get => new Matrix3(Enumerable.Range(index + 3, 9).Select(i => slots[i]).ToArray());
            set
            {
                var data = ((Matrix3)value).GetData();
                for (int i = 0; i < 9; i++) slots[index + 3 + i] = data[i];
            }
        }

        public CSys ToCSys() => new CSys(Origin, Matrix);

        public void SetOrientation(CSys csys)
        {
            Origin = csys.Origin;
            Matrix = csys.Orientation;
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
                userObject.Class = Register(typeof(T));
                userObject.Init();
                return userObject;
            }
            finally
            {
                UserObject.CreatingIn = null;
            }
        }

        /// <summary>The user objects of class T (subclasses included) in the part, in creation order.</summary>
        public static T[] AskAllUserObjects<T>(Part part) where T : UserObject => part.Objects.OfType<T>().ToArray();

        /// <summary>The host's user-defined class for the type, registered with its event handlers the first time.</summary>
        private static UserDefinedClass Register(Type type)
        {
            var attribute = type.GetCustomAttribute<UserObjectAttribute>();
            var manager = Session.GetSession().UserDefinedClassManager;
            var className = attribute?.ClassName ?? type.Name;
            var udoClass = manager.GetUserDefinedClassFromClassName(className);
            if (udoClass != null) return udoClass;
            udoClass = manager.CreateUserDefinedObjectClass(className);
            udoClass.AddDisplayHandler(e => Handle(e, o => o.OnDisplay(e)));
            udoClass.AddEditHandler(e => Handle(e, o => o.OnEdit(e)));
            udoClass.AddUpdateHandler(e => Handle(e, o => o.OnUpdate(e)));
            return udoClass;
        }

        private static int Handle(UserDefinedEvent e, Action<UserObject> handler)
        {
            if (e.UserDefinedObject is UserObject userObject) handler(userObject);
            return 0;
        }
    }
}
