// Stand-in for the game's Assets.Code.Math types, written from the add-on's callers.
using System;

namespace Assets.Code.Math
{
    /// <summary>
    /// Stand-in for the game's MathUtils.
    /// </summary>
    public class MathUtils
    {
        public static bool IsEqual(float value, float other)
        {
            return System.Math.Abs(value - other) < 0.0001f;
        }

        public static int RoundToInt(float value)
        {
            return (int)System.Math.Round(value, MidpointRounding.AwayFromZero);
        }
    }
}
