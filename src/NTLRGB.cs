namespace ValreRio.Lib
{
    /// <summary>
    /// A colour as three bands, 0.0 to 1.0 each.
    /// </summary>
    public struct NTLRGB
    {
        public double R;
        public double G;
        public double B;
    }
}
