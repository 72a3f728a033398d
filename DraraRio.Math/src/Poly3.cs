/*
 * Holds one cubic piece a + b·dx + c·dx² + d·dx³, with dx measured from xr, and evaluates it in
 * nested form. The parameterless constructor gives a piece that is zero everywhere.
 */
namespace DraraRio.Math
{
    internal class Poly3
    {
        private double d;
        private double c;
        private double b;
        private double a;
        private double xr;

        public Poly3()
        {
            this.a = this.b = this.c = this.d = this.xr = 0;
        }

        public Poly3(double a, double b, double c, double d, double xr)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.xr = xr;
        }

        public double f(double x)
        {
            double dx = x - xr;
            return a + dx * (b + dx * (c + dx * d));
        }
    }
}
