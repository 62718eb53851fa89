using System;

namespace FourierTransform
{
    /// <summary>
    /// Discrete Fourier transform of any length n >= 1, unnormalized:
    /// out[k] = sum over j of in[j] * e^(-2 pi i jk / n).
    /// </summary>
    public static class Fourier
    {
        public static unsafe void FourierTransform(int n, float* inR, float* inI, float* outR, float* outI)
        {
            // jk is taken modulo n, so one table of n angles serves every term.
            double[] cos = new double[n];
            double[] sin = new double[n];
            for (int i = 0; i < n; ++i)
            {
                cos[i] = Math.Cos(2 * Math.PI * i / n);
                sin[i] = Math.Sin(2 * Math.PI * i / n);
            }

            for (int k = 0; k < n; ++k)
            {
                double sumR = 0;
                double sumI = 0;
                int index = 0;
                for (int j = 0; j < n; ++j)
                {
                    // (a + bi)(cos - i sin) = (a cos + b sin) + (b cos - a sin)i
                    sumR += inR[j] * cos[index] + inI[j] * sin[index];
                    sumI += inI[j] * cos[index] - inR[j] * sin[index];
                    index += k;
                    if (index >= n)
                    {
                        index -= n;
                    }
                }
                outR[k] = (float)sumR;
                outI[k] = (float)sumI;
            }
        }
    }
}
