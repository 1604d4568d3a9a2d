/*
 * Keeps a per-pixel moving average of the last nFIFO frames for each colour channel. Every frame
 * is stored in a ring of nFIFO slots per channel. Running integer sums add each new byte and
 * subtract the one it overwrites, so each call costs the same whatever nFIFO is. Initialize must
 * run before LoadFIFO.
 */
namespace ValreRio.Lib
{
    public class FrameFIFOFilter
    {
        public int Nx;
        public int Ny;
        public int Nxy;
        public int Nt;
        /// <summary>
        /// Slot that LoadFIFO overwrites next, 0 to nFIFO - 1; fFIFO turns true when it first
        /// wraps.
        /// </summary>
        public int pFIFO;
        public int nFIFO;
        public bool fFIFO;

        /// <summary>
        /// N1[k] = 1 / (k + 1) divides by the number of frames seen while the ring is still
        /// filling.
        /// </summary>
        public double[] N1;
        public double nFIFO1;

        public byte[] FIFOr;
        public byte[] FIFOg;
        public byte[] FIFOb;

        public int[] SumR;
        public int[] SumG;
        public int[] SumB;

        public void Initialize(int width, int height, int fifosize)
        {
            Nx = width;
            Ny = height;
            nFIFO = fifosize;

            Nxy = Nx * Ny;
            Nt = nFIFO * Nxy;
            pFIFO = 0;
            fFIFO = false;

            FIFOr = new byte[Nt];
            FIFOg = new byte[Nt];
            FIFOb = new byte[Nt];
            for (int i = 0; i < Nt; i++)
            {
                FIFOr[i] = 0;
                FIFOg[i] = 0;
                FIFOb[i] = 0;
            }

            SumR = new int[Nxy];
            SumG = new int[Nxy];
            SumB = new int[Nxy];
            for (int i = 0; i < Nxy; i++)
            {
                SumR[i] = 0;
                SumG[i] = 0;
                SumB[i] = 0;
            }

            N1 = new double[nFIFO];
            for (int i = 0; i < nFIFO; i++)
            {
                N1[i] = 1.0 / (i + 1);
            }
            nFIFO1 = 1.0 / nFIFO;
        }

        public void Dispose()
        {
            N1 = null;
            FIFOr = null;
            FIFOg = null;
            FIFOb = null;
            SumR = null;
            SumG = null;
            SumB = null;
        }

        public void LoadFIFO(ref byte[] Din, ref double[] Dr, ref double[] Dg, ref double[] Db)
        {
            int x, i, ip;
            byte r, g, b;
            double u;
            // With nFIFO = 4, the first three calls divide by 1, 2 and 3, and every later call
            // divides by 4.
            if (fFIFO)
            {
                u = nFIFO1;
            }
            else
            {
                u = N1[pFIFO];
            }

            ip = pFIFO * Nxy;
            for (x = 0; x < Nxy; x++)
            {
                i = 4 * x;
                // Din is read as four bytes per pixel: blue, green, red, unused.
                r = Din[i + 2];
                g = Din[i + 1];
                b = Din[i + 0];
                // Until the ring has wrapped, the old slot is still zero, so the sum covers just
                // the frames seen so far.
                SumB[x] += b - FIFOb[ip + x];
                SumG[x] += g - FIFOg[ip + x];
                SumR[x] += r - FIFOr[ip + x];
                FIFOb[ip + x] = b;
                FIFOg[ip + x] = g;
                FIFOr[ip + x] = r;

                Db[x] = SumB[x] * u;
                Dg[x] = SumG[x] * u;
                Dr[x] = SumR[x] * u;
            }
            pFIFO++;
            if (pFIFO == nFIFO)
            {
                pFIFO = 0;
                fFIFO = true;
            }
        }
    }
}
