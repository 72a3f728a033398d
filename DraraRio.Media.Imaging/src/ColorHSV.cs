namespace DraraRio.Media.Imaging
{
    /// <summary>
    /// A colour in the HSV system: H the hue in degrees [0; 360), S the saturation and V the
    /// value (brightness), both in [0; 1].
    /// </summary>
    public class ColorHSV
    {
        public double H { get; set; }
        public double S { get; set; }
        public double V { get; set; }

        public ColorHSV(double h, double s, double v)
        {
            this.H = h;
            this.S = s;
            this.V = v;
        }
    }
}
