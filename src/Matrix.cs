/*
 * Static helpers for dense matrices, held either as rectangular double[,] arrays (most public
 * operations) or as jagged double[][] arrays (the private helpers and Invert). Most operations
 * allocate and return a new array, but Sum(ref ...), invert(ref ...) and the private scalar_multi
 * overwrite an argument instead. Inversion comes in two forms. Invert first checks Determinant,
 * then refines a scaled transpose by repeated products built from the jagged helpers clone,
 * matrix_multi, scalar_multi, add and det, and Invert2 wraps it for rectangular arrays. invert
 * works in place by Gauss-Jordan elimination with full pivoting.
 */
using System;
using System.Collections.Generic;

namespace IxroTor
{
    /// <summary>
    /// Класс работы с матрицамми
    /// </summary>
    class Matrix
    {
        #region weight matrix
        /// <summary>
        /// Метод создает диагональную весовую матрицу
        /// </summary>
        /// <param name="A"></param>
        /// <returns></returns>
        public static double[,] WeightMatrix(double[,] A)
        {
            // Builds an n×n matrix where n is A's row count; only the first column of A is read,
            // and each diagonal entry is that row's value squared, so a column [2, 3] gives
            // diag(4, 9). Every off-diagonal entry stays 0.
            double[,] wmatrix;
            wmatrix = new double[A.GetLength(0), A.GetLength(0)];
            for (int i = 0; i < A.GetLength(0); i++)
            {
                for (int j = 0; j < A.GetLength(0); j++)
                {
                    if (i == j) wmatrix[i, j] = Math.Pow(A[i, 0], 2);
                    else wmatrix[i, j] = 0;
                }
            }
            return wmatrix;
        }

        #endregion

        #region cast to matrix
        /// <summary>
        /// конвертнуть в матрицу
        /// </summary>
        /// <returns></returns>
        public static double[,] CollectMatrix(List<double[]> listRate)
        {
            // An empty list gives null rather than a 0×0 array. The column count comes from the
            // first row alone: a later row that is shorter throws IndexOutOfRangeException, and a
            // longer one is cut to that width.
            if (listRate.Count == 0) return null;
            int rows = listRate.Count;      // rows of matrix A
            int cols = listRate[0].Length;  // cols of matrix A
            double[,] matrixRate;

            matrixRate = new double[rows, cols];
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    matrixRate[i, j] = listRate[i][j];
                }
            }

