/*
 * Holds one cutscene as data read by XmlSerializer: its name, whether events advance by input or
 * by time, pause flags, background colour and its sprite, text and event lists. THCutsceneXML is
 * the type deserialized from a file and holds many scenes plus a language field.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace WelveRex
{
	public class THCutsceneData
	{
		/// <summary>
		/// Only mEvents is created here, so a scene built in code keeps null mGlobalSprites and
		/// mGlobalTextEvents until they are set.
		/// </summary>
		public THCutsceneData()
		{				
			mEvents = new List<THCutsceneEventData>();						
		}

		internal void Initialize()
		{
		}

		[XmlAttribute("mName")]
		public string mName;
						
		[XmlAttribute("mProgressionType")]
		public THCutsceneProgressionType mProgressionType;

		[XmlAttribute("mDelay")]
		public float mDelay = 0.0f;

		public Color mBackgroundColor = Color.Transparent;

		public bool mPauseRoomUpdate = true;

		public bool mPauseTraceUpdate = true;

		public bool mPauseTraceInput = true;

		public bool mPauseTraceUpdateOnFinish = false;

		public bool mPauseTraceInputOnFinish = false;

		public bool mSynchronizeToMusic = false;		

		public string mBackgroundXML = null;

		[XmlElement("CutsceneSprite")]
		public List<THCutsceneSpriteData> mGlobalSprites;

		[XmlElement("TextEvent")]
		public List<THTextEventData> mGlobalTextEvents;

		[XmlElement("THCutsceneEvent")]
		public List<THCutsceneEventData> mEvents;
	}

	public class THCutsceneXML  
	{	
		public THCutsceneXML()
		{
		}

		[XmlElement("THCutsceneData")]
		public List<THCutsceneData> mScenes;

		public string mLanguage = "English";
	}
}
