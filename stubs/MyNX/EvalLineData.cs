// Replacement of the MyNX helper library: a straight edge evaluated as a line (its unit direction and length).
using MyNX.Numerics;

namespace NXOpen
{
    public class EvalLineData<T>
    {
        public Vector3 UnitVector { get; internal set; }
        public double Length { get; internal set; }
    }

    public static partial class EdgeEx
    {
        /// <summary>The line from the edge's first vertex to its second.</summary>
        public static EvalLineData<Edge> AskEvalLineData(this Edge edge)
        {
            edge.GetVertices(out Point3d start, out Point3d end);
            var line = new Point3(end.X, end.Y, end.Z) - new Point3(start.X, start.Y, start.Z);
            return new EvalLineData<Edge> { UnitVector = line.Unitize(), Length = line.Magnitude };
        }
    }
}
