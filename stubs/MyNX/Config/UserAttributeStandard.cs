// Replacement of the MyNX helper library (MyNX.Config.Standard): a standard file of user attributes in the
// user folder's Config, read as XML:
// <UserAttributeStandard SelectObject="true"><UserAttribute Category="" Name="" AttributeTitle="" DefaultValue="" Remarks=""/></UserAttributeStandard>
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NXOpen;

namespace MyNX.Config.Standard
{
    public class UserAttribute
    {
        public string Category { get; set; }
        /// <summary>The field label.</summary>
        public string Name { get; set; }
        /// <summary>The title of the attribute written on the part.</summary>
        public string AttributeTitle { get; set; }
        public string DefaultValue { get; set; }
        public string Remarks { get; set; }

        public string AskDefaultValue() => DefaultValue ?? "";
    }

    public class UserAttributeStandard : IEnumerable<UserAttribute>
    {
        private readonly List<UserAttribute> attributes;

        private UserAttributeStandard(XElement root)
        {
            SelectObject = (bool?)root.Attribute("SelectObject") ?? false;
            attributes = root.Elements("UserAttribute").Select(e => new UserAttribute
            {
                Category = (string)e.Attribute("Category") ?? "",
                Name = (string)e.Attribute("Name"),
                AttributeTitle = (string)e.Attribute("AttributeTitle"),
                DefaultValue = (string)e.Attribute("DefaultValue"),
                Remarks = (string)e.Attribute("Remarks") ?? ""
            }).ToList();
        }

        /// <summary>Whether the dialog offers an object selection.</summary>
        public bool SelectObject { get; }

        public static UserAttributeStandard GetUserAttributeStandard(string fileName) =>
            new UserAttributeStandard(XElement.Load(SessionEx.AskUserPath("Config", fileName)));

        public IEnumerator<UserAttribute> GetEnumerator() => attributes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