            return matrixRate;

        }
        #endregion

        #region to string
        /// <summary>
        /// Вывод матрицы double в строку
        /// </summary>
        /// <param name="A"></param>
        /// <returns></returns>
        public static string ShowMatrix(double[,] A)
        {
            // Each row is written as "{ ", then " value " per element, then " }" and a newline, so
            // the row [1, 2] becomes "{  1  2  }". Values use ToString with the current culture,
            // so the decimal separator depends on it.
            string str = string.Empty;
            int rows = A.GetLength(0);
            int colums = A.GetLength(1);
            for (int r = 0; r < rows; r++)
            {
                str += "{ ";
                for (int c = 0; c < colums; c++)
                {
                    str += string.Format(" {0} ", A[r, c].ToString());
                }
                str += " }\n";
            }
            return str;
        }

        /// <summary>
        /// Вывод матрицы bool в строку
        /// </summary>
        /// <param name="A"></param>
        /// <returns></returns>
        public static string ShowMatrix(bool[,] A)
        {
            // Same layout as the double overload; bool elements print as True and False.
            string str = string.Empty;
            int rows = A.GetLength(0);
            int colums = A.GetLength(1);
            for (int r = 0; r < rows; r++)
            {
                str += "{ ";
                for (int c = 0; c < colums; c++)
                {
                    str += string.Format(" {0} ", A[r, c].ToString());
                }
                str += " }\n";
            }
            return str;
        }

        /// <summary>
        /// Вывод матрицы int в строку
        /// </summary>
        /// <param name="A"></param>
        /// <returns></returns>
        public static string ShowMatrix(int[,] A)
        {
            // Same layout as the double overload, for int elements.
            string str = string.Empty;
            int rows = A.GetLength(0);
            int colums = A.GetLength(1);
            for (int r = 0; r < rows; r++)
            {
                str += "{ ";
                for (int c = 0; c < colums; c++)
                {
                    str += string.Format(" {0} ", A[r, c].ToString());
                }
                str += " }\n";
            }
            return str;
        }
        #endregion

        #region operations with matrix
        /// <summary>
        /// транспонирование матрицы
        /// </summary>
        /// <param name="A"></param>
        /// <returns></returns>
        public static double[,] Transpose(double[,] A)
        {
            int rows, colums;

            // A rows×cols input gives a cols×rows result with AT[j, i] = A[i, j], so 2×3 becomes
            // 3×2.
            rows = A.GetLength(0);
            colums = A.GetLength(1);

            double[,] AT = new double[colums, rows];

            for (int i = 0; i < rows; i++)
                for (int j = 0; j < colums; j++)
                    AT[j, i] = A[i, j];

            return AT;
        }

        /// <summary>
        /// Клонирование матрицы
        /// </summary>
        /// <param name="A"></param>
        /// <returns></returns>
        public static double[,] Clone(double[,] A)
        {
            // Copies element by element into a fresh array, so later writes to the result don't
            // touch A.
            int rows, colms;
            rows = A.GetLength(0);
            colms = A.GetLength(1);
            double[,] B = new double[rows, colms];

            for (int i = 0; i < rows; i++)
                for (int j = 0; j < colms; j++)
                    B[i, j] = A[i, j];

            return B;
        }

        /// <summary>
        /// перемножение матриц
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <returns></returns>
        public static double[,] Multiplication(double[,] A, double[,] B)
        {
            // Inner sizes must agree: a 2×3 times a 3×4 gives 2×4, while a 2×3 times a 2×3 throws.
            // C starts at zero from the allocation, which the += accumulation below depends on.
            if (A.GetLength(1) != B.GetLength(0)) throw new Exception("Матрицы нельзя перемножить");
            double[,] C = new double[A.GetLength(0), B.GetLength(1)];
            // Rows of C are computed in parallel; each iteration writes only its own row i and
            // only reads A and B, so no two iterations write the same cell.
            System.Threading.Tasks.Parallel.For(0, A.GetLength(0), i =>
            {
                for (int j = 0; j < B.GetLength(1); j++)
                {
                    for (int k = 0; k < B.GetLength(0); k++)
                        C[i, j] += A[i, k] * B[k, j];
                }
            });
            return C;
        }

        /// <summary>
        /// произведение матриц на число
        /// </summary>
        /// <param name="A"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static double[,] Multiplication(double[,] A, double b)
        {
            // Returns a new array and leaves A unchanged.
            int rows = A.GetLength(0);
            int colums = A.GetLength(1);
            double[,] C = new double[rows, colums];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < colums; j++)
                    C[i, j] = A[i, j] * b;
            return C;
        }

        /// <summary>
        /// Сложение матриц с результатом в первой матрице
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        public static void Sum(ref double[,] A, double[,] B)
        {
            // Adds B into A over A's shape; B must be at least as large in both dimensions, or an
            // IndexOutOfRangeException is thrown after part of A has already been updated.
            int rows = A.GetLength(0);
            int colms = A.GetLength(1);
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < colms; j++)
                {
                    A[i, j] += B[i, j];
                }
            }
        }

        /// <summary>
        /// Сложение матриц с результатом в новой (созданной) матрице
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        public static double[,] Sum(double[,] A, double[,] B)
        {
            // The shape comes from A alone; B needs at least A's size, and any extra rows or
            // columns of B are ignored.
            int rows = A.GetLength(0);
            int colms = A.GetLength(1);
            double[,] C = new double[rows, colms];

            for (int i = 0; i < rows; i++)
                for (int j = 0; j < colms; j++)
                    C[i, j] = A[i, j] + B[i, j];

            return C;
        }

        private static double[][] clone(double[][] arr, int n)
        {
            // Copies only the top-left n×n block of arr into new rows, so Invert can change the
            // copy while its input stays as passed.
            var A = new double[n][];
            for (int i = 0; i < n; i++)
            {
                A[i] = new double[n];
                for (int j = 0; j < n; j++)
                    A[i][j] = arr[i][j];
            }
            return A;
        }

        private static double[][] matrix_multi(double[][] A, double[][] B, int n)
        {
            // Square n×n product Res = A·B for Invert; only the first n rows and columns of each
            // input are read.
            var Res = new double[n][];
            for (int i = 0; i < n; i++)
            {
                Res[i] = new double[n];
                for (int j = 0; j < n; j++) Res[i][j] = 0;
            }
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    for (int k = 0; k < n; k++)
                    {
                        Res[i][j] += A[i][k] * B[k][j];
                    }
            return Res;
        }

        private static void scalar_multi(double[][] m, int n, double a)
        {
            // Scales m in place, so the caller's array itself changes; Invert uses it to scale its
            // start value and to negate a product.
            for (var i = 0; i < n; i++)
                for (var j = 0; j < n; j++)
                    m[i][j] *= a;
        }

        private static double det(double[][] matrix, int n)
        {
            // Works on a copy, so the argument is unchanged. Forward elimination subtracts
            // multiples of row i from each lower row to clear column i, and the determinant is
            // then the product of the diagonal. Invert uses it only in its loop's stopping test on
            // A times the current estimate.
            var m = clone(matrix, n);
            for (var i = 0; i < n - 1; i++)
                for (var j = i + 1; j < n; j++)
                {
                    var k = -m[j][i] / m[i][i];
                    for (var l = i; l < n; l++)
                        m[j][l] += m[i][l] * k;
                }
            var s = 1.0;
            for (var i = 0; i < n; i++)
                s *= m[i][i];
            return s;
        }

        public static double[][] Invert(double[][] A)
        {
            // Approximates the inverse of a square matrix by the iteration X ← X(2I − A·X),
            // starting from the transpose of A scaled down by two norms of A.
            int n = A.Length;
            double alpha = 0;
            double beta = 0;
            var A_T = clone(A, n);
            // alpha ends as the largest absolute column sum and beta as the largest absolute row
            // sum of A; for A = diag(2, 4) both are 4.
            for (int i = 0; i < n; i++)
            {
                double sum1 = 0;
                double sum2 = 0;
                for (int j = 0; j < n; j++)
                {
                    sum2 += Math.Abs(A_T[i][j]);
                    sum1 += Math.Abs(A_T[j][i]);
                }
                alpha = Math.Max(sum1, alpha);
                beta = Math.Max(sum2, beta);
            }

            // Swaps entries across the diagonal in place, turning the copy into the transpose of
            // A.
            for (int i = 0; i < n - 1; i++)
                for (int j = i + 1; j < n; j++)
                {
                    var temp = A_T[j][i];
                    A_T[j][i] = A_T[i][j];
                    A_T[i][j] = temp;
                }

            // Dividing the transpose by alpha·beta gives the start value of the iteration; for A =
            // diag(2, 4) it is diag(0.125, 0.25).
            scalar_multi(A_T, n, 1.0 / (alpha * beta));

            // E holds 2I, the constant term of the update, not the identity.
            var E = new double[n][];
            for (int i = 0; i < n; i++)
            {
                E[i] = new double[n];
                for (int j = 0; j < n; j++)
                {
                    if (i == j) E[i][j] = 2;
                    else E[i][j] = 0;
                }
            }

            // A_plus_k is the running estimate of the inverse.
            var A_plus_k = clone(A_T, n);
            // Tolerance on how far det(A·X) may be from 1 before the loop stops.
            var eps = 1e-9;

            // A singular matrix gives null. det eliminates without row swaps, so for a singular
            // matrix it can give NaN or a rounding residue; Determinant pivots and gives zero.
            var A_2d = new double[n, n];
            // A is copied to a rectangular array because Determinant takes that shape.
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    A_2d[i, j] = A[i][j];
            if (Determinant(A_2d) != 0)
            {
                // Each pass computes X·(2I − A·X): A_help keeps the old X, A_plus_k first becomes
                // −A·X, add puts 2I onto it, and the last product multiplies by the old X on the
                // left. For A = diag(2, 4) one pass takes diag(0.125, 0.25) to diag(0.21875,
                // 0.25), moving toward diag(0.5, 0.25).
                while (Math.Abs(det(matrix_multi(A, A_plus_k, n), n) - 1) >= eps)
                {
                    var A_help = clone(A_plus_k, n);
                    A_plus_k = matrix_multi(A, A_help, n);
                    scalar_multi(A_plus_k, n, -1.0);
                    // B and C are the same array here; add reads each element before writing it at
                    // the same index, so sharing the array still gives the correct sum.
                    add(E, A_plus_k, A_plus_k);
                    A_plus_k = matrix_multi(A_help, A_plus_k, n);
                }
                return A_plus_k;
            }
            return null;
        }


        public static double[,] Invert2(double[,] A)
        {
            // Copies only the top-left rows×rows block, so A is treated as square: a wider array
            // loses its extra columns and a narrower one throws IndexOutOfRangeException.
            int rows = A.GetLength(0);
            double[][] A_help = new double[rows][];
            for (int i = 0; i < rows; i++)
            {
                A_help[i] = new double[rows];
                for (int j = 0; j < rows; j++)
                {
                    A_help[i][j] = A[i, j];
                }
            }

            // Invert returns null for a singular matrix, and so does this.
            double[][] A_inv = Invert(A_help);
            if (A_inv == null) return null;
            // Converts the jagged result back to a rectangular array of the same size.
            double[,] A_f = new double[rows, rows];
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    A_f[i, j] = A_inv[i][j];
                }
            }
            return A_f;
        }

        public static double Determinant(double[,] A)
        {
            // Works on a jagged copy so A is unchanged, using Gauss-Jordan elimination with
            // partial pivoting. Each column's largest-magnitude entry becomes the pivot, a row
            // swap flips the sign, and the determinant is the product of the pivots. For [[2, 1],
            // [4, 3]] the rows swap (det −1), pivot 4 gives −4, row [2, 1] reduces to [*, −0.5],
            // and pivot −0.5 gives 2.
            int n = A.GetLength(0);
            int r, s;
            double[][] A_help = new double[n][];
            for (int i = 0; i < n; i++)
            {
                A_help[i] = new double[n];
                for (int j = 0; j < n; j++)
                {
                    A_help[i][j] = A[i, j];
                }
            }
            double det = 1;
            for (int k = 0; k < n; k++)
            {
                r = k;
                //Находим ведущий элемент
                for (int i = k + 1; i < n; i++)
                    if (Math.Abs(A_help[i][k]) > Math.Abs(A_help[r][k])) r = i;

                //Если все элементы нулевые, то вычисленный определитель равен нулю
                if (Math.Abs(A_help[r][k]) < 0.000000001)
                {
                    // Any pivot below 1e-9 in magnitude makes the result exactly 0, so a nearly
                    // singular matrix reads as singular; Invert relies on this zero to return
                    // null.
                    det = 0;
                    break;
                }

                else
                {
                    //Меняем строки местами
                    double[] temp = A_help[k];
                    // Swapping row references is enough because each row is its own array.
                    A_help[k] = A_help[r];
                    A_help[r] = temp;

                    //Если требуется, меняем знак определителя
                    if (k != r) det = -det;

                    //Вычисляем определитель
                    det *= A_help[k][k];

                    //Находим чему должна равняться единица
                    for (int j = k + 1; j < n; j++) A_help[k][j] = A_help[k][j] / A_help[k][k];

                    //Обнуляем элементы в текущем столбце ниже диагонали
                    for (int i = 0; i < n; i++)
                        if ((i != k) && (Math.Abs(A_help[i][k]) > 0.000000001))
                            for (s = k + 1; s < n; s++) A_help[i][s] -= A_help[k][s] * A_help[i][k];
                }
            }
            // For a 0×0 input the loop never runs and the result is 1.
            return det;
        }

        public static void invert(ref double[,] A)
        {
            // Inverts the square matrix A in place by Gauss-Jordan elimination with full pivoting.
            // Instead of moving data, is_c and js_c map logical rows and columns to physical ones,
            // and the last two passes undo these maps.
            int n = A.GetLength(0);
            int[] is_c = new int[n];
            int[] js_c = new int[n];
            double[] temp_1 = new double[n];

            int i_max = 0;
            int j_max = 0;
            int i;
            double val, val_max;

            for (int k = 0; k < n; k++)
            {
                // Both maps start as the identity.
                is_c[k] = k;
                js_c[k] = k;
            }

            for (int k = 0; k < n; k++)
            {
                //Ищем максимальный по модулю элемент
                val = A[is_c[k], js_c[k]];
                // Searches the whole unprocessed block, rows and columns k to n−1 through the
                // maps, for the entry of largest magnitude, starting from the current diagonal
                // cell.
                i_max = k;
                j_max = k;
                for (int i_1 = k; i_1 < n; i_1++)
                {
                    for (int j_1 = k; j_1 < n; j_1++)
                    {
                        val_max = Math.Abs(val);
                        if (Math.Abs(A[is_c[i_1], js_c[j_1]]) > val_max)
                        {
                            i_max = i_1;
                            j_max = j_1;
                            val = A[is_c[i_1], js_c[j_1]];
                        }
                    }
                }

                //Если максимальный по модулю элемент равен нулю,
                //то определитель равен нулю и матрица не обратима
                if (Math.Abs(val) < 0.0000000001)
                {
                    // If that magnitude is below 1e-10 the method returns at once without telling
                    // the caller, and A already holds the work of the earlier steps.
                    return;
                }
                else
                {
                    //Меняем столбцы местами
                    i = is_c[k];
                    // Both maps are swapped: the pivot's row moves to position k in is_c and its
                    // column to position k in js_c.
                    is_c[k] = is_c[i_max];
                    is_c[i_max] = i;
                    i = js_c[k];
                    js_c[k] = js_c[j_max];
                    js_c[j_max] = i;

                    //Вносим элемент обратный максимальному в матрицу
                    A[is_c[k], js_c[k]] = 1.0 / val;
                }

                // Scales the rest of the pivot row by 1/val, which is now stored in the pivot
                // cell.
                for (int j = 0; j < n; j++)
                {
                    if (j != k)
                        A[is_c[k], js_c[j]] = A[is_c[k], js_c[j]] * A[is_c[k], js_c[k]];
                }

                // Clears the pivot column from every other row, then replaces each such row's
                // pivot-column entry with its negative times 1/val; this in-place form builds the
                // inverse where A was.
                for (int i_1 = 0; i_1 < n; i_1++)
                {
                    if (k != i_1)
                    {
                        for (int j = 0; j < n; j++)
                            if (k != j)
                                A[is_c[i_1], js_c[j]] = A[is_c[i_1], js_c[j]] - A[is_c[i_1], js_c[k]] * A[is_c[k], js_c[j]];
                        A[is_c[i_1], js_c[k]] = -A[is_c[i_1], js_c[k]] * A[is_c[k], js_c[k]];
                    }
                }
            }
            //Расставляем столбцы на свои места
            for (i = 0; i < n; i++)
            {
                // Each column is gathered through the maps into temp_1 and written back, and the
                // next loop does the same for rows, putting the inverse in natural row and column
                // order.
                for (int j = 0; j < n; j++)
                    temp_1[js_c[j]] = A[is_c[j], i];
                for (int j = 0; j < n; j++)
                    A[j, i] = temp_1[j];
            }

            //Расставляем строки на свои места
            for (i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                    temp_1[is_c[j]] = A[i, js_c[j]];
                for (int j = 0; j < n; j++)
                    A[i, j] = temp_1[j];
            }

        }

        /// <summary>
        /// сравнение матриц
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <returns></returns>
        private static bool Equals(double[,] A, double[,] B)
        {
            // Exact comparison with no tolerance; different shapes give false, and a NaN entry
            // never compares equal.
            int rows = A.GetLength(0);
            int colms = A.GetLength(1);
            if (B.GetLength(0) != rows || B.GetLength(1) != colms)
                return false;
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < colms; j++)
                {
                    if (A[i, j] != B[i, j])
                        return false;
                }
            }
            return true;
        }

        private static double[][] multiply(double[][] A, double[][] B)
        {
            // Builds R as iA×jB, then returns null if B's row count differs from A's column count.
            // Column counts come from row 0, so A and B each need at least one row.
            int iA = A.Length;
            int jA = A[0].Length;
            int jB = B[0].Length;
            double[][] R = new double[iA][];
            for (int i = 0; i < iA; i++)
                R[i] = new double[jB];

            if ((B.Length != jA) || (R.Length != iA) || (R[0].Length != jB))
            {
                return null;
            }

            for (int i = 0; i < iA; i++)
            {
                for (int j = 0; j < jB; j++)
                {
                    R[i][j] = 0.0;
                    for (int k = 0; k < jA; k++)
                    {
                        R[i][j] = R[i][j] + A[i][k] * B[k][j];
                    }
                }
            }

            return R;
        }

        /* *********************************************************************** */
        private static void add(double[][] A, double[][] B, double[][] C)
        {
            // Computes C = A + B element by element. If the row counts or the first rows' lengths
            // differ, it returns without writing C, so a mismatch is silent. C may be the same
            // array as A or B, as in Invert.
            int iA = A.Length;
            int jA = A[0].Length;
            if ((B.Length != iA) || (C.Length != iA) ||
                (B[0].Length != jA) || (C[0].Length != jA))
            {
                return;
            }

            for (int i = 0; i < iA; i++)
            {
                for (int j = 0; j < jA; j++)
                {
                    C[i][j] = A[i][j] + B[i][j];
                }
            }

            return;
        }
        /* *********************************************************************** */
        private static void subtract(double[][] A, double[][] B, double[][] C)
        {
            // Same checks as add, computing C = A − B; on a size mismatch C is left unchanged.
            int iA = A.Length;
            int jA = A[0].Length;

            if ((B.Length != iA) || (C.Length != iA) ||
                (B[0].Length != jA) || (C[0].Length != jA))
            {
                return;
            }

            for (int i = 0; i < iA; i++)
            {
                for (int j = 0; j < jA; j++)
                {
                    C[i][j] = A[i][j] - B[i][j];
                }
            }

            return;
        }
        /* *********************************************************************** */
        private static bool equals(double[][] A, double[][] B)
        {
            // Exact comparison like Equals, but every element is visited even after a mismatch,
            // and only row 0's length is checked for shape.
            int iA = A.Length;
            int jA = A[0].Length;
            bool log = true;

            if ((B.Length != iA) || (B[0].Length != jA))
            {
                return false;
            }

            for (int i = 0; i < iA; i++)
            {
                for (int j = 0; j < jA; j++)
                {
                    log = log && (A[i][j] == B[i][j]);
                }
            }

            return log;
        }

        /* *********************************************************************** */
        private static void multiply(double[][] A, double[] B, double[] C)
        {
            // Computes C = A·B for a square A with A.Length rows; B and C need at least that
            // length. C must be a different array from B, because C[i] is overwritten while B[i]
            // is still needed for later rows.
            int iA = A.Length;

            for (int i = 0; i < iA; i++)
            {
                C[i] = 0.0;

                for (int j = 0; j < iA; j++)
                {
                    C[i] = C[i] + A[i][j] * B[j];
                }
            }

            return;
        }
        #endregion
    }
}
