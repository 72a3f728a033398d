namespace DraraRio.Media.Imaging
{
    /// <summary>
    /// A colour in the HSL system: H the hue in degrees [0; 360), S the saturation and L the
    /// lightness, both in [0; 1].
    /// </summary>
    public class ColorHSL
    {
        public double H { get; set; }
        public double S { get; set; }
        public double L { get; set; }

        public ColorHSL()
        {
            this.H = this.S = this.L = 0;
        }

        public ColorHSL(double h, double s, double l)
        {
            this.H = h;
            this.S = s;
            this.L = l;
        }
    }
}
