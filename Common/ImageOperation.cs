/*
 * Pixel-level helpers that lock GDI+ bitmaps, read each pixel as one packed 32-bit integer and
 * write results into a new bitmap, leaving the inputs unchanged. ImageMaskTransform applies a 3×3
 * weighted kernel, ImageSingleTransform hands each pixel to a callback, and MergeBitmap combines
 * two equally sized bitmaps pixel by pixel. The first two split channels with getR, getG and getB,
 * clamp through Clampf and repack the pixel with alpha 255.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Common {
    public static class ImageOperation {
        public delegate void TransformDelegate (ref float r, ref float g, ref float b, int x, int y);
        /// <summary>
        /// Receives the filtered channels along with the unfiltered centre pixel's channels, so a
        /// caller can blend or compare the two before clamping.
        /// </summary>
        public delegate void PostProcessDelegate (ref float r, ref float g, ref float b, float srcR, float srcG, float srcB);

        /// <summary>
        /// Returns max for values above it, min for values below it, otherwise f; for example
        /// Clampf(300, 0, 255) is 255.
        /// </summary>
        public static float Clampf (float f, float min, float max) {
            if (f > max)
                return max;
            if (f < min)
                return min;
            return f;
        }

        public static unsafe Bitmap ImageMaskTransform (Bitmap bitmap, float[] mask, PostProcessDelegate postProc) {
            // Copying the source gives a destination of the same size; every pixel in it is then
            // overwritten.
            Bitmap dst = new Bitmap(bitmap);

            BitmapData bitmap_data = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format32bppRgb
            );

            BitmapData dst_data = dst.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.WriteOnly,
                PixelFormat.Format32bppRgb
            );

            // The divisor is the sum of absolute weights, so negative weights add to it too: nine
            // weights of 1 give 9 and a plain average, while eight weights of -1 around a centre
            // of 9 give 17.
            float mask_total = 0;

            for (int i = 0; i < 9; i++) {
                mask_total += Math.Abs(mask[i]);
            }

            for (int y = 0; y < bitmap.Height; y++) {
                int minus_y = y - 1;
                int plus_y = y + 1;

                // Neighbours past an edge are clamped to the edge row or column, so border pixels
                // reuse their own values instead of reading outside the buffer.
                if (minus_y < 0) minus_y = 0;
                if (plus_y >= bitmap.Height) plus_y = bitmap.Height - 1;

                // Stride is the byte length of one row; casting the row start to int* makes each
                // element one whole pixel.
                int* row_minus_y = (int*) ((byte*) bitmap_data.Scan0 + bitmap_data.Stride * minus_y);
                int* row_plus_y = (int*) ((byte*) bitmap_data.Scan0 + bitmap_data.Stride * plus_y);

                int* row_y = (int*) ((byte*) bitmap_data.Scan0 + bitmap_data.Stride * y);

                int* dst_row_y = (int*) ((byte*) dst_data.Scan0 + dst_data.Stride * y);

                for (int x = 0; x < bitmap.Width; x++) {
                    int minus_x = x - 1;
                    int plus_x = x + 1;

                    if (minus_x < 0) minus_x = 0;
                    if (plus_x >= bitmap.Width) plus_x = bitmap.Width - 1;

                    float r = 
                        getR(row_minus_y[minus_x]) * mask[0] + getR(row_minus_y[x   ]) * mask[1] + getR(row_minus_y[plus_x  ]) * mask[2] +
                        getR(row_y      [minus_x]) * mask[3] + getR(row_y      [x   ]) * mask[4] + getR(row_y      [plus_x  ]) * mask[5] +
                        getR(row_plus_y [minus_x]) * mask[6] + getR(row_plus_y [x   ]) * mask[7] + getR(row_plus_y [plus_x  ]) * mask[8];
                    r /= mask_total;

                    float g =
                        getG(row_minus_y[minus_x]) * mask[0] + getG(row_minus_y[x   ]) * mask[1] + getG(row_minus_y[plus_x  ]) * mask[2] +
                        getG(row_y      [minus_x]) * mask[3] + getG(row_y      [x   ]) * mask[4] + getG(row_y      [plus_x  ]) * mask[5] +
                        getG(row_plus_y [minus_x]) * mask[6] + getG(row_plus_y [x   ]) * mask[7] + getG(row_plus_y [plus_x  ]) * mask[8];
                    g /= mask_total;

                    float b =
                        getB(row_minus_y[minus_x]) * mask[0] + getB(row_minus_y[x   ]) * mask[1] + getB(row_minus_y[plus_x  ]) * mask[2] +
                        getB(row_y      [minus_x]) * mask[3] + getB(row_y      [x   ]) * mask[4] + getB(row_y      [plus_x  ]) * mask[5] +
                        getB(row_plus_y [minus_x]) * mask[6] + getB(row_plus_y [x   ]) * mask[7] + getB(row_plus_y [plus_x  ]) * mask[8];
                    b /= mask_total;


                    // postProc runs before clamping, so it sees raw filtered values that can lie
                    // outside 0–255.
                    if (postProc != null)
                        postProc (ref r, ref g, ref b, getR(row_y[x]), getG(row_y[x]), getB(row_y[x]));

                    r = Clampf(r, 0, 255);
                    g = Clampf(g, 0, 255);
                    b = Clampf(b, 0, 255);

                    // The (int) casts truncate, so 127.9 becomes 127; FromArgb with three channels
                    // sets alpha to 255.
                    dst_row_y[x] = Color.FromArgb((int)r, (int)g, (int)b).ToArgb();
                }
            }

            dst.UnlockBits(dst_data);
            bitmap.UnlockBits(bitmap_data);

            return dst;
        }

        /// <summary>
        /// Unlike the mask path, postProc is called here without a null check, so a callback is
        /// required; it also gets the pixel's x and y for position-dependent edits.
        /// </summary>
        public static unsafe Bitmap ImageSingleTransform(Bitmap bitmap, TransformDelegate postProc) {
            Bitmap dst = new Bitmap(bitmap);

            BitmapData bitmap_data = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format32bppRgb
            );

            BitmapData dst_data = dst.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.WriteOnly,
                PixelFormat.Format32bppRgb
            );

            for (int y = 0; y < bitmap.Height; y++) {
                int* row_y = (int*)((byte*)bitmap_data.Scan0 + bitmap_data.Stride * y);
                int* dst_row_y = (int*)((byte*)dst_data.Scan0 + dst_data.Stride * y);

                for (int x = 0; x < bitmap.Width; x++) {
                    float r = getR (row_y [x]);
                    float g = getG (row_y [x]);
                    float b = getB (row_y [x]);

                    postProc (ref r, ref g, ref b, x, y);

                    r = Clampf(r, 0, 255);
                    g = Clampf(g, 0, 255);
                    b = Clampf(b, 0, 255);

                    dst_row_y[x] = Color.FromArgb((int)r, (int)g, (int)b).ToArgb();
                }
            }
            dst.UnlockBits(dst_data);
            bitmap.UnlockBits(bitmap_data);
            return dst;

        }

        /// <summary>
        /// In the locked 32-bit format an int reads as 0xXXRRGGBB, so red is bits 16–23, green bits
        /// 8–15 and blue bits 0–7, and masking with 0xff isolates each byte.
        /// </summary>
        private delegate int IntInt (int val);
        private static IntInt getR = (int val) => { return (val >> 16) & 0xff; };
        private static IntInt getG = (int val) => { return (val >> 8) & 0xff; };
        private static IntInt getB = (int val) => { return val & 0xff; };

        public delegate void MergeOperator (Color c1, Color c2, out Color rc);

        public static unsafe Bitmap MergeBitmap (Bitmap b1, Bitmap b2, MergeOperator op) {
            // Mismatched sizes throw before any bitmap is locked.
            if (b1.Size != b2.Size)
                throw new Exception();

            Bitmap dst = new Bitmap(b1.Width, b1.Height);
            BitmapData p1 = b1.LockBits(new Rectangle(0, 0, b1.Width, b1.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            BitmapData p2 = b2.LockBits(new Rectangle(0, 0, b1.Width, b1.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            BitmapData pd = dst.LockBits(new Rectangle(0, 0, b1.Width, b1.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);

            for (int y = 0; y < b1.Height; y++) {
                // All three bitmaps share the same width and are locked as 32-bit, so one stride
                // addresses a row in each.
                int* r1 = (int*)((byte*)p1.Scan0 + pd.Stride * y);
                int* r2 = (int*)((byte*)p2.Scan0 + pd.Stride * y);
                int* rd = (int*)((byte*)pd.Scan0 + pd.Stride * y);

                for (int x = 0; x < b1.Width; x++) {
                    Color c1 = Color.FromArgb(r1[x]);
                    Color c2 = Color.FromArgb(r2[x]);
                    Color rc; // result color

                    // The operator sees whole Color values, alpha included, and the colour it
                    // writes through out is stored as is.
                    op(c1, c2, out rc);

                    rd[x] = rc.ToArgb();
                }
            }

            b1.UnlockBits(p1);
            b2.UnlockBits(p2);
            dst.UnlockBits(pd);

            return dst;
        }
    }
}
