/*
 * Shared extension helpers for an NX session. They cover lenient string-to-number parsing, listing
 * solid bodies or other displayable objects in a part through UF object cycling, and collecting
 * the body occurrences a component shows through its reference set. Other helpers search a
 * component tree by attribute, flatten and edit NX groups, do small point and vector math and
 * rounding, load a translation table lazily from a config file, and build a coordinate system from
 * a Z direction. Most helpers fetch the UF session on each call, and the translation dictionary is
 * the only cached value.
 */
　using MyNX;
using MyNX.Numerics;
using NXOpen;
using NXOpen.Assemblies;
using NXOpen.UF;
using NXOpen.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NXOpen.Drawings;
using NXOpen.Annotations;
using OBRELIN.BOM.ProjectManagement;
using Group = NXOpen.Group;


/// <summary>
/// 全局类
/// </summary>
namespace OBRELIN.BOM
{
    internal static class UpGlobal
    {
        #region  常用的拓展方法

        /// <summary>
        /// 转化为int
        /// </summary>
        /// <param name="value"></param>
        internal static int ToInt(this string value)
        {
            int result;
            // Unparsable or null input yields 0, so a failed parse cannot be told apart from a
            // real zero.
            if (int.TryParse(value, out result))
            {
                return result;
            }
            return 0;
        }
        /// <summary>
        /// 转化成double
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static double ToDouble(this string value)
        {
            double result;
            // double.TryParse uses the current culture, so the accepted decimal separator depends
            // on it; failure gives 0.0.
            if (double.TryParse(value, out result))
            {
                return result;
            }
            return 0.0;

        }

        /// <summary>
        /// 获取零件当中的实体
        /// </summary>
        /// <param name="part">当前零件</param>
        /// <returns></returns>
        internal static Body[] Bodys(this Part part)
        {
            List<Tag> tagList = new List<Tag>();
            var theUfSession = NXOpen.SessionEx.GetUFSession();
            NXOpen.Tag partTag = part.Tag;
            NXOpen.Tag j = NXOpen.Tag.Null;
            // This call primes the cursor with the first solid-type object, each later call with
            // the same tag advances it, and Tag.Null ends the walk. The subtype check keeps only
            // bodies out of everything that shares the solid type.
            theUfSession.Obj.CycleObjsInPart(partTag, NXOpen.UF.UFConstants.UF_solid_type, ref j);
            int type; int subtype;
            while (j != NXOpen.Tag.Null)
            {
                theUfSession.Obj.AskTypeAndSubtype(j, out type, out subtype);
                if (subtype == UFConstants.UF_solid_body_subtype)
                {
                    tagList.Add(j);
                }
                theUfSession.Obj.CycleObjsInPart(partTag, NXOpen.UF.UFConstants.UF_solid_type, ref j);
            }
            if (!tagList.Any())
            {
                return new Body[0];
            }
            return tagList.Select(obj => (Body)NXObjectManager.Get(obj)).ToArray();
        }
        /// <summary>
        /// 获取part中非实体的Tag
        /// </summary>
        /// <param name="part">指定的部件</param>
        /// <returns></returns>
        internal static DisplayableObject[] NotBodys(this Part part)
        {
            List<Tag> tagList = new List<Tag>();
            var theUfSession = NXOpen.SessionEx.GetUFSession();
            NXOpen.Tag partTag = part.Tag;
            NXOpen.Tag j = NXOpen.Tag.Null;
            j = theUfSession.Obj.CycleAll(partTag, j);
            int type; int subtype;
            while (j != NXOpen.Tag.Null)
            {
                theUfSession.Obj.AskTypeAndSubtype(j, out type, out subtype);
                // Keeps objects whose type code is strictly between 1 and 10 or equal to 205.
                // After lookup, anything that is not a DisplayableObject is dropped.
                if ((type > 1 && type < 10) || type == 205)
                {
                    tagList.Add(j);
                }
                j = theUfSession.Obj.CycleAll(partTag, j);
            }
            if (!tagList.Any())
            {
                return new DisplayableObject[0];
            }
            return tagList.Select(obj => NXObjectManager.Get(obj)).OfType<DisplayableObject>().ToArray();
        }
        /// <summary>
        /// 获取指定种类的Body
        /// </summary>
        /// <param name="part"></param>
        /// <param name="bodyType"></param>
        /// <returns></returns>
        internal static Body[] BodysOfType(this Part part, PartInfoBase.Categorys bodyType)
        {
            return part.Bodys().Where(obj => obj.AskBodyType() == bodyType).ToArray();
        }
        /// <summary>
        /// 按照Body的类型获取Body
        /// </summary>
        /// <param name="part"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        internal static Body[] BodysOfType(this Part part, Func<PartInfoBase.Categorys, bool> predicate = default(Func<PartInfoBase.Categorys, bool>))
        {
            // A null predicate, the default, lets every body through, so BodysOfType() with no
            // argument returns every solid body of the part.
            return part.Bodys().Where(obj => predicate == default(Func<PartInfoBase.Categorys, bool>) ? true : predicate(obj.AskBodyType())).ToArray();
        }

