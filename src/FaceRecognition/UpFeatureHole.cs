/*
 * Turns one recognized cylindrical hole into a list of diameter steps. UpFeatureHole takes the
 * frame, depths and ordered components of an UpDetailDefineHole, and decides whether the hole is a
 * pocket by tracing rays through the body along its axis. When the hole is open only towards its
 * origin, it is turned round so depths are measured from the far side, and the components and the
 * hole's position are rewritten in place. AnalyticalHoleLevel splits the components into
 * UpHoleStep runs of one diameter; a hole that widens away from its origin is reversed, and any
 * later step wider than the one before marks it as bored. CompareTo orders holes by size.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MyNX.Numerics;
using NXOpen;

namespace OBRELIN.BOM.FaceRecognition
{
    internal class UpFeatureHole : IComparable
    {
        #region Properties

        internal UpHoleStep[] HoleSteps => _holeSteps.ToArray();

        internal Point3 Origin { get; set; }

        internal Matrix3 Matrix { get; set; }

        internal Face[] Faces { get; set; }

        internal Face StartFace { get; }

        internal Face EndFace { get; }

        internal double Diameter { get; set; }

        internal double TotalDepth { get; set; }

        internal double OnlyDepth { get; set; }

        internal bool IsPocket { get; set; }

        internal bool IsSpecialPocket { get; set; }

        /// <summary>
        /// Stays at the default point unless a ray hit sets it.
        /// </summary>
        internal Point3 SpecialPocketPluggingPoint { get; set; } = new Point3();

        internal bool IsBoring { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Replaced by each AnalyticalHoleLevel call; HoleSteps copies the list but not the steps.
        /// </summary>
        private List<UpHoleStep> _holeSteps;

        #endregion

        #region Constructor

        /// <summary>
        /// Diameter comes from the smallest radius, and TotalDepth from the absolute native depth,
        /// both rounded to four decimals. With no components the hole keeps no steps, no end faces
        /// and IsPocket false.
        /// </summary>
        internal UpFeatureHole(UpDetailDefineHole hole, Face[] faces) // 判断孔的方向
        {
            const int digits = 4;
            Origin = hole.Position.Origin;
            Matrix = hole.Position.Orientation;
            Faces = faces;
            Diameter = Math.Round(hole.SmallestRadius * 2, digits);
            TotalDepth = Math.Round(Math.Abs(hole.TotalDepth), digits);
            _holeSteps = new List<UpHoleStep>();
            var components = hole.Components.ToList();
            int count = components.Count;
            if (count <= 0)
            {
                return;
            }
            // StartFace and EndFace are set only when the first or last component is an open end;
            // otherwise they stay null.
            if (components[0].Type == UpHoleComponent.Types.OpenEnd) StartFace = components[0].Entity as Face;
            if (components[count - 1].Type == UpHoleComponent.Types.OpenEnd) EndFace = components[count - 1].Entity as Face;
            // A closed last component marks a pocket at once, and no rays are traced.
            IsPocket = components[count - 1].Type == UpHoleComponent.Types.ClosedEnd;
            if (!IsPocket)
            {
                var theBody = StartFace.GetBody();

                // Identity transform passed along with each ray.
                double[] mtx = new double[16] { 1, 0, 0, 0,
                   0, 1, 0, 0,
                   0, 0, 1, 0,
                   0, 0, 0, 1 };

                NXOpen.UF.UFModl.RayHitPointInfo[] retValue;
                var ufs = NXOpen.SessionEx.GetUFSession();
                // First ray runs from the origin against the Z axis. Any hit makes the hole a
                // special pocket, and the first hit point becomes the plugging point.
                ufs.Modl.TraceARay(1, new Tag[] { theBody.Tag }, Origin, (Matrix.ZAxis).Negated(), mtx, 0, out int numberHits, out retValue);
                IsPocket = numberHits > 0;
                if (!IsPocket)
                {
                    // Only when the first ray misses is a ray cast along Z. A hit there also makes
                    // a special pocket, and the hole is then turned round to start from the other
                    // end.
                    ufs.Modl.TraceARay(1, new Tag[] { theBody.Tag }, Origin, Matrix.ZAxis, mtx, 0, out int numberHits1, out retValue);
                    IsPocket = numberHits1 > 0;
                    if (IsPocket)
                    {
                        IsSpecialPocket = true;
                        SpecialPocketPluggingPoint = new Point3(retValue.First().hit_point);
                        // The min corner of the box of all hole faces, taken in the hole's frame,
                        // gives FirstDepth, the distance the origin moves along Z. The new matrix
                        // is built from X and the negated Y.
                        var bBox = new BoundingBox(Faces, new CSys(Origin,Matrix), true);
                        var mincorner = bBox.AskMinCorner();
                        double FirstDepth= mincorner.DistanceToPlane(Origin, Matrix.ZAxis);
                        Origin =Origin.Move(Matrix.ZAxis,FirstDepth);
                        Matrix = new Matrix3(Matrix.XAxis,Matrix.YAxis.Negated());

                        // Components are reversed, and each Depth is remeasured from the moved
                        // origin plane to its entity's box min corner. The reversed list, the new
                        // origin and orientation and a new TotalDepth are written back to the
                        // hole.
                        var reversed = hole.Components.ToList();
                        reversed.Reverse(); 
                        foreach (var item in reversed)
                        {
                            var displayobject = item.Entity as DisplayableObject;
                            var box = new BoundingBox(new DisplayableObject[] { displayobject }, new CSys(Origin, Matrix), true);
                            item.Depth = box.AskMinCorner().DistanceToPlane(Origin, Matrix.ZAxis);
                        }
                        hole.Components = reversed.ToArray();
                        components = reversed;
                        hole.Position.Origin = Origin;
                        hole.Position.Orientation = Matrix;
                        // Takes TotalDepth from the second-to-last reversed component, so this
                        // path needs at least two components.
                        hole.TotalDepth = hole.Components[hole.Components.Length -2].Depth;
                        TotalDepth = Math.Round(Math.Abs(hole.TotalDepth), digits);
                    }
                }
                else
                {
                    IsSpecialPocket = true;
                    SpecialPocketPluggingPoint = new Point3(retValue.First().hit_point);
                }
                if (IsSpecialPocket)
                {
                    // Pulls the step before the last back by a quarter of the gap between the
                    // hole's end and the plugging point, capped at 5. Example: a gap of 8 gives
                    // halfSpace 4 and distCtl 2; a gap of 40 gives 10, capped to 5.
                    double distCtl= 5;
                    var endPoint = Origin.Move(Matrix.ZAxis.Negated(), TotalDepth);
                    double halfSpace = endPoint.DistanceToPlane(SpecialPocketPluggingPoint, Matrix.ZAxis) / 2;
                    distCtl=halfSpace / 2< distCtl ? halfSpace / 2:distCtl;
                    hole.Components[hole.Components.Length - 2].Depth -= distCtl;
                }
            }
            // OnlyDepth is the depth of the last cylindrical component; the scan stops at index 1,
            // so index 0 is never checked.
            for (var i = components.Count - 1; i > 0; i--)
            {
                if (components[i].Type == UpHoleComponent.Types.Cylindrical)
                {
                    OnlyDepth = Math.Round(Math.Abs(components[i].Depth), digits);
                    break;
                }
            }
            // Reads hole.Components, which the reorientation above may have replaced.
            AnalyticalHoleLevel(hole.Components);
            var stepCount = _holeSteps.Count;
            // Pockets and holes with fewer than two steps are never reversed or marked as bored.
            if (IsPocket || stepCount < 2)
            {
                return;
            }
            // A first step narrower than the last means the hole widens away from its origin. The
            // origin then moves TotalDepth along -Z, Y and Z are negated, the step components are
            // reversed, and StartFace and EndFace swap.
            if (_holeSteps[0].Diameter < _holeSteps[stepCount - 1].Diameter)
            {
                Origin -= Matrix.ZAxis * TotalDepth;
                Matrix = new Matrix3(Matrix.XAxis, -Matrix.YAxis, -Matrix.ZAxis);
                var comps = _holeSteps.SelectMany(obj => obj.Components).Reverse().ToArray();
                // After reversal each depth takes the next component's value, offset by the total
                // depth, to be measured from the new origin; the last one gets TotalDepth.
                for (var i = 0; i < comps.Length - 1; i++)
                {
                    comps[i].Depth = TotalDepth + comps[i + 1].Depth;
                }
                comps[comps.Length - 1].Depth = TotalDepth;
                // The new depths were set on the shared component objects, so the hole's own
                // component list sees them too.
                AnalyticalHoleLevel(comps.ToArray());
                var face = StartFace;
                StartFace= EndFace;
                EndFace= face;
            }
            // Example: step diameters 10, 6, 8 are not reversed, since 10 is not below 8, but 6 <
            // 8 sets IsBoring.
            for (int i = 1; i < stepCount; i++)
            {
                if (_holeSteps[i-1].Diameter < _holeSteps[i].Diameter)
                {
                    IsBoring = true;
                    return;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Splits the components into steps. Each step starts at a cylindrical component and runs
        /// to an end, a zero-depth change, or another component followed by a cylinder. A step
        /// stores the first cylinder's diameter, the closing component's depth, the depth of the
        /// last cylinder at or before it, and its height as the depth gained since the previous
        /// step.
        /// </summary>
        private void AnalyticalHoleLevel(UpHoleComponent[] component)
        {
            _holeSteps = new List<UpHoleStep>();
            const int digits = 4;
            var components = component.ToList();
            int length = components.Count;
            int head = 0;
            int front = 0;
            // The first step's height counts from the first component's depth when that is an open
            // or closed end, otherwise from 0.
            var lastDepth = components.Count > 0
                ? components[0].Type == UpHoleComponent.Types.OpenEnd || components[0].Type == UpHoleComponent.Types.ClosedEnd ? components[0].Depth : 0
                : 0;
            do
            {
                // Each outer pass starts at the next cylindrical component from head; when none is
                // left, splitting ends.
                head = components.FindIndex(head, obj => obj.Type == UpHoleComponent.Types.Cylindrical);
                if (head < 0) break;
                // Data is read as a radius; further cylinders in the same run keep this first
                // diameter.
                var diameter = components[head].Data * 2;
                while (head < length)
                {
                    if (head < length - 1) head++;
                    // head is advanced before the read, but not past the last component, where the
                    // check on length - 1 ends the step.
                    var item = components[head];
                    // An open or closed end, or the last component, closes the step. An end
                    // component is left out of the step by stepping head back, and setting head to
                    // length stops the outer loop, so nothing after it is split.
                    if (item.Type == UpHoleComponent.Types.OpenEnd || item.Type == UpHoleComponent.Types.ClosedEnd || head == length - 1)
                    {
                        var height = Math.Abs(components[head].Depth - lastDepth);
                        var only = item.Depth;
                        // only keeps the closing component's depth when no cylinder is found
                        // scanning back to index 1; the two branches below use the same scan.
                        for (var i = head; i > 0; i--)
                        {
                            if (components[i].Type == UpHoleComponent.Types.Cylindrical)
                            {
                                only = components[i].Depth;
                                break;
                            }
                        }
                        if (item.Type == UpHoleComponent.Types.OpenEnd || item.Type == UpHoleComponent.Types.ClosedEnd) head--;
                        var count = head - front + 1;
                        var cs = new UpHoleComponent[count];
                        components.CopyTo(front, cs, 0, count);
                        _holeSteps.Add(new UpHoleStep(cs, diameter, item.Depth, only, height, digits));
                        lastDepth = components[head].Depth;
                        front = head + 1;
                        head = length;
                        break;
                    }
                    else if (item.Type == UpHoleComponent.Types.DecreasingZeroDepth || item.Type == UpHoleComponent.Types.IncreasingZeroDepth)
                    {
                        var count = head - front + 1;
                        var cs = new UpHoleComponent[count];
                        components.CopyTo(front, cs, 0, count);
                        var only = item.Depth;
                        for (var i = head; i > 0; i--)
                        {
                            if (components[i].Type == UpHoleComponent.Types.Cylindrical)
                            {
                                only = components[i].Depth;
                                break;
                            }
                        }
                        var height = Math.Abs(components[head].Depth - lastDepth);
                        _holeSteps.Add(new UpHoleStep(cs, diameter, item.Depth, only, height, digits));
                        lastDepth = components[head].Depth;
                        front = head + 1;
                        break;
                    }
                    else if (components[head].Type == UpHoleComponent.Types.Cylindrical)
                    {
                        while (head < length - 1 && components[head + 1].Type == UpHoleComponent.Types.Cylindrical) head++;
                    }
                    else if (head < length - 1 && components[head + 1].Type == UpHoleComponent.Types.Cylindrical)
                    {
                        // Any other component that is directly followed by a cylinder closes the
                        // step with itself included.
                        var count = head - front + 1;
                        var cs = new UpHoleComponent[count];
                        components.CopyTo(front, cs, 0, count);
                        var only = item.Depth;
                        for (var i = head; i > 0; i--)
                        {
                            if (components[i].Type == UpHoleComponent.Types.Cylindrical)
                            {
                                only = components[i].Depth;
                                break;
                            }
                        }
                        var height = Math.Abs(components[head].Depth - lastDepth);
                        _holeSteps.Add(new UpHoleStep(cs, diameter, item.Depth, only, height, digits));
                        lastDepth = components[head].Depth;
                        front = head + 1;
                        break;
                    }
                }
            } while (head < length);
        }

        /// <summary>
        /// A null hole is never coaxial; otherwise the two Z axes through their origins are
        /// compared with Axis3.Equals.
        /// </summary>
        internal bool IsCoaxial(UpFeatureHole other)
        {
            if (other == null) return false;
            var axis1 = new Axis3(Origin, Matrix.ZAxis);
            var axis2 = new Axis3(other.Origin, other.Matrix.ZAxis);
            return axis1.Equals(axis2);
        }
        #endregion

        #region IComparable
        /// <summary>
        /// Orders by Diameter, then non-pockets before pockets, then TotalDepth, then step count. A
        /// null or non-UpFeatureHole argument makes this hole compare greater.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as UpFeatureHole;
            if (other == null) return 1;
            var temp = Diameter.CompareTo(other.Diameter);
            if (temp != 0) return temp;
            temp = IsPocket.CompareTo(other.IsPocket);
            if (temp != 0) return temp;
            temp = TotalDepth.CompareTo(other.TotalDepth);
            if (temp != 0) return temp;
            return _holeSteps.Count.CompareTo(other._holeSteps.Count);
        }

        #endregion
    }

    /// <summary>
    /// One run of hole components sharing a diameter.
    /// </summary>
    internal class UpHoleStep
    {
        #region Properties

        internal UpHoleComponent[] Components { get; set; }

        internal double Diameter { get; set; }

        internal double Depth { get; set; }

        internal double OnlyDepth { get; set; }

        #region 转角孔

        internal double Height { get; set; }

        internal bool isBack { get; set; }

        internal double Depth2 { get; set; }

        internal double OnlyDepth2 { get; set; }

        internal double Height2 { get; set; }

        #endregion

        #endregion

        /// <summary>
        /// Diameter is rounded to digits places, and Depth, OnlyDepth and Height are stored as
        /// rounded absolute values.
        /// </summary>
        internal UpHoleStep(UpHoleComponent[] components, double diameter, double depth, double onlyDepth, double height, int digits = 4)
        {
            Components = components;
            Diameter = Math.Round(diameter, digits);
            Depth = Math.Round(Math.Abs(depth), digits);
            OnlyDepth = Math.Round(Math.Abs(onlyDepth), digits);
            Height = Math.Round(Math.Abs(height), digits);
        }

    }
}
