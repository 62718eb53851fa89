/*
 * Turns a bitmap into three per-channel 2D spectra and back. FromImage reads each pixel's red,
 * green and blue levels into real samples, optionally as logs, and runs FourierTransform2D on each
 * channel. The spectra, stored row-major with Width and Height, are then either drawn as a
 * log-scaled magnitude image by GetSpectrumBitmap or inverted by ToOriginalBitmap. Passing exp to
 * ToOriginalBitmap reverses the log taken when FromImage got log. Progress from the three channel
 * passes is merged into one range of three times each channel's maximum.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace FourierTransform
{
    public class FourierImage
    {
        /// <summary>
        /// Spectrum of one colour channel, indexed y * Width + x; with Width 4, bin (1, 2) is at
        /// index 9.
        /// </summary>
        public List<Complex> ValuesR;
        public List<Complex> ValuesG;
        public List<Complex> ValuesB;
        public int Width;
        public int Height;

        /// <summary>
        /// The image is copied into a new Bitmap so its bits can be locked as 32-bit pixels
        /// whatever the source format; the copy is disposed once the samples are read.
        /// </summary>
        public static unsafe FourierImage FromImage(Image img, bool log, BoolEvent shouldCancel, ProgressChangedEvent progChange)
        {
            FourierImage result = new FourierImage();
            result.Width = img.Width;
            result.Height = img.Height;
            Bitmap bufferBitmap = new Bitmap(img);
            BitmapData bufferBitmapData = bufferBitmap.LockBits(new Rectangle(0, 0, bufferBitmap.Width, bufferBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            List<Complex> bufferValuesR = new List<Complex>(img.Width * img.Height);
            List<Complex> bufferValuesG = new List<Complex>(img.Width * img.Height);
            List<Complex> bufferValuesB = new List<Complex>(img.Width * img.Height);
            for (int y = 0; y < result.Height; ++y)
            {
                // Stride is used instead of Width * 4 because rows can be padded.
                int* row = (int*)((byte*)bufferBitmapData.Scan0 + (bufferBitmapData.Stride) * y);
                for (int x = 0; x < result.Width; ++x)
                {
                    if (log)
                    {
                        // Each level is taken as (level + 1) / 256, so a zero channel still has a
                        // finite log; exp of the result times 255 truncates back to the level.
                        bufferValuesR.Add(Complex.FromReal((float)Math.Log((((row[x] & 0x00FF0000) >> 16) + 1) / 256.0f)));
                        bufferValuesG.Add(Complex.FromReal((float)Math.Log((((row[x] & 0x0000FF00) >> 8) + 1) / 256.0f)));
                        bufferValuesB.Add(Complex.FromReal((float)Math.Log(((row[x] & 0x000000FF) + 1) / 256.0f)));
                    }
                    else
                    {
                        // Without log, levels map linearly into 0..1, so 255 becomes 1.0 and 128
                        // about 0.502; red sits in bits 16-23, green in 8-15 and blue in 0-7 of
                        // each pixel int.
                        bufferValuesR.Add(Complex.FromReal(((row[x] & 0x00FF0000) >> 16) / 255.0f));
                        bufferValuesG.Add(Complex.FromReal(((row[x] & 0x0000FF00) >> 8) / 255.0f));
                        bufferValuesB.Add(Complex.FromReal((row[x] & 0x000000FF) / 255.0f));
                    }
                }
            }
            bufferBitmap.UnlockBits(bufferBitmapData);
            bufferBitmap.Dispose();

            // Each channel reports progress as one third of a shared range: with max = Height +
            // Width, red maps to 0..max, green is offset by max and blue by twice max, all out of
            // 3 * max. A 100x50 image gives max 150, so green's row 10 reports 160 of 450.
            FourierTransform.FourierTransform2D(bufferValuesR, result.Width, result.Height, out result.ValuesR, shouldCancel, (int value, int max) => { progChange(value, max * 3); });
            FourierTransform.FourierTransform2D(bufferValuesG, result.Width, result.Height, out result.ValuesG, shouldCancel, (int value, int max) => { progChange(value + max, max * 3); });
            FourierTransform.FourierTransform2D(bufferValuesB, result.Width, result.Height, out result.ValuesB, shouldCancel, (int value, int max) => { progChange(value + max * 2, max * 3); });

            return result;
        }

        public unsafe Bitmap GetSpectrumBitmap(float ample)
        {
            Bitmap result = new Bitmap(Width, Height);
            BitmapData resultData = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);

            for (int y = 0; y < Height; ++y)
            {
                int* row = (int*)((byte*)resultData.Scan0 + resultData.Stride * y);

                // Rows and columns are rotated by half their size so the zero-frequency bin lands
                // in the centre: with Height 8, output row 4 reads bin row 0 and output row 0
                // reads bin row 4.
                int yCent = y - Height / 2;
                if (yCent < 0)
                {
                    yCent += Height;
                }
                
                for (int x = 0; x < Width; ++x)
                {
                    int xCent = x - Width / 2;
                    if (xCent < 0)
                    {
                        xCent += Width;
                    }

                    int red, green, blue;
                    
                    Complex originalComplexR = ValuesR[yCent * Width + xCent];
                    // Magnitudes are drawn as log(|v| + 1) * 255 * ample, capped at 255; since |v|
                    // + 1 is at least 1 the log is never negative. With |v| = 0.5 and ample 1, ln
                    // 1.5 = 0.405 gives 103.
                    red = Math.Min((int)Math.Round(Math.Log(originalComplexR.GetLength() + 1) * 255 * ample), 255);

                    Complex originalComplexG = ValuesG[yCent * Width + xCent];
                    green = Math.Min((int)Math.Round(Math.Log(originalComplexG.GetLength() + 1) * 255 * ample), 255);

                    Complex originalComplexB = ValuesB[yCent * Width + xCent];
                    blue = Math.Min((int)Math.Round(Math.Log(originalComplexB.GetLength() + 1) * 255 * ample), 255);

                    row[x] = Color.FromArgb(red, green, blue).ToArgb();
                }
            }

            result.UnlockBits(resultData);
            return result;
        }

        /// <summary>
        /// Inverts without the exp step, without cancellation and without progress reporting.
        /// </summary>
        public Bitmap ToOriginalBitmap()
        {
            return ToOriginalBitmap(false, null, null);
        }

        public unsafe Bitmap ToOriginalBitmap(bool exp, BoolEvent shouldCancel, ProgressChangedEvent progChange)
        {
            Bitmap result = new Bitmap(Width, Height);

            List<Complex> valuesR;
            // Progress is invoked only when progChange is not null, and is split into thirds per
            // channel as in FromImage.
            FourierTransform.InverseFourierTransform2D(ValuesR, Width, Height, out valuesR, shouldCancel, (int value, int max) => { progChange?.Invoke(value, max * 3); });
            List<Complex> valuesG;
            FourierTransform.InverseFourierTransform2D(ValuesG, Width, Height, out valuesG, shouldCancel, (int value, int max) => { progChange?.Invoke(value + max, max * 3); });
            List<Complex> valuesB;
            FourierTransform.InverseFourierTransform2D(ValuesB, Width, Height, out valuesB, shouldCancel, (int value, int max) => { progChange?.Invoke(value + max * 2, max * 3); });

            BitmapData resultBitmapData = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            for (int y = 0; y < Height; ++y)
            {
                int* row = (int*)((byte*)resultBitmapData.Scan0 + resultBitmapData.Stride * y);
                for (int x = 0; x < Width; ++x)
                {
                    if (exp)
                    {
                        // Reverses the log taken in FromImage; exp is always positive, so only the
                        // upper cap at 255 is applied before truncation to int.
                        row[x] = Color.FromArgb((int)Math.Min(Math.Exp(valuesR[y * Width + x].RealPart) * 0xFF, 0xFF), (int)Math.Min(Math.Exp(valuesG[y * Width + x].RealPart) * 0xFF, 0xFF), (int)Math.Min(Math.Exp(valuesB[y * Width + x].RealPart) * 0xFF, 0xFF)).ToArgb();
                    }
                    else
                    {
                        // Only the real part is used. Values scale back by 255 and are clamped to
                        // 0..255, so 1.0 and 1.1 give 255 and -0.1 gives 0.
                        row[x] = Color.FromArgb((int)Math.Min(Math.Max(valuesR[y * Width + x].RealPart * 0xFF, 0), 0xFF), (int)Math.Min(Math.Max(valuesG[y * Width + x].RealPart * 0xFF, 0), 0xFF), (int)Math.Min(Math.Max(valuesB[y * Width + x].RealPart * 0xFF, 0), 0xFF)).ToArgb();
                    }
                }
            }
            result.UnlockBits(resultBitmapData);

            return result;
        }
    }
}
