/*
 * Keeps the ordered list of active game states and drives them once per frame. AddState
 * initializes a state at once but it joins the list only at the start of the next Update, so a
 * state added while the list is being iterated does not disturb that loop. Update runs each
 * unpaused state. A state that returns false is collected, then removed, shut down and replaced by
 * its next state if it has one. Both draw passes walk the list in the order states were added.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THGameStateManager
	{
		/// <summary>
		/// States that are updated and drawn each frame, in the order they were added.
		/// </summary>
		private List<THGameState> mStateList;
		/// <summary>
		/// Holds states from AddState until the next Update moves them into mStateList.
		/// </summary>
		private List<THGameState> mStatesToAdd;
		/// <summary>
		/// Used only inside Update: filled during the update loop and emptied at its end.
		/// </summary>
		private List<THGameState> mStatesToRemove;

		public THGameStateManager()
		{
			mStateList = new List<THGameState>(4);
			mStatesToAdd = new List<THGameState>(4);
			mStatesToRemove = new List<THGameState>(4);
		}

		internal void AddState(THGameState state)
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG, "Adding new state.");
			state.Initialize();
			mStatesToAdd.Add(state);
		}

		internal void RemoveState(THGameState state)
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG, "removing state.");
			// Removes immediately, without calling Shutdown or adding a next state. A state still
			// waiting in mStatesToAdd is not affected.
			mStateList.Remove(state);
		}

		internal void RemoveAll()
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG, "Removing all states.");
			// Clears the lists without calling Shutdown on any state.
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
			// Pending states are moved in first, so a state added during the previous frame gets
			// its first Update in this frame.
			foreach (THGameState state in mStatesToAdd)
			{
				mStateList.Add(state);
			}
			mStatesToAdd.Clear();

			foreach (THGameState state in mStateList)
			{
				// Because of the short-circuit &&, paused states are neither updated nor removed
				// here.
				if ((!state.GetPaused()) && (!state.Update(elapsedFrames, elapsedMusicFrames)))
				{
					THDebug.PrintVerbose(THLogPriority.DEBUG, "State.Update returned false.  Adding state to remove list: " + state.ToString());
					// Removal is deferred because removing from mStateList inside its own foreach
					// would throw InvalidOperationException.
					mStatesToRemove.Add(state);
				}
			}

			foreach (THGameState state in mStatesToRemove)
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Removing state " + state.ToString());
				mStateList.Remove(state);
				state.Shutdown();

				THGameState nextState = state.GetNextState();
				if (nextState != null)
				{
					THDebug.PrintVerbose(THLogPriority.DEBUG, "State had next state defined: " + nextState.ToString());
					nextState.Initialize();
					// The next state is appended after the update loop has finished, so its first
					// Update comes next frame.
					mStateList.Add(nextState);
				}
			}
			mStatesToRemove.Clear();
		}

		internal void DrawToCustomRenderTargets(SpriteBatch spriteBatch)
		{
			for (int i = 0; i < mStateList.Count; i++)
			{
				mStateList[i].DrawToCustomRenderTargets(spriteBatch);
			}
		}

		internal void Draw(SpriteBatch spriteBatch)
		{
			for(int i = 0; i < mStateList.Count; i++)
			{
				mStateList[i].Draw(spriteBatch);
			}
    }
  }
}
