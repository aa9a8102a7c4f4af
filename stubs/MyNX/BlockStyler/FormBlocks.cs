// Replacement of the MyNX helper library: more *Ex blocks (numbers, toggles, buttons, orientation and CSYS), the
// double-and-dimension pair a [ComboBlockAttribute] field binds, and the maker of the blocks that an old-style form
// finds by id in a dialog it created itself (UI.CreateDialog, then TopBlock.FindBlock).
using System;
using System.Globalization;
using System.Linq;
using MyNX.Numerics;

namespace NXOpen.BlockStyler
{
    /// <summary>A field bound to several blocks of the dialog at once.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ComboBlockAttribute : Attribute
    {
        public ComboBlockAttribute(string[] blockNames) { BlockNames = blockNames; }

        public string[] BlockNames { get; }
    }

    /// <summary>A block holding one number, typed with a '.' decimal point.</summary>
    public abstract class NumberBlock : UIBlock
    {
        protected abstract double Number { get; set; }

        protected internal override string ValueText
        {
            get => Number.ToString(CultureInfo.InvariantCulture);
            set => Number = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : throw new ArgumentException($"'{value}' is no number for {Name}");
        }
    }

    public class DoubleEx : NumberBlock
    {
        public double Value { get; set; }
        protected override double Number { get => Value; set => Value = value; }
    }

    public class ExpressionEx : NumberBlock
    {
        public double Value { get; set; }
        protected override double Number { get => Value; set => Value = value; }
    }

    public class IntegerEx : NumberBlock
    {
        public int Value { get; set; }
        protected override double Number { get => Value; set => Value = value == Math.Floor(value) ? (int)value : throw new ArgumentException($"'{value}' is no whole number for {Name}"); }
    }

    /// <summary>A linear dimension: its value and the handle's place and direction.</summary>
    public class LinearDimensionEx : NumberBlock
    {
        public double Value { get; set; }
        public Point3d HandleOrigin { get; set; }
        public Vector3d HandleOrientation { get; set; }
        protected override double Number { get => Value; set => Value = value; }
    }

    public class ToggleEx : UIBlock
    {
        public bool Value { get; set; }

        protected internal override string ValueText
        {
            get => Value ? "true" : "false";
            set => Value = bool.TryParse(value, out var b) ? b : throw new ArgumentException($"'{value}' is neither true nor false for {Name}");
        }
    }

    public class ButtonEx : UIBlock
    {
        public string Bitmap { get; set; }
        public string Tooltip { get; set; }
    }

    /// <summary>The orientation manipulator: an origin and an orientation, typed as "x,y,z" or "x,y,z,Xx,Xy,Xz,Yx,Yy,Yz".</summary>
    public class SpecifyOrientationEx : UIBlock
    {
        public bool IsOriginSpecified { get; set; }
        public Point3d Origin { get; set; }
        /// <summary>The NX block this one wraps: in the stand-in, itself.</summary>
        public UIBlock ower => this;
        public Matrix3x3 Matrix { get; set; } = new Matrix3x3 { Xx = 1, Yy = 1, Zz = 1 };

        public Vector3d XAxis
        {
            get => new Vector3d(Matrix.Xx, Matrix.Xy, Matrix.Xz);
            set => Matrix = new Matrix3(value, YAxis);
        }

        public Vector3d YAxis
        {
            get => new Vector3d(Matrix.Yx, Matrix.Yy, Matrix.Yz);
            set => Matrix = new Matrix3(XAxis, value);
        }

        protected internal override string ValueText
        {
            get => string.Join(",", new[] { Origin.X, Origin.Y, Origin.Z, Matrix.Xx, Matrix.Xy, Matrix.Xz, Matrix.Yx, Matrix.Yy, Matrix.Yz }.Select(d => Math.Round(d, 6).ToString(CultureInfo.InvariantCulture)));
            set
            {
                var n = value.Split(',').Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
                if ((n.Length != 3 && n.Length != 9) || n.Any(double.IsNaN)) throw new ArgumentException($"{Name} takes x,y,z or x,y,z,Xx,Xy,Xz,Yx,Yy,Yz");
                Origin = new Point3d(n[0], n[1], n[2]);
                if (n.Length == 9) Matrix = new Matrix3(new Vector3(n[3], n[4], n[5]).Unitize(), new Vector3(n[6], n[7], n[8]).Unitize());
            }
        }
    }

    /// <summary>The CSYS block: it picks coordinate systems by name, as a selection does.</summary>
    public class SpecifyCsysEx : SelectionEx
    {
    }

    /// <summary>A number typed in its double block or dragged on its dimension's handle; DoUpdate brings the other into line.</summary>
    public class DoubleDimensionBlock
    {
        private readonly DoubleEx number;
        private readonly LinearDimensionEx dimension;

        internal DoubleDimensionBlock(DoubleEx number, LinearDimensionEx dimension)
        {
            this.number = number;
            this.dimension = dimension;
        }

        public double Value
        {
            get => number.Value;
            set => number.Value = dimension.Value = value;
        }

        public bool Enable
        {
            get => number.Enable;
            set => number.Enable = dimension.Enable = value;
        }

        public Vector3 HandleOrientation { set => dimension.HandleOrientation = (Vector3d)value; }
        public Point3 HandleOrigin { set => dimension.HandleOrigin = value; }

        public void DoUpdate(UIBlock block)
        {
            if (block == dimension) number.Value = dimension.Value;
            else dimension.Value = number.Value;
        }

        /// <summary>The pair is the block that changed when either of its two blocks did.</summary>
        public static bool operator ==(UIBlock block, DoubleDimensionBlock pair) => pair is null ? block is null : block == pair.number || block == pair.dimension;
        public static bool operator !=(UIBlock block, DoubleDimensionBlock pair) => !(block == pair);

        public override bool Equals(object obj) => ReferenceEquals(this, obj);
        public override int GetHashCode() => number.GetHashCode();
    }

    /// <summary>The blocks of an old-style form, made by the kind its block id names.</summary>
    internal static class BlockKinds
    {
        internal static UIBlock New(string kind)
        {
            switch (kind)
            {
                case "manip": return new SpecifyOrientationEx();
                case "button": return new ButtonEx();
                case "coord_system": return new SpecifyCsysEx();
                case "selection": return new SelectionEx();
                default: return null;
            }
        }
    }
}
