/*
 * Stores a body category as a string user attribute titled DB_BodyType, in the OBRELIN category,
 * on a Body or a Group. It reads the attribute back as a PartInfoBase.Categorys value and selects
 * a part's bodies by it. Setters write the enum name, and readers parse it without regard to case,
 * falling back to None when the attribute is missing or cannot be parsed.
 */
using NXOpen;
using System.Linq;

namespace OBRELIN.BOM.ProjectManagement
{
    ///<summary>ボディのアセンブリに関する拡張メソッドです。</summary>
    internal static class BodyCategory
    {
        /// <summary>
        /// Setters and readers share this title, so values stored under any other title read back
        /// as None.
        /// </summary>
        internal const string TitlePartType = "DB_BodyType";
        internal static void NewSetAttribute(this NXObject @object, string title, string value)
        {
            var arg = new NXObject.AttributeInformation();
            arg.Category = "OBRELIN";
            arg.Type = NXObject.AttributeType.String;
            arg.Title = title;
            arg.StringValue = value;
            // The value is stored under the OBRELIN category. A null object is ignored, and the
            // update is deferred with Update.Option.Later.
            @object?.SetUserAttribute(arg, Update.Option.Later);
        }
        /// <summary>
        /// Returns null for a null object, or when no string attribute with this title exists.
        /// </summary>
        internal static string NewGetAttribute(this NXObject @object, string title)
        {
            if (@object != null && @object.HasUserAttribute(title, NXObject.AttributeType.String, -1))
                return @object.GetStringUserAttribute(title, -1);
            return null;
        }
        internal static void SetBodyType(this Body body, PartInfoBase.Categorys bodyType)
        {
            // Writes the enum name, for example "Splitter".
            body.NewSetAttribute(TitlePartType, $"{bodyType}");
        }
        internal static void SetBodyType(this Group group, PartInfoBase.Categorys bodyType)
        {
            group.SetAttribute(TitlePartType, $"{bodyType}");
        }

        internal static PartInfoBase.Categorys AskBodyType(this Group group)
        {
            // Enum.TryParse fails on null, so a group without the attribute reads as None. The
            // true argument accepts any letter case.
            if (System.Enum.TryParse(group.GetAttribute(TitlePartType), true, out PartInfoBase.Categorys categorys))
                return categorys;
            return PartInfoBase.Categorys.None;
        }

        internal static PartInfoBase.Categorys AskBodyType(this Body body)
        {
            if (System.Enum.TryParse(body.NewGetAttribute(TitlePartType), true, out PartInfoBase.Categorys categorys))
                return categorys;
            return PartInfoBase.Categorys.None;
        }
        /// <summary>
        /// Applies the predicate to the AskBodyType result of each body from UpGlobal.Bodys(part).
        /// FindPartByType below returns the first such body, or null.
        /// </summary>
        internal static Body[] FindBodysByType(this Part part, System.Func<PartInfoBase.Categorys, bool> predicate)
        {
            return UpGlobal.Bodys(part).Where(obj => { return predicate(obj.AskBodyType()); }).ToArray();
        }
        internal static  Body FindPartByType(this Part part, System.Func<PartInfoBase.Categorys, bool> predicate)
        {
            return UpGlobal.Bodys(part).FirstOrDefault(obj => { return predicate(obj.AskBodyType()); });
        }
        /// <summary>
        /// Performs the same write as NewSetAttribute and is used by the Group overload of
        /// SetBodyType.
        /// </summary>
        internal static void SetAttribute(this NXObject @object, string title, string value)
        {
            var arg = new NXObject.AttributeInformation();
            arg.Category = "OBRELIN";
            arg.Type = NXObject.AttributeType.String;
            arg.Title = title;
            arg.StringValue = value;
            @object?.SetUserAttribute(arg, Update.Option.Later);
        }
        internal static string GetAttribute(this NXObject @object, string title)
        {
            if (@object != null && @object.HasUserAttribute(title, NXObject.AttributeType.String, -1))
                return @object.GetStringUserAttribute(title, -1);
            return null;
        }

    }
}
