// Replacement of the MyNX helper library (MyNX.Numerics): a general matrix, as far as a point goes into one.
namespace MyNX.Numerics
{
    /// <summary>A matrix of rows by columns, kept row by row.</summary>
    public class Matrix
    {
        private readonly double[] data;

        public Matrix(int rows, int columns, double[] data)
        {
            Rows = rows;
            Columns = columns;
            this.data = (double[])data.Clone();
        }

        public int Rows { get; }
        public int Columns { get; }

        /// <summary>A point as a one-row matrix.</summary>
        public static explicit operator Matrix(Point3 point) => new Matrix(1, 3, point.GetData());
        /// <summary>A vector as a one-row matrix.</summary>
        public static explicit operator Matrix(Vector3 vector) => new Matrix(1, 3, vector.GetData());
        public static explicit operator double[](Matrix matrix) => (double[])matrix.data.Clone();
    }
}
