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
		public Rectangle mBounds;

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
