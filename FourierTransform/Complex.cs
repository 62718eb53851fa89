/*
 * A mutable single-precision complex number with construction from a real, magnitude, addition,
 * complex product and scaling by a real. The transforms and the image code hold pixel samples and
 * spectrum bins in it.
 */
using System;

namespace FourierTransform
{
    public struct Complex
    {
        public float RealPart;
        public float ImaginePart;

        public static Complex FromReal(float num)
        {
            Complex result;
            result.RealPart = num;
            result.ImaginePart = 0.0f;
            return result;
        }

        public float GetLength()
        {
            return (float)Math.Sqrt(RealPart * RealPart + ImaginePart * ImaginePart);
        }

        public static Complex operator +(Complex lhs, Complex rhs)
        {
            Complex result;
            result.RealPart = lhs.RealPart + rhs.RealPart;
            result.ImaginePart = lhs.ImaginePart + rhs.ImaginePart;
            return result;
        }

        /// <summary>
        /// Uses (a+bi)(c+di) = (ac-bd) + (ad+bc)i; for example (1+2i)(3+4i) gives -5+10i.
        /// </summary>
        public static Complex operator *(Complex lhs, Complex rhs)
        {
            Complex result;
            result.RealPart = lhs.RealPart * rhs.RealPart - lhs.ImaginePart * rhs.ImaginePart;
            result.ImaginePart = lhs.RealPart * rhs.ImaginePart + lhs.ImaginePart * rhs.RealPart;
            return result;
        }

        public static Complex operator *(Complex lhs, float rhs)
        {
            Complex result;
            result.RealPart = lhs.RealPart * rhs;
            result.ImaginePart = lhs.ImaginePart * rhs;
            return result;
        }
    }
}
