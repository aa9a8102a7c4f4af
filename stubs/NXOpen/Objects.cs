// Stand-in for the NX host (NXOpen.dll): tags, objects and their user attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using NXOpen.Utilities;

namespace NXOpen
{
    public enum Tag : uint { Null = 0 }

    public class NXException : ApplicationException
    {
        public NXException(string message) : base(message) { }

        /// <summary>The exception of a UF error code.</summary>
        public static NXException Create(int errorCode) => new NXException("UF error " + errorCode);
    }

    public partial class Update
    {
        public enum Option { Now, Later }
    }

    /// <summary>Every object has a tag kept in NXObjectManager.</summary>
    public abstract class TaggedObject
    {
        protected TaggedObject() { Tag = NXObjectManager.Register(this); }

        public Tag Tag { get; }

        /// <summary>UF type and subtype, as UF_OBJ_ask_type_and_subtype answers them.</summary>
        internal virtual int UFType => 0;
        internal virtual int UFSubtype => 0;
    }

    public class NXObject : TaggedObject
    {
        public enum AttributeType { Integer, String, Any }

        public struct AttributeInformation
        {
            public string Category;
            public AttributeType Type;
            public string Title;
            public bool Array;
            public int ArrayElementIndex;
            public string StringValue;
            public int IntegerValue;
        }

        /// <summary>Attributes keyed by title and array index (-1 for a scalar).</summary>
        private readonly List<AttributeInformation> attributes = new List<AttributeInformation>();

        internal NXObject(BasePart owningPart)
        {
            OwningPart = owningPart;
            owningPart?.Objects.Add(this);
        }

        public string Name { get; set; } = "";

        public void SetName(string name) => Name = name;

        public BasePart OwningPart { get; }

        private int Find(string title, AttributeType type, int index) =>
            attributes.FindIndex(a => a.Title == title && a.ArrayElementIndex == index && (type == AttributeType.Any || a.Type == type));

        public bool HasUserAttribute(string title, AttributeType type, int index) => Find(title, type, index) >= 0;

        public AttributeInformation GetUserAttribute(string title, AttributeType type, int index)
        {
            int i = Find(title, type, index);
            if (i < 0) throw new NXException($"Attribute {title}[{index}] not found");
            return attributes[i];
        }

        public AttributeInformation[] GetUserAttributes() => attributes.ToArray();

        public string GetStringUserAttribute(string title, int index) => GetUserAttribute(title, AttributeType.String, index).StringValue;

        public int GetIntegerUserAttribute(string title, int index) => GetUserAttribute(title, AttributeType.Integer, index).IntegerValue;

        public void SetUserAttribute(AttributeInformation info, Update.Option option)
        {
            if (!info.Array) info.ArrayElementIndex = -1;
            int i = Find(info.Title, AttributeType.Any, info.ArrayElementIndex);
            if (i >= 0) attributes[i] = info; else attributes.Add(info);
        }

        public void SetUserAttribute(string title, int index, string value, Update.Option option) =>
            SetUserAttribute(new AttributeInformation { Title = title, Type = AttributeType.String, Array = index >= 0, ArrayElementIndex = index, StringValue = value }, option);
    }

    public partial class DisplayableObject : NXObject
    {
        internal DisplayableObject(BasePart owningPart) : base(owningPart) { }

        public int Layer { get; set; } = 1;
        public int Color { get; set; } = 1;

        public virtual void RedisplayObject() { }
    }

    public class Curve : DisplayableObject
    {
        internal Curve(BasePart owningPart) : base(owningPart) { }
    }

    public class Group : DisplayableObject
    {
        internal Group(BasePart owningPart) : base(owningPart) { }
        internal override int UFType => UF.UFConstants.UF_group_type;
        internal readonly List<Tag> Members = new List<Tag>();
    }
}

namespace NXOpen.Utilities
{
    public static class NXObjectManager
    {
        private static readonly Dictionary<Tag, TaggedObject> objects = new Dictionary<Tag, TaggedObject>();

        internal static Tag Register(TaggedObject obj)
        {
            var tag = (Tag)(objects.Count + 1);
            objects.Add(tag, obj);
            return tag;
        }

        public static TaggedObject Get(Tag tag) => objects.TryGetValue(tag, out var obj) ? obj : null;
    }
}
