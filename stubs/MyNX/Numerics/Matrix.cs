// Replacement of the MyNX helper library (MyNX.Numerics): a general matrix, as far as a point goes into one.
namespace MyNX.Numerics
{
    /// <summary>A matrix, kept row by row.</summary>
    public class Matrix
    {
        private readonly double[] data;

        private Matrix(double[] data) { this.data = data; }

        /// <summary>A point as a one-row matrix.</summary>
        public static explicit operator Matrix(Point3 point) => new Matrix(point.GetData());
        /// <summary>A vector as a one-row matrix.</summary>
        public static explicit operator Matrix(Vector3 vector) => new Matrix(vector.GetData());
        public static explicit operator double[](Matrix matrix) => (double[])matrix.data.Clone();
    }
}
