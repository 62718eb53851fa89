/*
 * Counts how many pixels take each 0–255 value in the red, green and blue channels, keeping each
 * channel's peak count current. It then draws one channel as a bar chart or builds lookup tables
 * for histogram equalization. Colors must be registered first, through the bitmap constructor or
 * RegisterColor. ComputeEqualizationMap must then run before MapColor, because the map arrays stay
 * all zero until it does.
 */
using System;
using System.Drawing;

namespace ImageSpaceFiltersPlugin
{
    public class Histogram
    {
        public enum HistogramChannel { R, G, B };

        protected int[] dataR = new int[256];
        protected int[] dataG = new int[256];
        protected int[] dataB = new int[256];

        protected int[] mapR = new int[256];
        protected int[] mapG = new int[256];
        protected int[] mapB = new int[256];

        protected int maxR = 0;
        protected int maxG = 0;
        protected int maxB = 0;

        private void Init()
        {
            for (int i = 0; i < 256; i++)
                dataR[i] = dataG[i] = dataB[i] = 0;
        }

        public Histogram()
        {
            Init();
        }

        public Histogram(Bitmap bmp)
        {
            Init();
            // Each pixel's channel values arrive as floats and are truncated to int, because
            // Color.FromArgb takes ints in 0–255.
            Common.ImageOperation.ImageSingleTransform(bmp, (ref float r, ref float g, ref float b, int x, int y) =>
            {
                RegisterColor(Color.FromArgb((int)r, (int)g, (int)b));
            }
            ); 
        }

        public Bitmap DrawHistogram(int width, int height, Color c, HistogramChannel channel)
        {
            switch (channel)
            {
                case HistogramChannel.R:
                    return DrawHistogramInternal(width, height, c, dataR, maxR);
                case HistogramChannel.G:
                    return DrawHistogramInternal(width, height, c, dataG, maxG);
                case HistogramChannel.B:
                    return DrawHistogramInternal(width, height, c, dataB, maxB);
            }
            // Only reached for a channel value cast from an integer outside R, G and B.
            return null;
        }

        /// <summary>
        /// Splits the width into 256 equal columns and scales each bar against the channel's peak
        /// count, so the tallest bin fills the full height. For example, with width 512 bin 3 spans
        /// x 6 to 8.
        /// </summary>
        private Bitmap DrawHistogramInternal(int width, int height, Color c, int[] data, int max)
        {
            Bitmap ret = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(ret);
            SolidBrush brush = new SolidBrush(c);
            for(int i = 0; i < 256; i++)
            {
                float r1 = (float)i / 256 * width;
                float r2 = (float)(i + 1) / 256 * width;
                float h = (float)data[i] / max * height;
                // Bars are anchored at the bottom edge because image y grows downward.
                g.FillRectangle(brush, new RectangleF(r1, height - h, r2 - r1, h));
            }
            brush.Dispose();
            g.Dispose();
            return ret;
        }

        public void RegisterColor(Color c)
        {
            dataR[c.R]++;
            dataG[c.G]++;
            dataB[c.B]++;

            // Counts only ever grow, so comparing the just-incremented bin is enough to keep the
            // peak exact.
            if (dataR[c.R] > maxR)
                maxR = dataR[c.R];

            if (dataG[c.G] > maxG)
                maxG = dataG[c.G];

            if (dataB[c.B] > maxB)
                maxB = dataB[c.B];
        }

        public int GetMaxR()
        {
            return maxR;
        }
        public int GetMaxG()
        {
            return maxG;
        }
        public int GetMaxB()
        {
            return maxB;
        }

        public int GetValuesR(byte x)
        {
            return dataR[x];
        }

        public int GetValuesG(byte x)
        {
            return dataG[x];
        }

        public int GetValuesB(byte x)
        {
            return dataB[x];
        }

        /// <summary>
        /// n should equal the number of registered colors, so the cumulative sum reaches n and the
        /// top entry maps to 255.
        /// </summary>
        public void ComputeEqualizationMap(int w, int h)
        {
            int n = w * h;
            ComputeChannel(n, dataR, mapR);
            ComputeChannel(n, dataG, mapG);
            ComputeChannel(n, dataB, mapB);
        }

        public Color MapColor(Color cin)
        {
            return Color.FromArgb(mapR[cin.R], mapG[cin.G], mapB[cin.B]);
        }

        private void ComputeChannel(int n, int[] histogram, int[] map)
        {
            // Find minimum
            int min = 0;
            for(int i = 0; i < 256; i++)
            {
                if(histogram[i] != 0)
                {
                    // min holds the count of the lowest occupied bin, not a pixel value. For
                    // example, with n=4, one pixel at 10 and three at 20, min=1. Bin 10 then maps
                    // to 0 and bin 20 maps to (4-1)/(4-1)*255=255.
                    min = histogram[i];
                    break;
                }
            }

            // Compute accumulated histogram
            int sum = 0;
            for(int i = 0; i < 256; i++)
            {
                sum += histogram[i];
                map[i] = (int)Math.Round((float)(sum - min) / (n - min) * 255);
            }
        }
    }
}