        /// <summary>
        /// 显示信息栏
        /// </summary>
        /// <param name="inf">打印字符串</param>
        internal static void WriteInformationWindow(string inf)
        {
            var ufsess = NXOpen.SessionEx.GetUFSession();
            bool open;
            ufsess.Ui.IsListingWindowOpen(out open);
            // The listing window is opened only when it is closed, so repeated calls append to the
            // same window, each message on its own line.
            if (!open)
            {
                ufsess.Ui.OpenListingWindow();
            }
            ufsess.Ui.WriteListingWindow(inf + "\n");
        }

        /// <summary>
        /// 获取组件对应的实体
        /// </summary>
        /// <param name="component"></param>
        /// <param name="displayableComponent"></param>
        /// <returns></returns>
        internal static Body[] GetRefsetBody(Component component, Component displayableComponent = null)
        {
            var compPart = component.Prototype as Part;
            if (compPart == null) return new Body[0];

            // Occurrences are resolved under the top component passed in, and the recursive calls
            // pass it down, so nested components keep the caller's context.
            displayableComponent = displayableComponent ?? component;

            Tag lws = Tag.Null;
            List<Tag> ret = new List<Tag>();
            string refs = component.ReferenceSet;
            // The reference set name decides the source. "None" contributes nothing, "Entire Part"
            // takes every solid body plus all children, and any other name takes the direct
            // members of the matching reference set.
            if (!refs.Equals("None"))
            {
                if (refs.Equals("Entire Part"))
                {
                    var theUFSession = SessionEx.GetUFSession();
                    // Bodies are cycled in the component's owning part, not in its prototype, and
                    // each one is turned into occurrences through GetOccOfComponent.
                    var partTag = component.OwningPart.Tag;
                    var lw = Tag.Null;
                    theUFSession.Obj.CycleTypedObjsInPart(partTag, UFConstants.UF_solid_type, ref lw);
                    int type; int subtype;
                    while (lw != NXOpen.Tag.Null)
                    {
                        theUFSession.Obj.AskTypeAndSubtype(lw, out type, out subtype);
                        if (subtype == UFConstants.UF_solid_body_subtype)
                        {
                            foreach (var body in GetOccOfComponent(NXObjectManager.Get(lw) as Body, displayableComponent))
                            {
                                ret.Add(body.Tag);
                            }
                        }
                        theUFSession.Obj.CycleTypedObjsInPart(partTag, UFConstants.UF_solid_type, ref lw);
                    }
                    // Every child is visited with its own reference set, so a child set to "None"
                    // adds nothing.
                    foreach (Component child in component.GetChildren())
                    {
                        foreach (var body in GetRefsetBody(child, displayableComponent))
                        {
                            ret.Add(body.Tag);

                        }
                    }
                }
                else
                {
                    var refSet = compPart.GetAllReferenceSets();
                    foreach (var set in refSet)
                    {
                        // Only the first reference set with a matching name is read. Member bodies
                        // become occurrences, member components are expanded recursively, and
                        // other kinds of member are ignored.
                        if (refs.Equals(set.Name))
                        {
                            foreach (var obj in set.AskAllDirectMembers())
                            {
                                if (obj is Body)
                                {
                                    foreach (var body in GetOccOfComponent(obj as Body, displayableComponent))
                                    {
                                        ret.Add(body.Tag);
                                    }
                                }
                                else if (obj is Component)
                                {
                                    foreach (var body in GetRefsetBody(obj as Component, displayableComponent))
                                    {
                                        ret.Add(body.Tag);
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
            // Duplicates reached by several routes are removed by tag. Tags whose object does not
            // come back as a Body are dropped by OfType.
            ret = ret.Distinct().ToList();
            return ret.ConvertAll(obj => NXObjectManager.Get(obj) as Body)?.OfType<Body>()?.ToArray();

        }
        internal static Body[] GetOccOfComponent(this Body body, Component component)
        {
            if (component == null) return new Body[0];
            var compPart = component.Prototype as Part;
            if (compPart == null || body == null) return new Body[0];

            // The prototype body is used so that the match against compPart.Bodies compares
            // prototype with prototype even when an occurrence is passed in.
            Body bodyProto = (body.IsOccurrence ? body.Prototype : body) as Body;

            foreach (var bodyItem in compPart.Bodies)
            {
                // A body owned directly by this component's part yields at most one occurrence and
                // ends the search. Otherwise every child subtree is searched and all matches are
                // collected.
                if (bodyItem == bodyProto)
                {
                    var occBody = component.FindOccurrence(bodyItem) as Body;
                    return occBody != null ? new[] { occBody } : new Body[0];
                }
            }

            List<Body> bodyList = new List<Body>();
            foreach (Component child in component.GetChildren())
            {
                foreach (var item in GetOccOfComponent(body, child))
                {
                    bodyList.Add(item);
                }
            }

            return bodyList.ToArray() ?? new Body[0];
        }
        /// <summary>
        /// 根据组件树上的组件属性值查找子部件的属性值
        /// </summary>
        /// <param name="toopComponent"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static Part FindPartOfAttributes(this Component toopComponent, string name, string value)
        {

            if (toopComponent == null || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value)) return null;
            string stringOfCompName = "";
            try
            {
                // A failing attribute read is swallowed and leaves the empty string, which cannot
                // match because value is non-empty.
                stringOfCompName = toopComponent.GetStringUserAttribute(name, -1);
            }
            catch (System.Exception ex)
            {
                ex.Data.Clear();
            }
            if (stringOfCompName == value)
            {
                return toopComponent.Prototype as Part;
            }

            // The search is depth-first and pre-order, and the first hit in child order wins. A
            // match whose prototype is not a Part yields null: at the top that ends the search,
            // and below it the remaining siblings are tried.
            foreach (Component chileComp in toopComponent.GetChildren())
            {
                Part partItem = FindPartOfAttributes(chileComp, name, value);
                if (partItem != null) return partItem;
            }
            return null;
        }

        /// <summary>
        /// 视图更新实体
        /// </summary>
        /// <param name="displayableObjects"></param>
        internal static void RedisplayObjects(this DisplayableObject[] displayableObjects)
        {
            // A null array is simply ignored.
            if (displayableObjects == null) return;
            foreach (DisplayableObject item in displayableObjects)
            {
                item.RedisplayObject();
            }
        }
        /// <summary>
        /// 获取实体的透明度
        /// </summary>
        /// <param name="displayableObject"></param>
        /// <returns></returns>
        internal static int Transparency(this DisplayableObject displayableObject)
        {
            var theUFSession = NXOpen.SessionEx.GetUFSession();
            int translucency;
            theUFSession.Obj.AskTranslucency(displayableObject.Tag, out translucency);
            return translucency;
        }

        internal static Group[] Groups(this Part part)
        {
            var theUfSession = NXOpen.SessionEx.GetUFSession();
            NXOpen.Tag j = NXOpen.Tag.Null;
            // Walks only the part's group-type objects with the same cursor pattern as Bodys,
            // keeping them in the order the cycle returns them.
            theUfSession.Obj.CycleTypedObjsInPart(part.Tag, UFConstants.UF_group_type, ref j);
            var list = new List<Group>();
            while (j != NXOpen.Tag.Null)
            {
                list.Add(NXObjectManager.Get(j) as Group);
                theUfSession.Obj.CycleTypedObjsInPart(part.Tag, UFConstants.UF_group_type, ref j);
            }
            return list.ToArray();
        }

        internal static Body[] Bodys(this Group group)
        {
            // Bodys, Curves and AskDisplayableObjects each filter the flattened member list, so
            // objects inside nested groups are included.
            var ret = group.AskPosterityObjects();
            return ret.OfType<Body>().ToArray();
        }

        internal static Curve[] Curves(this Group group)
        {
            var ret = group.AskPosterityObjects();
            return ret.OfType<Curve>().ToArray();
        }
        internal static DisplayableObject[] AskDisplayableObjects(this Group group)
        {
            var ret = group.AskPosterityObjects();
            return ret.OfType<DisplayableObject>().ToArray();
        }

        /// <summary>
        /// 获取NXObject
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        internal static NXObject[] AskPosterityObjects(this Group group)
        {
            Tag[] objs;
            int count;
            SessionEx.GetUFSession().Group.AskGroupData(group.Tag, out objs, out count);

            var members = objs?.ToList().ConvertAll(NXObjectManager.Get).ToArray();

            // Members are split into non-group objects and subgroups. Subgroups are flattened
            // recursively, and the group objects themselves are left out of the result.
            var nonGroups = members?.Where(obj => !(obj is Group)).OfType<NXObject>()?.ToArray();
            var subGroupObjects = members?.OfType<Group>()?.SelectMany(obj => obj.AskPosterityObjects())?.ToArray();
            // A null member list yields an empty array. Otherwise Union merges the subgroup
            // results with the direct members, listing subgroup contents first and dropping
            // objects reached more than once.
            if (nonGroups == null) return new NXObject[0];
            return subGroupObjects?.Union(nonGroups)?.ToArray();
        }
        internal static void Add(this Group group, DisplayableObject obj)
        {
            var theUfSession = NXOpen.SessionEx.GetUFSession();
            try
            {
                Func<Group, IEnumerable<Group>> groups = null;
                // groups lists every subgroup at any depth below g, with a subgroup's own nested
                // groups before the subgroup itself. The variable is declared null first so that
                // the lambda can call itself.
                groups = g => { theUfSession.Group.AskGroupData(g.Tag, out Tag[] members, out _); return members?.Select(NXObjectManager.Get).OfType<Group>().SelectMany(s => groups(s).Concat(new[] { s })) ?? new Group[0]; };
                // A group already nested anywhere below this group is not added again. Non-group
                // objects go straight to the UF call.
                if (obj is Group && groups(group).Contains(obj)) return;
                theUfSession.Group.AddMemberToGroup(obj.Tag, group.Tag);
            }
            catch (System.Exception ex)
            {
                // A failure is written to the listing window with a note asking to clean up
                // surplus groups, and it is not rethrown.
                UpGlobal.WriteInformationWindow(ex.ToString() + "  请清理多余的组！");
                ex.Data.Clear();
            }
        }

        internal static void AddRange(this Group group, IEnumerable<DisplayableObject> objs)
        {
            var theUfSession = NXOpen.SessionEx.GetUFSession();
            foreach (var obj in objs)
            {
                // Each object goes through Add, so a failing object is reported and the remaining
                // ones are still added.
                group.Add(obj);
            }
        }
        internal static void Remove(this Group group, DisplayableObject obj)
        {
            var theUfSession = NXOpen.SessionEx.GetUFSession();
            // Unlike Add, this call has no guard and no catch, so UF errors reach the caller.
            theUfSession.Group.DelMemberFromGroup(obj.Tag, group.Tag);
        }

        /// <summary>
        /// 获取Edge两端的顶点
        /// </summary>
        /// <param name="edge"></param>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        internal static void GetVertices(this Edge edge, out Point3 startPoint, out Point3 endPoint)
        {
            Point3d point1;
            Point3d point2;
            edge.GetVertices(out point1, out point2);
            // The NX Point3d vertices are converted to Point3 through the explicit cast.
            startPoint = (Point3)point1;
            endPoint = (Point3)point2;
        }
        /// <summary>
        /// 获取Line3的起始点
        /// </summary>
        /// <param name="edge"></param>
        /// <returns></returns>
        internal static Vector3 LineVector(this Edge edge)
        {
            if (edge.SolidEdgeType != Edge.EdgeType.Linear)
                return null;
            Point3 a; Point3 b;
            // This resolves to the Point3 overload above. For a linear edge the resulting vector's
            // length equals the edge length.
            edge.GetVertices(out a, out b);
            return new Vector3(a, b);
        }
        internal static double PointDistance(this Point3 point3, Point3 point)
        {
            return (point3 - point).Magnitude;
        }
        internal static double DistanceToPlane(this Point3 point, Point3 pointOnPlane, Vector3 planeNormal)
        {
            Vector3 pointToPlane = point.Sub(pointOnPlane);
            var dirUnitised = planeNormal.Unitize();
            // Returns a signed distance. The normal is unitized, so its length does not matter,
            // and points on the normal's side come out positive: (0,0,5) with plane point (0,0,0)
            // and normal (0,0,2) gives 5.
            return pointToPlane.Dot(dirUnitised);
        }
        internal static Point3 CenterPoint(this Point3 point1, Point3 point2)
        {
            return new Point3((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2, (point1.Z + point2.Z) / 2);
        }
        internal static Point3d CenterPoint(this Point3d point1, Point3d point2)
        {
            return new Point3d((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2, (point1.Z + point2.Z) / 2);
        }

        internal static Vector3d Sub(this Point3 left, Point3 right)
        {
            // Gives the vector from right to left as an NX Vector3d.
            return new Vector3d(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        /// <summary>
        /// 取tol的倍数向上取整,防止相同角度参数生成不同的表格
        /// </summary>
        /// <param name="d"></param>
        /// <param name="tol"></param>
        /// <returns></returns>
        internal static double RoundingMax(this double d, double tol)
        {
            // Adding tol - 0.0005 and then cutting back to a multiple rounds positive values up,
            // but a value within 0.0005 above a multiple stays on it. With tol 1, 2.3 becomes 3,
            // 2.0004 stays 2 and 2.0006 becomes 3; with tol 5, 12 becomes 15.
            d += tol - 0.0005;
            return d - d % tol;
        }
        #endregion

        /// <summary>
        /// This is the cache behind Translate. It stays null until the first read, and setting it
        /// back to null makes the next read load the file again.
        /// </summary>
        internal static Dictionary<string, string> _translate;
        /// <summary>
        /// 智能字典
        /// </summary>
        internal static Dictionary<string, string> Translate => _translate ?? (_translate = GetDictionary());

        /// <summary>
        /// 获取字典
        /// </summary>
        /// <returns></returns>
        static Dictionary<string, string> GetDictionary()
        {
            var dic = new Dictionary<string, string>();
            // A missing file gives an empty dictionary, and because that result is cached, a file
            // added later is not read until _translate is reset.
            var directory = SessionEx.AskUserPath("Config", "Dictionary.txt");
            if (File.Exists(directory))
            {
                using (var reader = new StreamReader(directory))
                while (!reader.EndOfStream)
                {
                    var content = reader.ReadLine();
                    // Each line must look like 'key' = 'value', and lines that do not match are
                    // skipped. Both groups are greedy, so on a line with extra quote pairs the key
                    // takes the widest span that still fits.
                    var pattern = @"'(?<s1>[\w\W]+)'\s*=\s*'(?<s2>[\w\W]+)'";
                    var regex = new Regex(pattern);
                    if (content != null && regex.IsMatch(content))
                    {
                        var match = regex.Match(content);
                        // Dictionary.Add throws on a repeated key, and nothing catches it here, so
                        // the exception escapes from the first Translate read.
                        dic.Add(match.Groups["s1"].Value, match.Groups["s2"].Value);
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// 通过一个方向矢量、原点来创建坐标系(0,0,0)
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        internal static CSys InitializeZ(this Vector3 direction, Point3 origin)
        {
            // A zero direction cannot define an axis, so a default CSys is returned and origin is
            // ignored.
            if (direction.IsZero())
            {
                return new CSys();
            }
            var data = new double[9];
            // Mtx3.InitializeZ fills a 3×3 orthonormal matrix whose Z axis points along direction
            // and picks X and Y itself. The CSys is then placed at origin.
            NXOpen.SessionEx.GetUFSession().Mtx3.InitializeZ((double[])direction, data);
            return new CSys(origin, new Matrix3(data));
        }
    }
}
