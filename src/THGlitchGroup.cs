using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace WelveRex
{
	public class THTileGlitchStateData
	{
		public string mVisualType;

		[XmlElement("THTileGlitchProperty")]
		public List<THTileGlitchProperties> mProperties;

		public Rectangle mSwapLogicalTilesetBounds;

		public Rectangle mSwapVisuallTilesetBounds;

		/// <summary>
		/// Also used by flicker offsets, so groups sharing a tick show different flicker phases.
		/// </summary>
		public uint mShiftDirs;
	}

	public class THGlitchGroupData
	{
		[XmlAttribute("mName")]
		public string mName;

		public int mGlitchPoints;

		public int mGlitchLevel = 1;

		public THGlitchType mGlitchType = THGlitchType.ADDRESS;

		public bool mUnidirectional;

		public THTileGlitchStateData mBaseState;

		public THTileGlitchStateData mGlitchedState;
	}

	internal class THGlitchableTileGroup
	{
		public THGlitchGroupData mGlitchData;

		/// <summary>
		/// Pixel bounds of the map object the group came from.
		/// </summary>
		public Rectangle mBounds;

		public bool mGlitched;

		/// <summary>
		/// Glitch damage still needed to flip the group; refilled from mGlitchData on each flip.
		/// </summary>
		public int mGlitchPoints;

		/// <summary>
		/// Frames after a flip during which glitch damage is ignored.
		/// </summary>
		public float mGlitchCooldownFrames;

		/// <summary>
		/// The look of the current state, or null when its tiles draw normally.
		/// </summary>
		public THGlitchVisual mVisual;

		public List<THGlitchableTile> mTileList;

		/// <summary>
		/// Passed as the identifier in BeginDraw, giving each group its own parity in the frame
		/// alternation.
		/// </summary>
		public int mFlickerOffset;

		public THGlitchableTileGroup()
		{
			mTileList = new List<THGlitchableTile>();
		}
	}
}
