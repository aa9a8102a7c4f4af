// Replacement of the MyNX helper library (MyNX.Numerics): an axis, a line through a point along a direction.
namespace MyNX.Numerics
{
    public class Axis3
    {
        public Axis3(Point3 position, Vector3 axis)
        {
            Position = position;
            Axis = axis;
        }

        public Point3 Position { get; }
        public Vector3 Axis { get; }

        /// <summary>Equal when on one line (within 0.01), whichever way along it.</summary>
        public override bool Equals(object obj) =>
            obj is Axis3 other && Axis.IsParallel(other.Axis) && (other.Position - Position).Cross(Axis.Unitize()).Magnitude < 0.01;

        /// <summary>Axes on one line may pass through any points, so only the line's direction could key them; none is used.</summary>
        public override int GetHashCode() => 0;

        /// <summary>On one line, as Equals has it.</summary>
        public static bool operator ==(Axis3 a, Axis3 b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Axis3 a, Axis3 b) => !(a == b);
    }
}
