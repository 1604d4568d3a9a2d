namespace ValreRio.Lib
{
    /// <summary>
    /// A 3 by 3 matrix; mRC is row R, column C.
    /// </summary>
    public struct TALVONIAMatrix3x3
    {
        public double m11, m12, m13;
        public double m21, m22, m23;
        public double m31, m32, m33;
    }
}
