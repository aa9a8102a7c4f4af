// Stand-in for the NX host (NXOpen.UserDefinedObjects): user-defined objects kept in a part with their links, the
// classes registered for them, and the events NX raises on them: display (drawn on no screen), edit (the host's
// EditUserDefinedObject, as when the user edits the object) and update of a link.
using System.Collections.Generic;
using System.Linq;

namespace NXOpen.UserDefinedObjects
{
    public class UserDefinedObject : DisplayableObject
    {
        public enum LinkType { Type1, Type4 }

        public struct LinkDefinition
        {
            public NXObject AssociatedObject;
        }

        internal UserDefinedObject(BasePart owningPart) : base(owningPart) { }

        /// <summary>The class the object belongs to, whose handlers its events go to.</summary>
        internal UserDefinedClass Class;

        private readonly Dictionary<LinkType, LinkDefinition[]> links = new Dictionary<LinkType, LinkDefinition[]>();

        public void SetLinks(LinkType type, LinkDefinition[] links) => this.links[type] = links.ToArray();

        public LinkDefinition[] GetLinks(LinkType type) => links.TryGetValue(type, out var l) ? l.ToArray() : new LinkDefinition[0];

        /// <summary>Draws the object again through its class's display handler.</summary>
        public override void RedisplayObject() =>
            Class?.display?.Invoke(new UserDefinedDisplayEvent { UserDefinedObject = this, DisplayContext = new UserDefinedObjectDisplayContext() });
    }

    public class UserDefinedClass
    {
        public delegate int GenericCallback(UserDefinedEvent udoEvent);
        public delegate int DisplayCallback(UserDefinedDisplayEvent displayEvent);
        public delegate int LinkedObjectCallback(UserDefinedLinkEvent linkEvent);

        internal GenericCallback edit;
        internal DisplayCallback display;
        internal LinkedObjectCallback update;

        internal UserDefinedClass(string className) { ClassName = className; }

        public string ClassName { get; }

        public void AddEditHandler(GenericCallback handler) => edit = handler;
        public void AddDisplayHandler(DisplayCallback handler) => display = handler;
        public void AddUpdateHandler(LinkedObjectCallback handler) => update = handler;
    }

    public class UserDefinedClassManager
    {
        private readonly List<UserDefinedClass> classes = new List<UserDefinedClass>();

        internal UserDefinedClassManager() { }

        public UserDefinedClass CreateUserDefinedObjectClass(string className)
        {
            var udoClass = new UserDefinedClass(className);
            classes.Add(udoClass);
            return udoClass;
        }

        public UserDefinedClass GetUserDefinedClassFromClassName(string className) => classes.FirstOrDefault(c => c.ClassName == className);

        /// <summary>What NX does when the user edits the object: raises its class's edit event.</summary>
        public int EditUserDefinedObject(UserDefinedObject udo) => udo.Class?.edit?.Invoke(new UserDefinedEvent { UserDefinedObject = udo }) ?? 0;

        /// <summary>An update of the part: each object's update event for each object its Type1 links name.</summary>
        internal void Update(BasePart part)
        {
            foreach (var udo in part.Objects.OfType<UserDefinedObject>().ToArray())
                foreach (var link in udo.GetLinks(UserDefinedObject.LinkType.Type1).Where(l => l.AssociatedObject != null))
                    udo.Class?.update?.Invoke(new UserDefinedLinkEvent { UserDefinedObject = udo, LinkType = UserDefinedObject.LinkType.Type1, AssociatedObject = link.AssociatedObject });
        }
    }

    public class UserDefinedEvent
    {
        public UserDefinedObject UserDefinedObject { get; internal set; }
    }

    public class UserDefinedDisplayEvent : UserDefinedEvent
    {
        public UserDefinedObjectDisplayContext DisplayContext { get; internal set; }
    }

    public class UserDefinedLinkEvent : UserDefinedEvent
    {
        public UserDefinedObject.LinkType LinkType { get; internal set; }
        public NXObject AssociatedObject { get; internal set; }
    }

    /// <summary>What a display handler draws on: the stand-in has no screen, so the drawing is not kept.</summary>
    public class UserDefinedObjectDisplayContext
    {
        internal UserDefinedObjectDisplayContext() { }

        public void DisplayPolyline(Point3d[] points) { }

        public void DisplayCircle(Point3d center, Matrix3x3 matrix, double radius, bool isFilled) { }
    }
}

namespace NXOpen
{
    public partial class Session
    {
        public UserDefinedObjects.UserDefinedClassManager UserDefinedClassManager { get; } = new UserDefinedObjects.UserDefinedClassManager();
    }
}
