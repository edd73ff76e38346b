/*
 * Static helpers for tile coordinates, float comparison, angle conversion, frame-count formatting,
 * value snapping and wrapping, file path conversion, 2D direction math, and choosing a blend state
 * for a render type.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THUtil
	{
		public const float mEpsilon = 0.001f;
		public static int ClampTile(int value, int min, int max)
		{
			// Max is applied before min, so if min is greater than max the result is min.
			value = Math.Min(value, max);
			value = Math.Max(value, min);
			return value;
		}

		public static void PixelBoundsToTileBounds(ref Rectangle bounds)
		{
			// Integer division truncates toward zero, so a Width of 40 becomes 2, dropping the
			// partial tile, and an X of -5 becomes 0 rather than -1.
			bounds.X /= 16;
			bounds.Y /= 16;
			bounds.Width /= 16;
			bounds.Height /= 16;
		}

		public static float DegreesToRadians(float angle)
		{
			return MathHelper.Pi * angle / 180.0f;
		}

		public static float RadiansToDegrees(float radians)
		{
			return radians * (180.0f / MathHelper.Pi);
		}

		public static bool IsEqualFloat(float valueA, float valueB)
		{
			return IsEqualFloat(valueA, valueB, THUtil.mEpsilon);
		}

		public static bool IsEqualVector2(Vector2 valueA, Vector2 valueB)
		{
			return IsEqualFloat(valueA.X, valueB.X) && IsEqualFloat(valueA.Y, valueB.Y);
		}

		public static bool IsEqualVector2(Vector2 valueA, Vector2 valueB, float epsilon)
		{
			return IsEqualFloat(valueA.X, valueB.X, epsilon) && IsEqualFloat(valueA.Y, valueB.Y, epsilon);
		}

		public static bool IsEqualFloat(float valueA, float valueB, float precision)
		{
			// The test is a strict less-than, so a difference exactly equal to the precision
			// counts as unequal.
			if (Math.Abs(valueA - valueB) < precision)
				return true;
			return false;
		}

		public static string FramesToString(long totalFrames, bool displayFrames)
		{
			// This counts 60 frames per second. For example, 223,325 frames is 3,722 s plus 5
			// frames, which is 1 h 2 min 2 s, giving "01:02:02:05". Hours are not wrapped, so they
			// can exceed two digits.
			long totalSeconds = totalFrames / 60;
			int fpses = (int)(totalFrames % 60);
			int seconds = (int)(totalSeconds % 60);
			long totalMinutes = totalSeconds / 60;
			int minutes = (int)(totalMinutes % 60);
			int hours = (int)(totalMinutes / 60);

			string time;
			if (displayFrames)
				time = hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2") + ":" + fpses.ToString("D2");
			else
				time = hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
			return time;
		}

		public static int SnapValue(int value, int increment)
		{
			// Truncation goes toward zero, so SnapValue(7, 4) is 4 and SnapValue(-7, 4) is -4. An
			// increment of 0 throws DivideByZeroException.
			return (value / increment) * increment;
		}

		public static float Round(float value, float increment)
		{
			// The % result keeps the sign of value. Round(7, 5) gives 5 and Round(8, 5) gives 10.
			// For a negative value the remainder is never at least half, so Round(-8, 5) gives -5.
			float remainder = value % increment;

			// snap to the nearest increment
			value -= remainder;
			if (remainder >= increment * 0.5f)
			{
				value += increment;
			}

			return value;
		}

		public static float Ceil(float value, float increment)
		{
			// A full increment is always added, even when the value is already a multiple:
			// Ceil(11, 5) and Ceil(10, 5) both give 15.
			float remainder = value % increment;
			value -= remainder;
			value += increment;

			return value;
		}

		public static void Swap<T>(ref T lhs, ref T rhs)
		{
			T tmp = lhs;
			lhs = rhs;
			rhs = tmp;
		}


		/// <summary>
		/// Wrap a float value between between an arbitrarily specified minimum and maximum.
		/// </summary>
		/// <param name="val"></param>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <returns></returns>
		public static float Wrap(float val, float min, float max)
		{
			// With min 0 and max 360, 370 becomes 10 and -30 gives a mod of -30, returning 330.
			// Max itself maps to min.
			if (val < min || val >= max)
			{
				float range = max - min;

				float mod = (val - min) % range;
				if (val < min)
					return max - Math.Abs(mod);
				else
					return min + mod;
			}
			return val;
		}

		/// <summary>  
		/// Given a base url and an absolute url, convert the absolute to relative.   
		/// </summary>  
		/// <param name="base_path">Base path to make the path relative to</param>
		/// <param name="abs_path">Absolute path to convert to relative</param>
		/// <returns></returns>
		public static string AbsoluteToRelative(string base_path, string abs_path)
		{
			Uri abs_uri = new Uri(abs_path, UriKind.Absolute);
			// The trailing slash makes the base a directory, so MakeRelativeUri works relative to
			// it and not to its parent. Unescaping turns %20 back into spaces before the slashes
			// become the platform separator.
			Uri base_uri = new Uri(base_path + "/", UriKind.Absolute);
			Uri rel_uri = base_uri.MakeRelativeUri(abs_uri);

			string relative_path = System.Uri.UnescapeDataString(rel_uri.ToString()).Replace('/', System.IO.Path.DirectorySeparatorChar);

			return relative_path;
		}

		public static string RelativeToAbsolute(string basePath, string rel_path)
		{
			// rel_uri only checks that the path parses as relative. The result combines the base
			// with rel_path, and LocalPath returns it as an operating-system path.
			Uri rel_uri = new Uri(rel_path, UriKind.Relative);    // Parse to object, throw exception on error
			Uri base_uri = new Uri(basePath + "/", UriKind.Absolute);
			Uri abs_uri = new Uri(base_uri, rel_path);

			return abs_uri.LocalPath;
		}

		public static Vector2 GetVectorFromAngle(float angle)
		{
			// The angle is in radians, so 0 gives (1, 0) and Pi/2 gives (0, 1).
			return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
		}

		public static float GetAngleFromVector(Vector2 vector)
		{
			return (float)Math.Atan2(vector.Y, vector.X);
		}

		public static Vector2 GetLeftHandNormal(Vector2 vector)
		{
			// Rotates the vector by swapping its components, so (1, 0) gives (0, -1).
			// GetRightHandNormal gives (0, 1) for the same input.
			return new Vector2(vector.Y, -vector.X);
		}

		public static Vector2 GetRightHandNormal(Vector2 vector)
		{
			return new Vector2(-vector.Y, vector.X);
		}

		/// <summary>
		/// START maps to additive blending, and any unlisted type falls back to non-premultiplied
		/// alpha, the same as Alpha. The custom states come from THGame.mGraphics, so it must exist
		/// before asking for those types.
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
				default:
					return BlendState.NonPremultiplied;
			}
		}
	}
}
