/*
 * Converts points and vectors between coordinate systems described by a CSys origin and X, Y and Z
 * axes, and builds a 4x4 transform between two systems. MapPoint and MapVector unpack both systems
 * into arrays and pass them to CSysMapPoint. CSysMapPoint forms one homogeneous frame matrix per
 * system, left-divides the target matrix into the source matrix with MatrixLeftDivision, and
 * multiplies the result by the point with a trailing 1. MatrixLeftDivision is an LU solve with
 * partial pivoting on 16-element arrays that hold element (row r, column c) at r + 4c, and it
 * overwrites both of its array arguments.
 */
using System;
using MyNX.Numerics;

namespace OBRELIN.BOM
{
    ///<summary>座標系の拡張メソッドクラスです。</summary>
    internal static class CSysEx
    {
        /// <summary>
        /// Maps a direction from currentCSys to targetCSys. Only the axes take effect, because the
        /// target origin is replaced by the source origin and the translation cancels. Without a
        /// target, a newly constructed CSys is used.
        /// </summary>
        internal static Vector3 MapVector(this CSys currentCSys, Vector3 currentVector, CSys targetCSys = null)
        {
            targetCSys = targetCSys ?? new CSys();
            // When the two systems compare equal with ==, the input is returned as it is and no
            // matrix is built.
            if (currentCSys == targetCSys) return currentVector;

            double[] sourceOrigin = currentCSys.Origin.GetData(), sourceXAxis = currentCSys.XAxis.GetData(), sourceYAxis = currentCSys.YAxis.GetData(), sourceZAxis = currentCSys.ZAxis.GetData();
            // Example: the source has origin (10,0,0) and unit axes, and the target has the same
            // axes. The source matrix turns (1,2,3) into (11,2,3), and undoing the target matrix,
            // which has the borrowed origin, gives (1,2,3) again.
            double[] targetOrigin = sourceOrigin;
            double[] targetXAxis = new double[] { targetCSys.XAxis.X, targetCSys.XAxis.Y, targetCSys.XAxis.Z };
            double[] targetYAxis = new double[] { targetCSys.YAxis.X, targetCSys.YAxis.Y, targetCSys.YAxis.Z };
            double[] targetZAxis = new double[] { targetCSys.ZAxis.X, targetCSys.ZAxis.Y, targetCSys.ZAxis.Z };
            double[] sourceData = new double[] { currentVector.X, currentVector.Y, currentVector.Z };
            double[] targetData;

            CSysMapPoint(sourceOrigin, sourceXAxis, sourceYAxis, sourceZAxis, targetOrigin, targetXAxis, targetYAxis, targetZAxis, sourceData, out targetData);
            return new Vector3(new double[] { targetData[0], targetData[1], targetData[2] });
        }
        /// <summary>
        /// Maps a point given in currentCSys coordinates to targetCSys coordinates, with origins
        /// included. Without a target, a newly constructed CSys is used.
        /// </summary>
        internal static Point3 MapPoint(this CSys currentCSys, Point3 currentPoint, CSys targetCSys = null)
        {
            targetCSys = targetCSys ?? new CSys();
            if (currentCSys == targetCSys) return currentPoint;

            double[] sourceOrigin = currentCSys.Origin.GetData(), sourceXAxis = currentCSys.XAxis.GetData(), sourceYAxis = currentCSys.YAxis.GetData(), sourceZAxis = currentCSys.ZAxis.GetData();
            // Example: source origin (10,0,0) with unit axes and target origin (0,0,0) with unit
            // axes turn the point (1,2,3) into (11,2,3).
            double[] targetOrigin = new double[] { targetCSys.Origin.X, targetCSys.Origin.Y, targetCSys.Origin.Z };
            double[] targetXAxis = new double[] { targetCSys.XAxis.X, targetCSys.XAxis.Y, targetCSys.XAxis.Z };
            double[] targetYAxis = new double[] { targetCSys.YAxis.X, targetCSys.YAxis.Y, targetCSys.YAxis.Z };
            double[] targetZAxis = new double[] { targetCSys.ZAxis.X, targetCSys.ZAxis.Y, targetCSys.ZAxis.Z };
            double[] sourceData = new double[] { currentPoint.X, currentPoint.Y, currentPoint.Z };
            double[] targetData;

            CSysMapPoint(sourceOrigin, sourceXAxis, sourceYAxis, sourceZAxis, targetOrigin, targetXAxis, targetYAxis, targetZAxis, sourceData, out targetData);
            return new Point3(new double[] { targetData[0], targetData[1], targetData[2] });
        }
        /// <summary>
        /// Both arrays list the frame matrix row by row: axis X components and origin X first, and
        /// a bottom row of 0,0,0,1. The result is source left-divided into target, in the
        /// 16-element layout that MatrixLeftDivision uses.
        /// </summary>
        internal static double[] GetPositionTransformMatrix(this CSys currentCSys, CSys targetCSys)
        {
            double[] source = new double[] { currentCSys.XAxis.X, currentCSys.YAxis.X, currentCSys.ZAxis.X, currentCSys.Origin.X, currentCSys.XAxis.Y, currentCSys.YAxis.Y, currentCSys.ZAxis.Y, currentCSys.Origin.Y, currentCSys.XAxis.Z, currentCSys.YAxis.Z, currentCSys.ZAxis.Z, currentCSys.Origin.Z, 0, 0, 0, 1 };
            double[] target = new double[] { targetCSys.XAxis.X, targetCSys.YAxis.X, targetCSys.ZAxis.X, targetCSys.Origin.X, targetCSys.XAxis.Y, targetCSys.YAxis.Y, targetCSys.ZAxis.Y, targetCSys.Origin.Y, targetCSys.XAxis.Z, targetCSys.YAxis.Z, targetCSys.ZAxis.Z, targetCSys.Origin.Z, 0, 0, 0, 1 };
            return MatrixLeftDivision(source, target);
        }

