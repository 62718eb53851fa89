/*
 * Unit tests for the picture libraries: the Fourier image and the one-dimensional transforms, the
 * histogram with its equalization map, and the per-pixel, mask and merge operations. Each test
 * builds a small bitmap pixel by pixel with Picture and runs one library call. It then checks
 * exact pixel values, or compares whole pictures with AssertSamePicture. Expected numbers are
 * worked out beside them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Common;
using FourierTransform;
using ImageSpaceFiltersPlugin;
using Xunit;

namespace ImageProcesser.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// color is called once per pixel with (x, y), row by row; three-argument FromArgb colours
        /// come out opaque.
        /// </summary>
        private static Bitmap Picture(int width, int height, Func<int, int, Color> color)
        {
            Bitmap bmp = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bmp.SetPixel(x, y, color(x, y));
            return bmp;
        }

        /// <summary>
        /// Only R, G and B are compared, each within tolerance; a tolerance of 1 absorbs rounding
        /// in the float round trips.
        /// </summary>
        private static void AssertSamePicture(Bitmap expected, Bitmap actual, int tolerance)
        {
            Assert.Equal(expected.Size, actual.Size);
            for (int y = 0; y < expected.Height; y++)
                for (int x = 0; x < expected.Width; x++)
                {
                    Color e = expected.GetPixel(x, y), a = actual.GetPixel(x, y);
                    Assert.True(Math.Abs(e.R - a.R) <= tolerance && Math.Abs(e.G - a.G) <= tolerance && Math.Abs(e.B - a.B) <= tolerance,
                        $"({x},{y}): expected {e}, got {a}");
                }
        }

        [Fact]
        public void FourierImageRoundTripGivesThePictureBackWithProgressWithinItsMax()
        {
            // Taller than wide, so a row pass that counts from the wrong offset overruns the max.
            Bitmap original = Picture(3, 5, (x, y) => Color.FromArgb(40 * x + 10, 30 * y + 20, (x * y * 17) % 256));
            // Each progress callback fails the test if a reported value falls outside 0 to max -
            // 1.
            FourierImage image = FourierImage.FromImage(original, false, null, (value, max) => Assert.InRange(value, 0, max - 1));
            Bitmap back = image.ToOriginalBitmap(false, null, (value, max) => Assert.InRange(value, 0, max - 1));
            AssertSamePicture(original, back, 1);
        }

        [Fact]
        public void FourierImageLogThenExpGivesThePictureBack()
        {
            // Red is 0 in the first column, a level whose log must stay finite.
            Bitmap original = Picture(4, 3, (x, y) => Color.FromArgb(60 * x, 70 * y + 30, 255 - 50 * x));
            FourierImage image = FourierImage.FromImage(original, true, null, (value, max) => { });
            // The return trip is given no progress callback at all.
            AssertSamePicture(original, image.ToOriginalBitmap(true, null, null), 1);
        }

        [Fact]
        public void SpectrumOfAFlatPictureIsBrightAtTheCentreOnly()
        {
            FourierImage image = FourierImage.FromImage(Picture(6, 4, (x, y) => Color.White), false, null, (value, max) => { });
            // For a flat picture only the constant term is non-zero, and the spectrum shifts it to
            // (width / 2, height / 2) = (3, 2).
            Bitmap spectrum = image.GetSpectrumBitmap(1);
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 6; x++)
                    Assert.Equal(x == 3 && y == 2 ? 177 : 0, (int)spectrum.GetPixel(x, y).R);
        }

        [Fact]
        public void OneDimensionalTransformGivesKnownValuesAndTheInverseUndoesIt()
        {
            List<Complex> input = new List<Complex> { Complex.FromReal(1), Complex.FromReal(2), Complex.FromReal(3) };
            List<Complex> spectrum = new List<Complex>();
            FourierTransform.FourierTransform.FourierTransform1D(input, spectrum);
            // DFT of (1, 2, 3) is (6, -1.5 + 0.866i, -1.5 - 0.866i), divided by 3.
            float[,] expected = { { 2, 0 }, { -0.5f, 0.288675f }, { -0.5f, -0.288675f } };
            for (int k = 0; k < 3; k++)
            {
                // 0.866 / 3 is about 0.288675; comparisons are to four decimal places.
                Assert.Equal(expected[k, 0], spectrum[k].RealPart, 4);
                Assert.Equal(expected[k, 1], spectrum[k].ImaginePart, 4);
            }

            List<Complex> back = new List<Complex>();
            FourierTransform.FourierTransform.InverseFourierTransform1D(spectrum, back);
            for (int k = 0; k < 3; k++)
            {
                // Values come back as 1, 2 and 3, so the inverse does not divide by the length
                // again.
                Assert.Equal(k + 1, back[k].RealPart, 4);
                Assert.Equal(0, back[k].ImaginePart, 4);
            }
        }

        [Fact]
        public void HistogramCountsEachChannelAndEqualizationSpreadsTheLevels()
        {
            // Grey levels 10, 10, 20, 30.
            int[] levels = { 10, 10, 20, 30 };
            Histogram histogram = new Histogram(Picture(4, 1, (x, y) => Color.FromArgb(levels[x], levels[x], levels[x])));
            Assert.Equal(2, histogram.GetValuesR(10));
            Assert.Equal(1, histogram.GetValuesG(20));
            Assert.Equal(0, histogram.GetValuesB(15));
            // Blue 10 occurs twice, more than any other level.
            Assert.Equal(2, histogram.GetMaxB());

            // Bars rise from the bottom: level 10 fills the height, level 20 half of it.
            Bitmap drawn = histogram.DrawHistogram(256, 30, Color.Black, Histogram.HistogramChannel.G);
            // Alpha 255 marks a drawn bar and 0 untouched background. The highest count, 2, fills
            // all 30 rows at level 10, while count 1 at level 20 reaches the bottom row but not
            // the top.
            Assert.Equal(255, drawn.GetPixel(10, 0).A);
            Assert.Equal(255, drawn.GetPixel(20, 29).A);
            Assert.Equal(0, drawn.GetPixel(20, 0).A);

            // The first level maps to 0, the last to 255, the middle by its cumulative count.
            histogram.ComputeEqualizationMap(4, 1);
            Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), histogram.MapColor(Color.FromArgb(10, 10, 10)).ToArgb());
            // Red 20 gives (3 - 2) / (4 - 2) * 255 = 127.5, rounded to 128; green 30 is the last
            // level, so 255; blue 10 is the first, so 0.
            Assert.Equal(Color.FromArgb(128, 255, 0).ToArgb(), histogram.MapColor(Color.FromArgb(20, 30, 10)).ToArgb());
        }

        [Fact]
        public void ImageMaskTransformAveragesNeighboursAndRepeatsEdges()
        {
            // One bright column at x = 1 of a 3 x 2 picture.
            Bitmap bmp = Picture(3, 2, (x, y) => x == 1 ? Color.FromArgb(90, 180, 0) : Color.Black);
            float[] box = { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
            Bitmap result = ImageOperation.ImageMaskTransform(bmp, box, null);
            // At the left edge column 0 is counted twice and column 1 once: 90 * 3 / 9.
            Assert.Equal(Color.FromArgb(30, 60, 0).ToArgb(), result.GetPixel(0, 0).ToArgb());
            // On the bottom row the rows repeat too, so the bright column again adds 3 cells: 90 *
            // 3 / 9 = 30 and 180 * 3 / 9 = 60.
            Assert.Equal(Color.FromArgb(30, 60, 0).ToArgb(), result.GetPixel(1, 1).ToArgb());

            // postProc sees the source pixel, and its result is clamped afterwards.
            Bitmap edge = ImageOperation.ImageMaskTransform(bmp, new float[] { 0, -1, 0, -1, 4, -1, 0, -1, 0 },
                (ref float r, ref float g, ref float b, float sr, float sg, float sb) => { r = sr + 1000; g = -5; });
            // At (1, 0) red becomes 90 + 1000 and is clamped to 255, green is clamped from -5 to
            // 0, and blue keeps the mask's 0.
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), edge.GetPixel(1, 0).ToArgb());
        }

        [Fact]
        public void ImageSingleTransformPassesCoordinatesAndClamps()
        {
            Bitmap bmp = Picture(3, 2, (x, y) => Color.FromArgb(100, 200, 50));
            Bitmap result = ImageOperation.ImageSingleTransform(bmp, (ref float r, ref float g, ref float b, int x, int y) =>
            {
                r = x * 10 + y;
                g += 100;
                b -= 80;
            });
            // At (2, 1): red is 2 * 10 + 1 = 21, green 200 + 100 is clamped to 255, and blue 50 -
            // 80 is clamped to 0.
            Assert.Equal(Color.FromArgb(21, 255, 0).ToArgb(), result.GetPixel(2, 1).ToArgb());
            // The source keeps its pixel, so the transform writes to a new bitmap.
            Assert.Equal(Color.FromArgb(100, 200, 50).ToArgb(), bmp.GetPixel(2, 1).ToArgb());
        }

        [Fact]
        public void MergeBitmapCombinesPixelsAndRefusesASizeMismatch()
        {
            Bitmap a = Picture(3, 2, (x, y) => Color.FromArgb(10 * x, 0, 0));
            Bitmap b = Picture(3, 2, (x, y) => Color.FromArgb(0, 20 * y, 0));
            Bitmap merged = ImageOperation.MergeBitmap(a, b, (Color c1, Color c2, out Color rc) => rc = Color.FromArgb(c1.R, c2.G, 7));
            // At (2, 1): red is 10 * 2 from a, green is 20 * 1 from b, and blue is the fixed 7.
            Assert.Equal(Color.FromArgb(20, 20, 7).ToArgb(), merged.GetPixel(2, 1).ToArgb());

            // 2 x 3 has as many pixels as 3 x 2 but a different shape, and is still rejected.
            Assert.ThrowsAny<Exception>(() => ImageOperation.MergeBitmap(a, new Bitmap(2, 3), (Color c1, Color c2, out Color rc) => rc = c1));
        }
    }
}
