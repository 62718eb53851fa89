/*
 * Runs discrete Fourier transforms on lists of Complex values, in one dimension through
 * Fourier.FourierTransform and in two dimensions over a row-major grid. Each 1D call copies the
 * list into separate real and imaginary float arrays, pins them for the call, and rebuilds a list
 * from the output arrays. The 2D methods poll an optional cancel callback after each row or column
 * and report progress as lines done out of width + height. The forward 2D method transforms rows
 * then columns; the inverse runs columns first, then rows.
 */
using System;
using System.Collections.Generic;

namespace FourierTransform
{
    /// <summary>
    /// Polled after each row or column of a 2D transform; returning true stops it.
    /// </summary>
    public delegate bool BoolEvent();
    public delegate void NotifyEvent();
    public delegate void ProgressChangedEvent(int value, int max);

    public static class FourierTransform
    {
        public static unsafe void FourierTransform1D(List<Complex> inputValues, List<Complex> outValues)
        {
            float[] inR = new float[inputValues.Count];
            float[] inI = new float[inputValues.Count];
            for (int i = 0; i < inputValues.Count; ++i)
            {
                inR[i] = inputValues[i].RealPart;
                inI[i] = inputValues[i].ImaginePart;
            }

            float[] outR = new float[inputValues.Count];
            float[] outI = new float[inputValues.Count];
            fixed (float* pInR = inR, pInI = inI, pOutR = outR, pOutI = outI)
            {
                Fourier.FourierTransform(inputValues.Count, pInR, pInI, pOutR, pOutI);
            }

            // outValues is cleared first, so one list can be reused across calls, as the 2D
            // methods do.
            outValues.Clear();
            // Outputs are multiplied by 1 / N, the list length, in the forward direction only.
            // Applied along rows and then columns of a grid, the total factor is 1 / (width *
            // height).
            Complex mulAmple = Complex.FromReal(1.0f / inputValues.Count);
            for (int i = 0; i < inputValues.Count; ++i)
            {
                Complex result;
                result.RealPart = outR[i];
                result.ImaginePart = outI[i];
                result *= mulAmple;
                outValues.Add(result);
            }
        }
        public static unsafe void InverseFourierTransform1D(List<Complex> inputValues, List<Complex> outputValues)
        {
            float[] inR = new float[inputValues.Count];
            float[] inI = new float[inputValues.Count];
            for (int i = 0; i < inputValues.Count; ++i)
            {
                inR[i] = inputValues[i].RealPart;
                // If Fourier.FourierTransform is an unscaled forward transform, negating imaginary
                // parts before and after it yields the inverse through inverse(X) =
                // conj(forward(conj(X))) / N. The / N is left out because the forward method
                // already applied it.
                inI[i] = -inputValues[i].ImaginePart;
            }

            float[] outR = new float[inputValues.Count];
            float[] outI = new float[inputValues.Count];
            fixed (float* pInR = inR, pInI = inI, pOutR = outR, pOutI = outI)
            {
                Fourier.FourierTransform(inputValues.Count, pInR, pInI, pOutR, pOutI);
            }
            
            outputValues.Clear();
            for (int i = 0; i < inputValues.Count; ++i)
            {
                Complex result;
                result.RealPart = outR[i];
                result.ImaginePart = -outI[i];
                outputValues.Add(result);
            }
        }
        public static bool FourierTransform2D(List<Complex> values, int width, int height, out List<Complex> result)
        {
            return FourierTransform2D(values, width, height, out result, null, null);
        }
        public static bool FourierTransform2D(List<Complex> values, int width, int height, out List<Complex> result, BoolEvent shouldCancel, ProgressChangedEvent progChange)
        {
            List<Complex> buffer = new List<Complex>(width);
            List<Complex> bufferResult = new List<Complex>(width);
            result = new List<Complex>(width * height);

            // Rows are transformed first and appended to result in order, so after this loop
            // result is row-major with every row transformed.
            for (int row = 0; row < height; ++row)
            {
                buffer.Clear();
                for (int x = 0; x < width; ++x)
                {
                    buffer.Add(values[row * width + x]);
                }
                FourierTransform1D(buffer, bufferResult);
                for (int x = 0; x < width; ++x)
                {
                    result.Add(bufferResult[x]);
                }

                // On cancel the method returns false, with result only partly transformed.
                if (shouldCancel != null && shouldCancel())
                    return false;
                progChange?.Invoke(row, height + width);
            }

            List<Complex> column = new List<Complex>(height);
            for (int x = 0; x < width; ++x)
            {
                column.Clear();
                for (int row = 0; row < height; ++row)
                {
                    // Columns are gathered from the row-transformed result and written back in
                    // place, so the row pass must finish first.
                    column.Add(result[row * width + x]);
                }
                FourierTransform1D(column, bufferResult);
                for (int row = 0; row < height; ++row)
                {
                    result[row * width + x] = bufferResult[row];
                }

                if (shouldCancel != null && shouldCancel())
                    return false;
                progChange?.Invoke(x + height, height + width);
            }
            
            return true;
        }
        public static bool InverseFourierTransform2D(List<Complex> input, int width, int height, out List<Complex> result)
        {
            return InverseFourierTransform2D(input, width, height, out result, null, null);
        }
        public static bool InverseFourierTransform2D(List<Complex> input, int width, int height, out List<Complex> result, BoolEvent shouldCancel, ProgressChangedEvent progChange)
        {
            // result starts as a copy of input so that its indices exist for the column pass to
            // assign into; that pass reads from input and writes to result.
            result = new List<Complex>(input);
            List<Complex> column = new List<Complex>(height);
            List<Complex> buffer = new List<Complex>(height);

            for (int x = 0; x < width; ++x)
            {
                buffer.Clear();
                for (int y = 0; y < height; ++y)
                {
                    buffer.Add(input[y * width + x]);
                }
                InverseFourierTransform1D(buffer, column);
                for (int y = 0; y < height; ++y)
                {
                    result[y * width + x] = column[y];
                }

                if (shouldCancel != null && shouldCancel())
                    return false;
                progChange?.Invoke(x, width + height);
            }

            // The row pass reads the column-transformed values from result and overwrites each row
            // in place.
            List<Complex> row = new List<Complex>(width);
            for (int y = 0; y < height; ++y)
            {
                row.Clear();
                for (int x = 0; x < width; ++x)
                {
                    row.Add(result[y * width + x]);
                }
                InverseFourierTransform1D(row, column);
                for (int x = 0; x < width; ++x)
                {
                    result[y * width + x] = column[x];
                }

                if (shouldCancel != null && shouldCancel())
                    return false;
                // Columns report x and rows report y + width, so progress runs from 0 up to width
                // + height - 1.
                progChange?.Invoke(y + width, width + height);
            }
            return true;
        }
    }
}