        /// <summary>
        /// Puts each axis in a column and the origin in the last column of one homogeneous matrix
        /// per system, stored column by column. The source matrix takes a point out to the space in
        /// which the axes are given, and the inverse of the target matrix brings it into the target
        /// system.
        /// </summary>
        private static void CSysMapPoint(double[] sourceOrigin, double[] sourceXAxis, double[] sourceYAxis, double[] sourceZAxis, double[] targetOrigin, double[] targetXAxis, double[] targetYAxis, double[] targetZAxis, double[] sourceData, out double[] targetData)
        {
            double[] sourcePoint = new double[4];
            double[] A = new double[16];
            double[] matrixB = new double[16];
            // In this layout, indices 3, 7, 11 and 15 form the bottom row, and the values 0,0,0,1
            // make the origin column act as a translation.
            A[3] = 0.0;
            A[7] = 0.0;
            A[11] = 0.0;
            A[15] = 1.0;
            matrixB[3] = 0.0;
            matrixB[7] = 0.0;
            matrixB[11] = 0.0;
            for (int j = 0; j < 3; j++)
            {
                A[j] = sourceXAxis[j];
                A[4 + j] = sourceYAxis[j];
                A[8 + j] = sourceZAxis[j];
                A[12 + j] = sourceOrigin[j];
                matrixB[j] = targetXAxis[j];
                matrixB[4 + j] = targetYAxis[j];
                matrixB[8 + j] = targetZAxis[j];
                matrixB[12 + j] = targetOrigin[j];
            }
            matrixB[15] = 1.0;
            // matrixB is passed first, so its LU factors replace it. A is overwritten by the
            // solution and returned as matrix.
            double[] matrix = MatrixLeftDivision(matrixB, A);
            double[] targetPoint = new double[4];
            for (int j = 0; j < 3; j++)
            {
                sourcePoint[j] = sourceData[j];
            }
            sourcePoint[3] = 1.0;
            for (int j = 0; j < 4; j++)
            {
                targetPoint[j] = 0.0;
                for (int o = 0; o < 4; o++)
                {
                    // Column-major product: the entry at row j, column o sits at j + 4*o, and the
                    // trailing 1 in sourcePoint adds the translation column.
                    targetPoint[j] += matrix[j + (o << 2)] * sourcePoint[o];
                }
            }
            targetData = new double[] { targetPoint[0], targetPoint[1], targetPoint[2] };
        }


