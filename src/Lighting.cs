/*
 * Shades a depth-and-normal image into a 4-byte-per-pixel buffer using a fixed light and camera
 * direction. Initialize must run first: it fills the Light, Camera and colour fields that
 * PixelShader copies at its start; otherwise they hold zeros. For each pixel, PixelShader adds
 * three terms and clamps the sum: a depth-indexed LUT colour, a diffuse term from the normal-light
 * dot product, and a specular term from the light reflected about the normal. The private helpers
 * normalize vectors and build unit normals from cross products.
 */
using System;
using System.Drawing;
namespace ValreRio.Lib
{
    public class Lighting
    {
        public TALVONIAVector3 Light;
        public TALVONIAVector3 Camera;
        public NTLRGB FaceColor;
        public NTLRGB DiffuseColor;
        /// <summary>
        /// Specular exponent: a larger value narrows the highlight.
        /// </summary>
        public double Power;
        public NTLRGB SpecularColor;
        /// <summary>
        /// Scales a 0-255 LUT channel to at most 255 * 0.002734375 = 0.697.
        /// </summary>
        public const double K1 = 0.002734375;
        public const double K2 = 0.65;
        public const double K3 = 0.65;
        /// <summary>
        /// Puts the camera on +Z and the light toward (+X, -Y, +Z), both unit length, and sets the
        /// colour weights used by PixelShader.
        /// </summary>
        public void Initialize()
        {
            // 수직으로 보고 있음.
            Camera.X = 0;
            Camera.Y = 0;
            Camera.Z = 1;
            // (0,0,1) already has squared length 1, so VectorNormalize returns it unchanged.
            Camera = VectorNormalize(Camera);
            // 光源位置(+,-,+)
            Light.X = 1;
            Light.Y = -1;
            Light.Z = 1;
            // Squared length 3 gives a factor of 1/sqrt(3), so Light becomes about (0.577, -0.577,
            // 0.577).
            Light = VectorNormalize(Light);

            FaceColor.R = 1.0;
            FaceColor.G = 0.0;
            FaceColor.B = 0.2;
            DiffuseColor.R = 1.0;
            DiffuseColor.G = 1.0;
            DiffuseColor.B = 1.0;
            Power = 5.0;
            SpecularColor.R = 0.5;
            SpecularColor.G = 0.5;
            SpecularColor.B = 0.5;
        }
        /// <summary>
        /// Normal and Depth are indexed x + y * Width. XRGB needs Width * Height * 4 bytes. Pixels
        /// within n2 of any edge are never written, so they keep their prior bytes.
        /// </summary>
        public void PixelShader(int Width, int Height, int n /* = 3, 5その他 */,
                                  ref TALVONIAVector3[] Normal,
                                  ref double[] Depth,
                                  ref Color[] LUT,
                                  ref byte[] XRGB)
        {
            TALVONIAVector3 Nh, R;
            // These locals hide the fields of the same names, which is why the field values are
            // read through this below.
            NTLRGB LightColor, DiffuseColor, SpecularColor;
            int x, y, i;
            double LengthD;
            int D;
            // gコリジョンする可能性がある為 
            int n2 = (n - 1) / 2;
            // 光源ベクトール
            TALVONIAVector3 L = this.Light;
            // 視線ベクトール
            TALVONIAVector3 V = this.Camera;
            // 拡散光の色
            NTLRGB DiffuseColor1 = this.DiffuseColor;
            // 鏡面反射
            NTLRGB SpecularColor1 = this.SpecularColor;

            double w = 11.764705882352942;
            for (y = n2; y < Height - n2; y++)
            {
                for (x = n2; x < Width - n2; x++)
                {
                    i = x + y * Width;
                    Nh = Normal[i];
                    // For example, a Depth of 2.0 gives 23.53, which truncates to LUT index 23.
                    // The clamps below keep the index in 0..LUT.Length-1.
                    D = (int)(Depth[i] * w);
                    if (D < 0) D = 0;
                    if (D >= LUT.Length - 1) D = LUT.Length - 1;
                    LightColor.R = K1 * LUT[D].R;
                    LightColor.G = K1 * LUT[D].G;
                    LightColor.B = K1 * LUT[D].B;
                    // Lambert term: a normal facing away from the light gives a negative dot
                    // product, which is zeroed so it adds no diffuse light.
                    LengthD = Nh.X * L.X + Nh.Y * L.Y + Nh.Z * L.Z;
                    if (LengthD < 0.0) LengthD = 0.0;
                    LengthD *= K2;
                    DiffuseColor.R = LengthD * DiffuseColor1.R;
                    DiffuseColor.G = LengthD * DiffuseColor1.G;
                    DiffuseColor.B = LengthD * DiffuseColor1.B;
                    // R = 2(L.N)N - L reflects the light about the normal. This is a true
                    // reflection only when Nh has unit length.
                    LengthD = 2 * (L.X * Nh.X + L.Y * Nh.Y + L.Z * Nh.Z);
                    R.X = LengthD * Nh.X - L.X;
                    R.Y = LengthD * Nh.Y - L.Y;
                    R.Z = LengthD * Nh.Z - L.Z;
                    LengthD = R.X * V.X + R.Y * V.Y + R.Z * V.Z;
                    if (LengthD < 0.0) LengthD = 0.0;
                    // For example, R.V = 0.9 gives 0.9^5 = 0.59, times K3 gives 0.38, and times
                    // the specular colour 0.5 gives 0.19 per channel.
                    LengthD = K3 * (float)Math.Pow(LengthD, Power);
                    SpecularColor.R = LengthD * SpecularColor1.R;
                    SpecularColor.G = LengthD * SpecularColor1.G;
                    SpecularColor.B = LengthD * SpecularColor1.B;
                    // Index is reused as a byte offset, 4 bytes per pixel.
                    i = (x + Width * y) * 4;
                    // Channels are written blue, green, red, then 0. With the default colours
                    // every term is non-negative, so only the upper clamp is needed before scaling
                    // to 0-255.
                    LengthD = LightColor.B + DiffuseColor.B + SpecularColor.B;
                    if (LengthD > 1.0) LengthD = 1.0;
                    XRGB[i + 0] = (byte)(LengthD * 255.0);
                    LengthD = LightColor.G + DiffuseColor.G + SpecularColor.G;
                    if (LengthD > 1.0) LengthD = 1.0;
                    XRGB[i + 1] = (byte)(LengthD * 255.0);
                    LengthD = LightColor.R + DiffuseColor.R + SpecularColor.R;
                    if (LengthD > 1.0) LengthD = 1.0;
                    XRGB[i + 2] = (byte)(LengthD * 255.0);
                    XRGB[i + 3] = 0;
                }
            }
        }
        // ベクトール正規化
        private TALVONIAVector3 VectorNormalize(TALVONIAVector3 v)
        {
            // A zero vector is returned as is to avoid dividing by zero. A squared length of
            // exactly 1 is skipped as already normalized.
            double w = v.X * v.X + v.Y * v.Y + v.Z * v.Z;
            if (w != 0.0 && w != 1.0)
            {
                w = 1.0 / Math.Sqrt(w);
                v.X *= w;
                v.Y *= w;
                v.Z *= w;
            }
            return v;
        }
        // ベクトール長
        private double GetVectorLength(TALVONIAVector3 a, TALVONIAVector3 b)
        {
            double Xl = a.X - b.X;
            double Yl = a.Y - b.Y;
            double Zl = a.Z - b.Z;
            return Math.Sqrt(Xl * Xl + Yl * Yl + Zl * Zl);
        }
        // 法線ベクトール
        private TALVONIAVector3 GetNormalVector(TALVONIAVector3 a, TALVONIAVector3 b)
        {
            TALVONIAVector3 Nh;
            // Cross product of a and b, normalized with the same zero and unit guards as
            // VectorNormalize.
            Nh.X = a.Y * b.Z - a.Z * b.Y;
            Nh.Y = a.Z * b.X - a.X * b.Z;
            Nh.Z = a.X * b.Y - a.Y * b.X;
            double L = Nh.X * Nh.X + Nh.Y * Nh.Y + Nh.Z * Nh.Z;
            if ((L != 0.0) && (L != 1.0))
            {
                L = 1.0 / Math.Sqrt(L);
                Nh.X *= L;
                Nh.Y *= L;
                Nh.Z *= L;
            }
            return Nh;
        }
        private TALVONIAVector3 GetNormalVector(TALVONIAVector3 a, TALVONIAVector3 b, TALVONIAVector3 c)
        {
            TALVONIAVector3 Nh, va, vb;
            // Uses the edges a to b and b to c, so the normal's sign follows the winding order of
            // the three points.
            va.X = b.X - a.X;
            va.Y = b.Y - a.Y;
            va.Z = b.Z - a.Z;
            vb.X = c.X - b.X;
            vb.Y = c.Y - b.Y;
            vb.Z = c.Z - b.Z;
            Nh.X = va.Y * vb.Z - va.Z * vb.Y;
            Nh.Y = va.Z * vb.X - va.X * vb.Z;
            Nh.Z = va.X * vb.Y - va.Y * vb.X;
            double L = 1.0 / Math.Sqrt(Nh.X * Nh.X + Nh.Y * Nh.Y + Nh.Z * Nh.Z);
            Nh.X *= L; Nh.Y *= L; Nh.Z *= L;
            return Nh;
        }
    }
}
