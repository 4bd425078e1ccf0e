// Stand-in for the easing-functions library (Easing.Functions / Easing.Interpolate) the tween code uses.
using System;

public static class Easing
{
    public enum Functions
    {
        Linear,
        QuadraticEaseIn,
        QuadraticEaseOut,
        QuadraticEaseInOut,
        CircularEaseOut,
        BackEaseOut
    }

    public static float Interpolate(float p, Functions function)
    {
        switch (function)
        {
            case Functions.QuadraticEaseIn: return p * p;
            case Functions.QuadraticEaseOut: return -(p * (p - 2));
            case Functions.QuadraticEaseInOut: return p < 0.5f ? 2 * p * p : -2 * p * p + 4 * p - 1;
            case Functions.CircularEaseOut: return (float)Math.Sqrt((2 - p) * p);
            case Functions.BackEaseOut:
                float f = 1 - p;
                return 1 - (f * f * f - f * (float)Math.Sin(f * Math.PI));
            default: return p;
        }
    }
}
