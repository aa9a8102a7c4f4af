// Stand-in for the NX host (NXOpen.dll): the work coordinate system, layers, datum planes and transforms made from
// them, undo marks (undo restores the part's objects as they were at the mark) and the update that deletes objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NXOpen
{
    public partial class Part
    {
        public WCS WCS { get; } = new WCS();
        public Layer.LayerManager Layers { get; } = new Layer.LayerManager();
        public PlaneCollection Planes => new PlaneCollection(this);
        public XformCollection Xforms => new XformCollection(this);
    }

    public class SmartObject : DisplayableObject
    {
        public enum UpdateOption { WithinModeling }

        public enum VisibilityOption { Invisible, Visible }

        internal SmartObject(BasePart owningPart) : base(owningPart) { }

        public void SetVisibility(VisibilityOption visibility) => IsBlanked = visibility == VisibilityOption.Invisible;
    }

    public class NXMatrix
    {
        internal NXMatrix(Matrix3x3 element) { Element = element; }

        public Matrix3x3 Element { get; }
    }

    public class CoordinateSystem : SmartObject
    {
        internal CoordinateSystem(BasePart owningPart, Point3d origin, Matrix3x3 orientation) : base(owningPart)
        {
            Origin = origin;
            Orientation = new NXMatrix(orientation);
        }

        public Point3d Origin { get; }
        public NXMatrix Orientation { get; }
    }

    public class CartesianCoordinateSystem : CoordinateSystem
    {
        internal CartesianCoordinateSystem(BasePart owningPart, Point3d origin, Matrix3x3 orientation) : base(owningPart, origin, orientation) { }
    }

    /// <summary>The work coordinate system, at the absolute one.</summary>
    public class WCS
    {
        public CartesianCoordinateSystem CoordinateSystem { get; } = new CartesianCoordinateSystem(null, new Point3d(), new Matrix3x3 { Xx = 1, Yy = 1, Zz = 1 });
    }

    public class PlaneTypes
    {
        public enum MethodType { Distance, Coincident, Center, TwoFaces }

        public enum AlternateType { One, Location1 }
    }

    /// <summary>A datum plane: a point and a unit normal, worked out by Evaluate from its method and faces.</summary>
    public class Plane : SmartObject
    {
        private PlaneTypes.MethodType method;
        private NXObject[] geometry = new NXObject[0];
        private bool flip;

        internal Plane(BasePart owningPart, Point3d origin, Vector3d normal) : base(owningPart)
        {
            Origin = origin;
            Normal = normal.Unit();
        }

        public Point3d Origin { get; private set; }
        public Vector3d Normal { get; private set; }

        public void SetMethod(PlaneTypes.MethodType method) => this.method = method;
        public void SetGeometry(NXObject[] geometry) => this.geometry = geometry.ToArray();
        public void SetFlip(bool flip) => this.flip = flip;
        /// <summary>The side an offset goes to; the stand-in's planes lie on their faces, with no offset.</summary>
        public void SetReverseSide(bool reverseSide) { }
        /// <summary>Which of several solutions; the stand-in's methods have one.</summary>
        public void SetAlternate(PlaneTypes.AlternateType alternate) { }

        /// <summary>
        /// Distance or Coincident: on the planar face. Center or TwoFaces: the plane between two planar faces, the
        /// points as far from the first as from the second (midway between parallel faces).
        /// </summary>
        public void Evaluate()
        {
            var faces = geometry.OfType<Face>().ToArray();
            if (faces.Length == 0 || faces.Any(f => f.SolidFaceType != Face.FaceType.Planar)) throw new NXException("The plane needs planar faces");
            Face a = faces[0], b = faces.Length > 1 && (method == PlaneTypes.MethodType.Center || method == PlaneTypes.MethodType.TwoFaces) ? faces[1] : null;
            Origin = a.Origin;
            Normal = a.Direction;
            if (b != null)
            {
                var m = a.Direction.Plus(b.Direction.Times(-1));
                var along = a.Origin.Minus(new Point3d()).Dot(a.Direction) - b.Origin.Minus(new Point3d()).Dot(b.Direction);
                if (m.Dot(m) < 1e-12) // the same normal: midway between the two planes
                {
                    Origin = a.Origin.Plus(a.Direction.Times(-along / 2));
                }
                else
                {
                    Normal = m.Unit();
                    // The point of the line through a's origin along the normal where m·p = along.
                    Origin = a.Origin.Plus(Normal.Times((along - m.Dot(a.Origin.Minus(new Point3d()))) / m.Dot(Normal)));
                }
            }
            if (flip) Normal = Normal.Times(-1);
        }
    }

    public class PlaneCollection
    {
        private readonly Part part;

        internal PlaneCollection(Part part) { this.part = part; }

        public Plane CreatePlane(Point3d origin, Vector3d normal, SmartObject.UpdateOption updateOption) => new Plane(part, origin, normal);
    }

    /// <summary>A transform: a frame with its origin and orientation.</summary>
    public class Xform : SmartObject
    {
        internal Xform(BasePart owningPart, Point3d origin, Matrix3x3 orientation) : base(owningPart)
        {
            Origin = origin;
            Orientation = orientation;
        }

        public Point3d Origin { get; }
        public Matrix3x3 Orientation { get; }
    }

    public class XformCollection
    {
        private readonly Part part;

        internal XformCollection(Part part) { this.part = part; }

        /// <summary>The frame of three planes: origin where they meet, X the first's normal, Y the second's made square to X.</summary>
        public Xform CreateXform(Plane plane1, Plane plane2, Plane plane3, SmartObject.UpdateOption updateOption, double scale)
        {
            Vector3d n1 = plane1.Normal, n2 = plane2.Normal, n3 = plane3.Normal;
            double det = n1.Dot(n2.Cross(n3));
            if (Math.Abs(det) < 1e-9) throw new NXException("The planes do not meet in a point");
            Func<Plane, double> d = p => p.Origin.Minus(new Point3d()).Dot(p.Normal);
            var origin = new Point3d().Plus(n2.Cross(n3).Times(d(plane1)).Plus(n3.Cross(n1).Times(d(plane2))).Plus(n1.Cross(n2).Times(d(plane3))).Times(1 / det));
            var y = n2.Plus(n1.Times(-n2.Dot(n1))).Unit();
            var z = n1.Cross(y);
            return new Xform(part, origin, new Matrix3x3 { Xx = n1.X, Xy = n1.Y, Xz = n1.Z, Yx = y.X, Yy = y.Y, Yz = y.Z, Zx = z.X, Zy = z.Y, Zz = z.Z });
        }
    }

    public partial class DisplayableObject
    {
        /// <summary>The object an occurrence is of: the stand-in's objects are their own, a component's is its part.</summary>
        public NXObject Prototype => PrototypeObject;

        internal virtual NXObject PrototypeObject => this;

        public bool IsBlanked { get; internal set; }

        public enum ObjectFont { Solid, DottedDashed }

        public ObjectFont LineFont { get; set; } = ObjectFont.Solid;
    }

    public partial class Session
    {
        public enum MarkVisibility { Invisible, Visible }

        public struct UndoMarkId
        {
            internal int Index;
        }

        /// <summary>The work part's objects at each mark.</summary>
        private readonly List<(BasePart Part, NXObject[] Objects)> marks = new List<(BasePart, NXObject[])>();

        public Update UpdateManager { get; } = new Update();

        public UndoMarkId SetUndoMark(MarkVisibility markVisibility, string name)
        {
            marks.Add((Parts.Work, Parts.Work.Objects.ToArray()));
            return new UndoMarkId { Index = marks.Count - 1 };
        }

        /// <summary>Puts back the part's objects as they were at the mark (what was made since goes; attributes stay).</summary>
        public void UndoToMark(UndoMarkId markId, string markName)
        {
            var mark = marks[markId.Index];
            mark.Part.Objects.Clear();
            mark.Part.Objects.AddRange(mark.Objects);
        }
    }

    public partial class Update
    {
        private readonly List<TaggedObject> deleteList = new List<TaggedObject>();

        internal Update() { }

        /// <summary>The stand-in's updates make no errors to clear.</summary>
        public void ClearErrorList() { }

        public void AddToDeleteList(TaggedObject obj) => deleteList.Add(obj);

        public void AddToDeleteList(TaggedObject[] objs) => deleteList.AddRange(objs);

        /// <summary>Deletes the listed objects, then raises the user-defined objects' link updates; no errors.</summary>
        public int DoUpdate(Session.UndoMarkId undoMark)
        {
            foreach (var obj in deleteList.OfType<NXObject>()) obj.OwningPart?.Objects.Remove(obj);
            deleteList.Clear();
            Session.GetSession().UserDefinedClassManager.Update(Session.GetSession().Parts.Work);
            return 0;
        }
    }
}

namespace NXOpen.Assemblies
{
    public partial class Component
    {
        internal override NXObject PrototypeObject => Prototype;
    }
}

namespace NXOpen
{
    public static partial class Layer
    {
        public enum State { WorkLayer, Selectable, Hidden }

        /// <summary>The part's layers: the work layer, and every other layer selectable unless SetStates set it otherwise.</summary>
        public partial class LayerManager
        {
            internal LayerManager() { }

            public State GetState(int layer)
            {
                UF.UFSession.GetUFSession().Layer.AskWorkLayer(out int work);
                return layer == work ? State.WorkLayer : states.TryGetValue(layer, out var state) ? state : State.Selectable;
            }
        }
    }
}
