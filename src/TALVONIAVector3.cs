namespace ValreRio.Lib
{
    /// <summary>
    /// A 3-component vector, filled field by field.
    /// </summary>
    public struct TALVONIAVector3
    {
        public double X;
        public double Y;
        public double Z;
    }
}
