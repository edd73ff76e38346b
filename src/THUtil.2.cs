/*
 * Stateless static helpers for tile and pixel maths, angles, approximate float comparison,
 * frame-count clocks at 60 frames per second, snapping and wrapping values, converting between
 * absolute and relative paths through Uri, and choosing a blend state for a render type. Only
 * GetBlendState depends on outside state: some render types need blend states from
 * THGame.mGraphics.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THUtil
    {
        /// <summary>
        /// Applies max first and min last, so when min exceeds max the result is min.
        /// </summary>
        public static int ClampTile(int value, int min, int max)
        {
            value = Math.Min(value, max);
            value = Math.Max(value, min);

            return value;
        }

        /// <summary>
        /// Integer division truncates toward zero, e.g. (8, 0, 40, 16) becomes (0, 0, 2, 1),
        /// although pixels 8 to 47 touch three tiles of 16.
        /// </summary>
        public static void PixelBoundsToTileBounds(ref Rectangle bounds)
        {
            bounds.X = bounds.X / 16;
            bounds.Y = bounds.Y / 16;
            bounds.Width = bounds.Width / 16;
            bounds.Height = bounds.Height / 16;
        }

        public static float DegreesToRadians(float angle)
        {
            return (float)Math.PI * angle / 180.0f;
        }

        public static float RadiansToDegrees(float radians)
        {
            return radians * (180.0f / (float)Math.PI);
        }

        public static bool IsEqualFloat(float valueA, float valueB) { return IsEqualFloat(valueA, valueB, mEpsilon); }
        public static bool IsEqualVector2(Vector2 valueA, Vector2 valueB) { return IsEqualFloat(valueA.X, valueB.X) && IsEqualFloat(valueA.Y, valueB.Y); }
        public static bool IsEqualVector2(Vector2 valueA, Vector2 valueB, float epsilon) { return IsEqualFloat(valueA.X, valueB.X, epsilon) && IsEqualFloat(valueA.Y, valueB.Y, epsilon); }

        /// <summary>
        /// Uses strict less-than, so a difference exactly equal to precision counts as unequal.
        /// </summary>
        public static bool IsEqualFloat(float valueA, float valueB, float precision)
        {
            if (Math.Abs(valueA - valueB) < precision)
                return true;
            else
                return false;
        }

        /// <summary>
        /// At 60 frames per second, 3725 frames is 62 s and 5 frames, giving "00:01:02:05". Hours
        /// are not wrapped, so they can exceed two digits.
        /// </summary>
        public static string FramesToString(long totalFrames, bool displayFrames)
        {
            long totalSeconds = totalFrames / 60;
            int frames = (int)(totalFrames % 60);

            int seconds = (int)(totalSeconds % 60);
            long totalMinutes = totalSeconds / 60;

            int minutes = (int)(totalMinutes % 60);
            int hours = (int)(totalMinutes / 60);

            if (displayFrames)
                return hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2") + ":" + frames.ToString("D2");
            else
                return hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");

        }

        /// <summary>
        /// Truncates toward zero, e.g. (37, 16) gives 32 and (-5, 16) gives 0. An increment of 0
        /// throws DivideByZeroException.
        /// </summary>
        public static int SnapValue(int value, int increment)
        {
            int multiple = value / increment;
            return multiple * increment;
        }

        /// <summary>
        /// (7.3, 2) has overhang 1.3 ≥ 1, so the result is 6 + 2 = 8. Float % keeps the dividend's
        /// sign, so -7.3 gives overhang -1.3 and returns -6.
        /// </summary>
        public static float Round(float value, float increment)
        {
            var overhang = value % increment;

            value -= overhang;
            if (overhang >= increment * 0.5f)
                value += increment;

            return value;
        }

        /// <summary>
        /// Always adds a whole increment, even to exact multiples: (8, 2) gives 10, and (7.3, 2)
        /// gives 8.
        /// </summary>
        public static float Ceil(float value, float increment)
        {
            var overhang = value % increment;

            value -= overhang;
            value += increment;

            return value;
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        /// <summary>
        /// Maps into [min, max): Wrap(370, 0, 360) gives 10, Wrap(-30, 0, 360) gives 330, and max
        /// itself gives min.
        /// </summary>
        public static float Wrap(float val, float min, float max)
        {
            if (val < min || val >= max)
            {
                float Range = max - min;
                float Offset = val - min;
                float Mod = Offset % Range;

                if (val < min)
                {
                    return max - Math.Abs(Mod);
                }
                else
                {
                    return min + Mod;
                }
            }

            return val;
        }

        /// <summary>
        /// The trailing slash makes base_path's last segment count as a directory. The result is
        /// unescaped and uses the platform separator. Both arguments must be absolute, or Uri
        /// throws UriFormatException.
        /// </summary>
        public static string AbsoluteToRelative(string base_path, string abs_path)
        {
            Uri path = new Uri(abs_path, System.UriKind.Absolute);
            Uri relativeRoot = new Uri(base_path + "/", System.UriKind.Absolute);

            Uri relativeUri = relativeRoot.MakeRelativeUri(path);

            return Uri.UnescapeDataString(relativeUri.ToString()).Replace('/', System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The added slash keeps basePath's last segment, so base /a/b with c.png resolves to
        /// /a/b/c.png, returned as a local file path.
        /// </summary>
        public static string RelativeToAbsolute(string basePath, string rel_path)
        {
            Uri rel_uri = new Uri(rel_path, System.UriKind.Relative);
            Uri basePathUri = new Uri(basePath + "/", System.UriKind.Absolute);

            Uri abs_uri = new Uri(basePathUri, rel_path);

            return abs_uri.LocalPath;
        }

        /// <summary>
        /// Returns a unit vector: 0 gives (1, 0) and π/2 gives (0, 1).
        /// </summary>
        public static Vector2 GetVectorFromAngle(float angle)
        {
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// <summary>
        /// Inverse of GetVectorFromAngle, returning radians in the range -π to π.
        /// </summary>
        public static float GetAngleFromVector(Vector2 vector)
        {
            return (float)Math.Atan2(vector.Y, vector.X);
        }

        /// <summary>
        /// Rotates by a quarter turn, e.g. (1, 0) becomes (0, -1); GetRightHandNormal turns the
        /// other way and gives (0, 1).
        /// </summary>
        public static Vector2 GetLeftHandNormal(Vector2 vector)
        {
            return new Vector2(vector.Y, -vector.X);
        }

        public static Vector2 GetRightHandNormal(Vector2 vector)
        {
            return new Vector2(-vector.Y, vector.X);
        }

        /// <summary>
        /// Any render type without a case falls back to NonPremultiplied, the same as Alpha.
        /// </summary>
        public static BlendState GetBlendState(THRenderType renderType)
        {
            switch (renderType)
            {
                case THRenderType.START:
                    return BlendState.Additive;
                case THRenderType.Alpha:
                    return BlendState.NonPremultiplied;
                case THRenderType.Distortion:
                    return THGame.mGraphics.GetSubtractBlendState();
                case THRenderType.Lighten:
                    return THGame.mGraphics.GetLightenBlendState();
                case THRenderType.Darken:
                    return THGame.mGraphics.GetDarkenBlendState();
                case THRenderType.UIAlpha:
                    return THGame.mGraphics.GetUIBlendState();
            }

            return BlendState.NonPremultiplied;
        }

        /// <summary>
        /// Default tolerance for the two-argument IsEqualFloat and IsEqualVector2.
        /// </summary>
        public const float mEpsilon = 0.001f;
    }
}
