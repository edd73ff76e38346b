/*
 * Loads cutscene definitions from XML files and builds cutscene states by name. Each scene is
 * stored in two places. In the name dictionary, a later scene with the same name replaces the
 * earlier one. The list keeps every loaded scene, so GetCutsceneCount and GetCutsceneName include
 * duplicates.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
	internal class THCutsceneFactory
    {        
		Dictionary<string, THCutsceneData> mSceneDataDictionary;		
		List<THCutsceneData> mCutscenes = new List<THCutsceneData>();

		public THCutsceneFactory(string xmlFile)   
        {
			mSceneDataDictionary = new Dictionary<string, THCutsceneData>();
			THCutsceneXML data = (THCutsceneXML)THXMLDataLoader.Deserialize(xmlFile, typeof(THCutsceneXML));
			foreach (THCutsceneData cutsceneData in data.mScenes)
			{
				mSceneDataDictionary[cutsceneData.mName] = cutsceneData;
				mCutscenes.Add(cutsceneData);
			}
        }

		internal void AddFile(string xmlFile)
		{
			THCutsceneXML data = (THCutsceneXML)THXMLDataLoader.Deserialize(xmlFile, typeof(THCutsceneXML));
			foreach (THCutsceneData cutsceneData in data.mScenes)
			{
				mSceneDataDictionary[cutsceneData.mName] = cutsceneData;
				mCutscenes.Add(cutsceneData);
			}
		}
						
		public bool HasCutscene(string name)
        {
            return mSceneDataDictionary.ContainsKey(name);
        }      

		public int GetCutsceneCount()
		{
			return mCutscenes.Count;
		}

		public string GetCutsceneName(int index)
		{
			return mCutscenes[index].mName;
		}
		
        /// <summary>
        /// Returns null for an unknown name. For a speed-run save it returns a THDummyCutsceneState
        /// built from the same arguments instead of a normal THCutsceneState.
        /// </summary>
        public THCutsceneState CreateCutscene(string name, ContentManager content, THGameState nextState = null)
        {
			if (mSceneDataDictionary.ContainsKey(name))
			{				
				if (THGame.mGame.GetCurrentSave().mIsSpeedRun)
				{
					return new THDummyCutsceneState(mSceneDataDictionary[name], content, nextState);
				}
				else
				{
					return new THCutsceneState(mSceneDataDictionary[name], content, nextState);
				}				
			}
			
			return null;
        }	
    }
}