        ///<summary>行列の左除算を行います。</summary>
        private static double[] MatrixLeftDivision(double[] matrixA, double[] matrixB)
        {
            // A aliases matrixA, so the factors replace the caller's array. matrixB likewise ends
            // up holding the solution and is the array returned.
            double[] A = matrixA;
            // Pivot rows are stored 1-based, so piv[j] = j + 1 means row j kept its place.
            int[] piv = new int[4];
            int mmj;
            for (mmj = 0; mmj < 4; mmj++)
            {
                piv[mmj] = 1 + mmj;
            }
            // Only the first three columns need pivoting and elimination, and the last diagonal
            // entry is what remains after them.
            for (int j = 0; j < 3; j++)
            {
                // kBase = 5j is the diagonal element (j, j), that is, row j plus 4j.
                int kBase = j * 5;
                int jp = 0;
                int iy = kBase;
                double x = Math.Abs(A[kBase]);
                // Searches column j from the diagonal down for the largest absolute value. jp ends
                // as that row's offset from row j.
                for (int k = 2; k <= 4 - j; k++)
                {
                    iy++;
                    double smax = Math.Abs(A[iy]);
                    if (smax > x)
                    {
                        jp = k - 1;
                        x = smax;
                    }
                }
                // The swap and the scaling run only with a nonzero pivot.
                if (A[kBase + jp] != 0.0)
                {
                    // Swaps rows j and j + jp across all four columns, stepping 4 entries per
                    // column.
                    if (jp != 0)
                    {
                        piv[j] = j + jp + 1;
                        iy = j;
                        jp += j;
                        for (int k = 0; k < 4; k++)
                        {
                            x = A[iy];
                            A[iy] = A[jp];
                            A[jp] = x;
                            iy += 4;
                            jp += 4;
                        }
                    }
                    // mmj marks the end of column j, so the division turns the entries below the
                    // diagonal into the multipliers of the lower factor.
                    mmj = kBase - j + 4;
                    for (int i = kBase + 1; i + 1 <= mmj; i++)
                    {
                        A[i] /= A[kBase];
                    }
                }
                jp = kBase;
                int iy1 = kBase + 4;
                // For each column right of j, subtracts multiplier times row j from the rows below
                // it, updating the trailing block.
                for (int jBase = 1; jBase <= 3 - j; jBase++)
                {
                    x = A[iy1];
                    if (A[iy1] != 0.0)
                    {
                        iy = kBase + 1;
                        mmj = jp - j + 8;
                        for (int i = 5 + jp; i + 1 <= mmj; i++)
                        {
                            A[i] += A[iy] * -x;
                            iy++;
                        }
                    }
                    iy1 += 4;
                    jp += 4;
                }
                // Applies the same row swap to matrixB so that it matches the permuted A.
                if (piv[j] != j + 1)
                {
                    jp = piv[j] - 1;
                    for (int k = 0; k < 4; k++)
                    {
                        x = matrixB[j + (k << 2)];
                        matrixB[j + (k << 2)] = matrixB[jp + (k << 2)];
                        matrixB[jp + (k << 2)] = x;
                    }
                }
            }
            // Forward substitution with the unit lower factor, one column of matrixB at a time.
            for (int j = 0; j < 4; j++)
            {
                int kBase = j << 2;
                for (int k = 0; k < 4; k++)
                {
                    int jp = k << 2;
                    if (matrixB[k + kBase] != 0.0)
                    {
                        for (int i = k + 1; i + 1 < 5; i++)
                        {
                            matrixB[i + kBase] -= matrixB[k + kBase] * A[i + jp];
                        }
                    }
                }
            }
            // Back substitution with the upper factor, from row 3 upward, dividing by its
            // diagonal. The solution then sits in matrixB in the same column-major layout.
            for (int j = 0; j < 4; j++)
            {
                int kBase = j << 2;
                for (int k = 3; k >= 0; k--)
                {
                    int jp = k << 2;
                    if (matrixB[k + kBase] != 0.0)
                    {
                        matrixB[k + kBase] /= A[k + jp];
                        for (int i = 0; i + 1 <= k; i++)
                        {
                            matrixB[i + kBase] -= matrixB[k + kBase] * A[i + jp];
                        }
                    }
                }
            }
            return matrixB;
        }
    }
}
