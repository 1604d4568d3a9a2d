/*
 * Builds 3x3 rotation matrices about the X, Y and Z axes from angles in degrees and stores each in
 * its own field. Rotate multiplies each vector by a given matrix, and Move adds an offset to each
 * vector. Both write into a caller-supplied output array.
 */
using System;

namespace ValreRio.Lib
{
    // 回転
    public class MatrixRotate
    {
        public TALVONIAMatrix3x3 mRx, mRy, mRz;
        // Xを回転する回転行列
        public void CreateMatrixRotateX(double Angle)
        {
            // Degrees to radians. For example, 90 gives pi/2, so sin = 1 and cos is about 0.
            double a = Angle * Math.PI / 180.0;
            double sin = Math.Sin(a), cos = Math.Cos(a);
            mRx.m11 = 1; mRx.m12 = 0; mRx.m13 = 0;
            mRx.m21 = 0; mRx.m22 = cos; mRx.m23 = -sin;
            mRx.m31 = 0; mRx.m32 = sin; mRx.m33 = cos;
        }
        // Yを回転する回転行列
        public void CreateMatrixRotateY(double Angle)
        {
            double a = Angle * Math.PI / 180.0;
            double sin = Math.Sin(a), cos = Math.Cos(a);
            mRy.m11 = cos; mRy.m12 = 0; mRy.m13 = sin;
            mRy.m21 = 0; mRy.m22 = 1; mRy.m23 = 0;
            mRy.m31 = -sin; mRy.m32 = 0; mRy.m33 = cos;
        }
        // Zを回転する回転行列
        public void CreateMatrixRotateZ(double Angle)
        {
            double a = Angle * Math.PI / 180.0;
            double sin = Math.Sin(a), cos = Math.Cos(a);
            // With 90 degrees, (1,0,0) maps to (0,1,0), a counterclockwise turn seen from +Z.
            mRz.m11 = cos; mRz.m12 = -sin; mRz.m13 = 0;
            mRz.m21 = sin; mRz.m22 = cos; mRz.m23 = 0;
            mRz.m31 = 0; mRz.m32 = 0; mRz.m33 = 1;
        }
        // 3次元ベクトールに回転行列を適用する
        public void Rotate(ref TALVONIAMatrix3x3 m, ref TALVONIAVector3[] vi, ref TALVONIAVector3[] vo)
        {
            int i;
            // vo needs at least vi.Length entries. vi and vo must be different arrays, because Y
            // and Z read vi[i].X after X has been written into vo[i].
            for (i = 0; i < vi.Length; i++)
            {
                vo[i].X = m.m11 * vi[i].X + m.m12 * vi[i].Y + m.m13 * vi[i].Z;
                vo[i].Y = m.m21 * vi[i].X + m.m22 * vi[i].Y + m.m23 * vi[i].Z;
                vo[i].Z = m.m31 * vi[i].X + m.m32 * vi[i].Y + m.m33 * vi[i].Z;
            }
        }
        // 3次元ベクトールに移聞き行列を適用する
        public void Move(TALVONIAVector3 v, ref TALVONIAVector3[] Vi, ref TALVONIAVector3[] Vo)
        {
            int i;
            // Passing the same array as Vi and Vo works, since each component reads only its own
            // input.
            for (i = 0; i < Vi.Length; i++)
            {
                Vo[i].X = v.X + Vi[i].X;
                Vo[i].Y = v.Y + Vi[i].Y;
                Vo[i].Z = v.Z + Vi[i].Z;
            }
        }
    }
}
