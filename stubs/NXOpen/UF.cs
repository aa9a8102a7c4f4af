// Stand-in for the NX host (NXOpen.UF): the UF calls act on the same objects as the NXOpen classes.
using System;
using System.Collections.Generic;
using System.Linq;
using NXOpen.Utilities;

namespace NXOpen.UF
{
    public static partial class UFConstants
    {
        public const int UF_group_type = 15;
        public const int UF_component_type = 63;
        public const int UF_solid_type = 70;
        public const int UF_solid_body_subtype = 0;
        public const int UF_solid_face_subtype = 2;
        public const int UF_solid_edge_subtype = 3;
        public const int UF_UI_SEL_FEATURE_SOLID_BODY = 36;
        public const int UF_CSYS_ROOT_COORDS = 1;
        public const int UF_CSYS_WORK_COORDS = 2;
    }

    public partial class UFSession
    {
        private static readonly UFSession theUFSession = new UFSession();

        public static UFSession GetUFSession() => theUFSession;

        public UFObj Obj { get; } = new UFObj();
        public UFUi Ui { get; } = new UFUi();
        public UFCsys Csys { get; } = new UFCsys();
        public UFModl Modl { get; } = new UFModl();
        public UFMtx3 Mtx3 { get; } = new UFMtx3();
        public UFGroup Group { get; } = new UFGroup();
    }

    public partial class UFObj
    {
        private static NXObject[] ObjectsOf(Tag part) => ((BasePart)NXObjectManager.Get(part)).Objects.ToArray();

        /// <summary>The next object of the part after <paramref name="obj"/> (the first after Tag.Null), or Tag.Null.</summary>
        public Tag CycleAll(Tag part, Tag obj)
        {
            var objects = ObjectsOf(part);
            int i = obj == Tag.Null ? 0 : Array.FindIndex(objects, o => o.Tag == obj) + 1;
            return i > 0 || obj == Tag.Null ? (i < objects.Length ? objects[i].Tag : Tag.Null) : Tag.Null;
        }

        public void CycleObjsInPart(Tag part, int type, ref Tag obj)
        {
            do obj = CycleAll(part, obj);
            while (obj != Tag.Null && NXObjectManager.Get(obj).UFType != type);
        }

        public void CycleTypedObjsInPart(Tag part, int type, ref Tag obj) => CycleObjsInPart(part, type, ref obj);

        public void AskTypeAndSubtype(Tag obj, out int type, out int subtype)
        {
            var o = NXObjectManager.Get(obj);
            type = o.UFType;
            subtype = o.UFSubtype;
        }

        public void AskTranslucency(Tag obj, out int translucency) => translucency = 0;
    }

    /// <summary>The listing window prints to standard output.</summary>
    public class UFUi
    {
        private bool open;

        public void IsListingWindowOpen(out bool response) => response = open;
        public void OpenListingWindow() => open = true;
        public void WriteListingWindow(string text) => Console.Write(text);

        /// <summary>A message box: printed to standard output.</summary>
        public void DisplayMessage(string message, int type) => Console.WriteLine(message);
    }

    public class UFCsys
    {
        /// <summary>The work part is the display part in the stand-in, so work and root coordinates coincide.</summary>
        public void MapPoint(int inputCsys, double[] point, int outputCsys, double[] result) => Array.Copy(point, result, 3);
    }

    public partial class UFModl
    {
        /// <summary>Type 22 plane (point, unit normal) or 16 cylinder (point on the axis, axis, radius, normal sense); box of its edges.</summary>
        public void AskFaceData(Tag face, out int type, double[] point, double[] dir, double[] box, out double radius, out double radData, out int normDir)
        {
            var f = (Face)NXObjectManager.Get(face);
            type = f.SolidFaceType == Face.FaceType.Planar ? 22 : f.SolidFaceType == Face.FaceType.Cylindrical ? 16 : 0;
            new[] { f.Origin.X, f.Origin.Y, f.Origin.Z }.CopyTo(point, 0);
            new[] { f.Direction.X, f.Direction.Y, f.Direction.Z }.CopyTo(dir, 0);
            for (int i = 0; i < 3; i++)
            {
                f.Extent(new Vector3d(i == 0 ? 1 : 0, i == 1 ? 1 : 0, i == 2 ? 1 : 0), out box[i], out box[i + 3]);
            }
            radius = radData = f.Radius;
            normDir = f.NormDir;
        }

        public void AskPointContainment(double[] point, Tag objTag, out int status) =>
            status = ((Face)NXObjectManager.Get(objTag)).Containment(new Point3d(point[0], point[1], point[2]));
    }

    public class UFMtx3
    {
        /// <summary>A row-major orientation whose third row is the unit Z direction; X is a perpendicular unit vector.</summary>
        public void InitializeZ(double[] zVec, double[] mtx)
        {
            var z = new Vector3d(zVec[0], zVec[1], zVec[2]).Unit();
            // X is taken perpendicular to Z, from whichever world axis lies least along Z.
            var seed = Math.Abs(z.X) < Math.Abs(z.Y) ? (Math.Abs(z.X) < Math.Abs(z.Z) ? new Vector3d(1, 0, 0) : new Vector3d(0, 0, 1))
                                                     : (Math.Abs(z.Y) < Math.Abs(z.Z) ? new Vector3d(0, 1, 0) : new Vector3d(0, 0, 1));
            var x = seed.Plus(z.Times(-seed.Dot(z))).Unit();
            var y = z.Cross(x);
            new[] { x.X, x.Y, x.Z, y.X, y.Y, y.Z, z.X, z.Y, z.Z }.CopyTo(mtx, 0);
        }

        /// <summary>The matrix M that turns a vector v (M·v, v a column) by the angle (radians, right-handed) about the axis.</summary>
        public void RotateAboutAxis(double[] axis, double angle, double[] mtx)
        {
            var a = new Vector3d(axis[0], axis[1], axis[2]).Unit();
            double c = Math.Cos(angle), s = Math.Sin(angle);
            double[] k = { a.X, a.Y, a.Z }, cross = { 0, -a.Z, a.Y, a.Z, 0, -a.X, -a.Y, a.X, 0 };
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    mtx[3 * i + j] = (i == j ? c : 0) + s * cross[3 * i + j] + (1 - c) * k[i] * k[j];
        }
    }

    public class UFGroup
    {
        private static Group GroupOf(Tag group) => (Group)NXObjectManager.Get(group);

        public void AskGroupData(Tag group, out Tag[] members, out int count)
        {
            members = GroupOf(group).Members.ToArray();
            count = members.Length;
        }

        public void AddMemberToGroup(Tag member, Tag group)
        {
            if (!GroupOf(group).Members.Contains(member)) GroupOf(group).Members.Add(member);
        }

        public void DelMemberFromGroup(Tag member, Tag group) => GroupOf(group).Members.Remove(member);
    }
}
