/*
 * Fits a cubic spline through control points and evaluates it. The constructor runs Generate once,
 * which builds one Poly3 per interval. f then finds the interval holding x and evaluates that
 * piece. Points must be in ascending X order, because the range ends are read from the first and
 * last point.
 */
using System;
using System.Linq;
using System.Windows;

namespace DraraRio.Math
{
    public class SplineCurve
    {
        int n;
        Point[] controls;
        Double xmin;
        Double xmax;
        bool generated;
        private Poly3[] polys;

        public SplineCurve(Point[] controls)
        {
            this.controls = controls;
            Generate();
        }

        private void Generate()
        {
            // With fewer than two points there is no interval, so generated stays false and f
            // returns 0 for every x.
            this.n = controls.Count() - 1;
            if (this.n < 1)
            {
                generated = false; 
                return;
            }
            this.xmin = controls[0].X;
            this.xmax = controls[n].X;

            int i, j;
            Double[] y = new double[this.n + 1];
            for (i = 0; i < this.n + 1; i++)
            {
                y[i] = controls[i].Y;
            }

            Double[] b = new Double[this.n];
            Double[] d = new Double[this.n];
            Double[] h = new Double[this.n];

            for (i = 0; i < this.n; i++) h[i] = controls[i + 1].X - controls[i].X;

            Double[] q = new Double[this.n];
            // Neighbours with equal X make h zero, and these divisions then give infinities or
            // NaN.
            for (i = 1; i < this.n; i++)
                q[i] = 3 * ((y[i + 1] - y[i]) / h[i]) - 3 * ((y[i] - y[i - 1]) / h[i - 1]);
            Double[] A = new Double[this.n + 1];
            Double[] B = new Double[this.n + 1];
            Double[] C = new Double[this.n + 1];
            Double[] D = new Double[this.n + 1];
            // Rows 0 and n act as identity rows with zero right-hand side, which forces A to zero
            // at both ends. The loop eliminates forward, leaving C as the reduced upper diagonal
            // and D as the reduced right-hand side.
            B[0] = 1.0;
            C[0] = D[0] = 0.0;

            for (i = 1; i < this.n; i++)
            {
                B[i] = 2 * (controls[i + 1].X - controls[i - 1].X) - h[i - 1] * C[i - 1];
                C[i] = h[i] / B[i];
                D[i] = (q[i] - h[i - 1] * D[i - 1]) / B[i];
            }

            B[this.n] = 1.0;
            D[this.n] = A[this.n] = 0.0;

            // Back substitution yields each quadratic coefficient A[j]. b is the secant slope
            // minus h(2A[j] + A[j+1])/3, and d carries A[j] to A[j+1] across the interval.
            for (j = this.n - 1; j >= 0; j--)
            {
                A[j] = D[j] - C[j] * A[j + 1];
                b[j] = (y[j + 1] - y[j]) / h[j] - h[j] * (A[j + 1] + 2 * A[j]) / 3;
                d[j] = (A[j + 1] - A[j]) / 3 / h[j];
            }

            this.polys = new Poly3[this.n];
            for (i = 0; i < this.n; i++)
            {
                this.polys[i] = new Poly3(y[i], b[i], A[i], d[i], controls[i].X);
            }
            generated = true;
        }

        public Double f(Double x)
        {
            if (!generated) return 0;
            if (x < this.xmin || x > this.xmax) return 0;

            int j = 0;

            while (controls[j + 1].X < x) j++;

            return this.polys[j].f(x);
        }
    }
}
