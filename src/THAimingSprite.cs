/*
 * Handles a sprite whose animations come in aiming variants. At construction, each animation named
 * root_DIR is split and filed under its root and aiming direction; names without an underscore are
 * filed under NONE. Playing or fetching by root name picks the variant for the current aim through
 * FindBestMatch and records the chosen direction as the effective aim. Changing the aim while an
 * animation is set replays the same root without restarting it, so the matching variant takes over
 * mid-play, and the queued animation name is kept across that replay.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THAimingSprite : THSprite
	{
		public THAimingSprite(ContentManager content, string xmlFile) : this(content, xmlFile, null)
		{ }

		private THAimingDirs mEffectiveAimingDir = THAimingDirs.H;

		public THAimingSprite(ContentManager content, string xmlFile, string colorScheme) : base(content, xmlFile, colorScheme)
		{
			// The name table is static, so only the first instance fills it, with the names of
			// enum values 0 to 5.
			if (mAimingStrings == null)
			{
				mAimingStrings = new string[6];
				for (int i = 0; i < mAimingStrings.Length; i++)
				{
					THAimingDirs value = (THAimingDirs)i;
					mAimingStrings[i] = value.ToString();
				}
			}

			mCurrentAiming = THAimingDirs.NONE;
			mEffectiveAimingDir = THAimingDirs.NONE;

			mAimingDictionary = new Dictionary<string, Dictionary<THAimingDirs, THSpriteAnimation>>();
			foreach (THSpriteAnimationData data in mSpriteData.mAnimations)
			{
				THSpriteAnimation anim = new THSpriteAnimation(data);

				string rootName;
				string aimingName;

				// Only the text on either side of the first underscore is used, so "run_UH" is
				// filed under root "run" with direction UH. A suffix missing from mAimingDirLookup
				// makes the dictionary indexer throw KeyNotFoundException.
				if (data.mName.IndexOf('_') != -1)
				{
					string[] tokens = data.mName.Split('_');
					rootName = tokens[0];
					aimingName = tokens[1];
				}
				else
				{
					rootName = data.mName;
					aimingName = "NONE";
				}

				if (!mAimingDictionary.ContainsKey(rootName))
				{
					mAimingDictionary[rootName] = new Dictionary<THAimingDirs, THSpriteAnimation>();
				}

				THAimingDirs aiming = mAimingDirLookup[aimingName];
				mAimingDictionary[rootName][aiming] = anim;
			}
		}

		internal void SetAiming(THAimingDirs aiming)
		{
			if (aiming != mCurrentAiming)
			{
				mCurrentAiming = aiming;
				if (mCurrentAnimationName != null)
				{
					// The queued name is saved and restored so that the replay leaves it as it
					// was.
					string tempQueuedName = mQueuedAnimationName;
					PlayAnimation(mCurrentAnimationName, false);
					mQueuedAnimationName = tempQueuedName;
				}
			}
		}

		public THAimingDirs GetAiming()
		{
			return mCurrentAiming;
		}

		public override THAimingDirs GetEffectiveAimingDir() {
			return mEffectiveAimingDir;
		}

		/// <summary>
		/// Returns the requested direction if the root has that variant. Otherwise U falls back to
		/// UH when present, else to H, and other directions fall back to H. With no usable fallback
		/// it returns NONE. For example, a root with only H and UH gives H when asked for D and UH
		/// when asked for U.
		/// </summary>
		THAimingDirs FindBestMatch(string root, THAimingDirs aiming)
		{
			if (mAimingDictionary.ContainsKey(root))
			{
				if (mAimingDictionary[root].ContainsKey(aiming))
					return aiming;

				// Pick something sane for Horizontal
				THAimingDirs fallback = THAimingDirs.NONE;
				if (mAimingDictionary[root].ContainsKey(THAimingDirs.H))
					fallback = THAimingDirs.H;

				// Special ordering for diagonal up
				if (aiming == THAimingDirs.U)
				{
					if (mAimingDictionary[root].ContainsKey(THAimingDirs.UH))
						fallback = THAimingDirs.UH;
				}

				if (mAimingDictionary[root].ContainsKey(fallback))
					return fallback;
			}
			return THAimingDirs.NONE;
		}

		public override void PlayAnimation(string rootName, bool restart = true)
		{
			if (mAimingDictionary.ContainsKey(rootName))
			{
				mCurrentAnimationName = rootName;

				// When neither the requested variant nor a fallback exists, the lookup below uses
				// the NONE key, so the root then needs an animation without a suffix.
				THAimingDirs effectiveAiming = FindBestMatch(rootName, mCurrentAiming);
				mEffectiveAimingDir = effectiveAiming;

				THSpriteAnimation anim = mAimingDictionary[rootName][mEffectiveAimingDir];
				PlayAnimation(anim, restart);
			}
			else
			{
				// An unknown root throws here, whereas GetAnimation returns null for it.
				throw new Exception(string.Format("The animation {0} is not found.", rootName));
			}
		}

		public override THSpriteAnimation GetAnimation(string rootName) {
			if (mAimingDictionary.ContainsKey(rootName)) {
				THAimingDirs effectiveAiming = FindBestMatch(rootName, mCurrentAiming);
				return mAimingDictionary[rootName][effectiveAiming];
			}
			return null;
		}

		public THAimingDirs mCurrentAiming;
		private Dictionary<string, Dictionary<THAimingDirs, THSpriteAnimation>> mAimingDictionary;
		static string[] mAimingStrings = null;
		static readonly Dictionary<string, THAimingDirs> mAimingDirLookup =
		new Dictionary<string, THAimingDirs>() { { "NONE", THAimingDirs.NONE }, { "H",  THAimingDirs.H }, { "UH", THAimingDirs.UH }, { "U", THAimingDirs.U }, { "DH", THAimingDirs.DH }, { "D", THAimingDirs.D } };
	}
}
