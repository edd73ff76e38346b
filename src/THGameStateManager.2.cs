/*
 * Runs a stack of game states with deferred changes, so states can ask to be added or removed
 * while the list is being updated. Update works in three phases. First, states queued by AddState
 * are moved into the live list. Next, each state that is not paused is updated, and those that
 * return false are collected. Finally, the collected states are removed and shut down, and each is
 * replaced by its next state if it has one. Draw and DrawToCustomRenderTargets visit the live list
 * in index order.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace WelveRex
{
	class THGameStateManager
	{
		private List<THGameState> mStateList;
		/// <summary>
		/// States that AddState has already initialized but that only join mStateList at the start
		/// of the next Update.
		/// </summary>
		private List<THGameState> mStatesToAdd;
		/// <summary>
		/// Scratch list filled during an Update pass and emptied at its end.
		/// </summary>
		private List<THGameState> mStatesToRemove;

		public THGameStateManager()
		{
			mStateList = new List<THGameState>(4);
			mStatesToAdd = new List<THGameState>(4);
			mStatesToRemove = new List<THGameState>(4);
		}

		/// <summary>
		/// Initialization happens now, but the add is deferred. Adding straight to mStateList while
		/// Update's foreach runs over it would throw InvalidOperationException.
		/// </summary>
		internal void AddState(THGameState state)
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG, "Adding new state.");
			state.Initialize();
			mStatesToAdd.Add(state);
		}

		internal void RemoveState(THGameState state)
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG, "removing state.");
			mStateList.Remove(state);
		}

		internal void RemoveAll()
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG, "Removing all states.");
			mStateList.Clear();
			mStatesToAdd.Clear();
		}

		public int GetStateCount()
		{
			return mStateList.Count;
		}

		public THGameState GetState(int index)
		{
			return mStateList[index];
		}

		internal void Update(float elapsedFrames, float elapsedMusicFrames)
		{
			foreach (THGameState state in mStatesToAdd)
			{
				mStateList.Add(state);
			}
			mStatesToAdd.Clear();

			// Paused states are skipped entirely, so a paused state can never be removed by
			// returning false.
			foreach (THGameState state in mStateList)
			{
				if (!state.GetPaused() && !state.Update(elapsedFrames, elapsedMusicFrames))
				{
					THDebug.PrintVerbose(THLogPriority.DEBUG, "State.Update returned false.  Adding state to remove list: " + state.ToString());
					mStatesToRemove.Add(state);
				}
			}

			foreach (THGameState state in mStatesToRemove)
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Removing state " + state.ToString());
				mStateList.Remove(state);
				state.Shutdown();

				// The next state is initialized and added straight to mStateList, not to the
				// pending list, so it is first updated on the following Update call.
				THGameState nextState = state.GetNextState();
				if (nextState != null)
				{
					THDebug.PrintVerbose(THLogPriority.DEBUG, "State had next state defined: " + nextState.ToString());
					nextState.Initialize();
					mStateList.Add(nextState);
				}
			}
			mStatesToRemove.Clear();
		}

		//=======================================================================================
		// DRAW TO CUSTOM RENDER TARGETS
		//=======================================================================================
		internal void DrawToCustomRenderTargets(SpriteBatch spriteBatch)
		{
			for (int i = 0; i < mStateList.Count; i++)
			{
				mStateList[i].DrawToCustomRenderTargets(spriteBatch);
			}
		}

		//=======================================================================================
		// DRAW
		//=======================================================================================
		internal void Draw(SpriteBatch spriteBatch)
		{
			// Index order means states added later draw after earlier ones.
			for (int i = 0; i < mStateList.Count; i++)
			{
				mStateList[i].Draw(spriteBatch);
			}
		}
	}
}
