/*
 * Turns passwords stored in the current save into game effects, and undoes them when they are
 * removed. OnPasswordsChanged compares the save's enabled slots with the set already applied, then
 * calls DeactivatePassword for dropped entries and ActivatePassword for new ones. OnRoomActivate
 * reapplies room-bound effects after a room change. A cheat password is the AXIO prefix plus 8
 * base-36 digits; Password8ToLong turns those digits back into a 41-bit number, through
 * DecodeBits, that holds an opcode and a 9-bit amount. LongToPassword8 and EncodeBits build such
 * digits the other way, and the file also declares the save records these steps read and write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Dynamite.Renderer;
using Dynamite.ParticleSystem;
using WelveRex;

namespace WelveRex
{
	class THPasswordManager
	{
		/// <summary>
		/// The 4-character AXIO prefix plus the 8 base-36 digits that LongToPassword8 emits add up
		/// to this length.
		/// </summary>
		public const int PASSWORD_LENGTH = 12;

		/// <summary>
		/// Passwords currently applied to the game; OnPasswordsChanged replaces this set as a whole
		/// after comparing it with the save.
		/// </summary>
		protected HashSet<string> mActivePasswords = new HashSet<string>();
		
		/// <summary>
		/// Each value is matched against bits 9 to 40 of a decoded cheat payload; opcodes not
		/// listed fall to the default case and change no cheat value.
		/// </summary>
		enum THCheatOpcodes : uint
		{
			TraceGravity = 3737844653,
			TraceReleaseGravity = 4195425054,
			TraceJumpVelocity = 218157549,
			DroneGravity = 13634989,
			DroneReleaseGravity = 262213887,
			DroneJumpVelocity = 4200069719,
			PCWeaponCooldown = 3221340161,
			PCProjectileSpeed = 4054171877,
			PCDamage = 3517645084,
			EnemyDamage = 2774143469,
			NumSizeNodes = 3222295969,
			NumRangeNodes = 3466927701,
			MaxHitPoints = 2954754766,
			MaxGlitchBombs = 11582445,
			HealthDropPercent = 2984599249,
			HealthDropAmount = 3231835598,
			EffectivePowerNodes = 2969620973,
			DroneLaunchSpeed = 10555877
		}

		public THPasswordManager()
		{
		}
		
		//Called when new passwords have been loaded
		internal void OnPasswordsChanged()
		{
			THSaveData data = THGame.mGame.GetCurrentSave();
			// The HashSet collapses two enabled slots holding the same text into one entry, so
			// that password is applied only once.
			HashSet<string> current = new HashSet<string>();
			//Apply active cheats from this save that are active
			for (int i = 0; i < 5; i++)
			{
				// Only the save's first five password slots are read.
				THPasswordSaveEntry pwd = data.GetPassword(i);
				if (pwd.mEnabled)
				{
					current.Add(pwd.mPassword);
				}
			}
			//Deactivate anything that isn't in current list
			HashSet<string> toDeactivate = new HashSet<string>(mActivePasswords);
			// Set difference: for active {A,B} and saved {B,C}, only A is deactivated.
			toDeactivate.ExceptWith(current);
			foreach (string password in toDeactivate)
			{
				DeactivatePassword(password);
			}
			//Activate new passwords
			HashSet<string> toActivate = new HashSet<string>(current);
			// The reverse difference activates only C in that example; B is already applied and is
			// not run again.
			toActivate.ExceptWith(mActivePasswords);
			foreach (string password in toActivate)
			{
				ActivatePassword(password);
			}

			//change the live list of activated passwords
			mActivePasswords = current;
		}

		/// <summary>
		/// Tile changes live in the current room's tile map, so on entering a room the active
		/// passwords that need it are run through ActivatePassword again.
		/// </summary>
		internal void OnRoomActivate()
		{
			foreach(string password in mActivePasswords)
			{
				//Reapply any room activation only passwords
				if (AppliesOnRoomActivate(password))
				{
					ActivatePassword(password);
				}
			}
		}

		/// <summary>
		/// Reads the string as base 36 with the last character least significant; digits 0-9 are
		/// worth 0-9, and any other character is worth 10 plus its distance from 'A'.
		/// </summary>
		public static ulong Password8ToLong(string password)
		{
			long iWholeValue = 0;
			for (int i = 0; i < password.Length; ++i)
			{
				long iSourceDigitValue = 0;
				int currentDigit = password.Length - 1 - i;
				char c = password[currentDigit];
				if (Char.IsDigit(c))
				{
					iSourceDigitValue = c - '0';
				}
				else
				{
					iSourceDigitValue = 10 + (c - 'A');
				}

				// Position i counted from the right weighs 36^i, so "10" reads as 36.
				long iRadix = (long)Math.Pow(36.0f, (double)(i));
				iWholeValue += (long)(iSourceDigitValue * iRadix);
			}
			//Need ~2^41 to goto 36^8 with exactly 8 digits
			long low41Bits = 2199023255552;
			// 2821109907456 is 36^8 and 2199023255552 is 2^41; encoding adds their difference so
			// 41-bit values land just under 36^8, and this subtraction removes it again.
			long min40Bits = 2821109907456;
			iWholeValue -= (min40Bits - low41Bits);
			// Strings below that offset, such as "00000010" with value 36, would go negative and
			// are clamped to 0.
			iWholeValue = Math.Max(iWholeValue, 0);
			//Strip out the upper redundant values
			ulong uValue = (ulong) iWholeValue;
			// Undoes the bit shuffle from EncodeBits, so callers see the plain layout of opcode
			// and amount.
			uValue = DecodeBits(uValue);
			return uValue;
		}

		/// <summary>
		/// EncodeBits keeps only bits 0 to 40, so after the offset the value is below 36^8 and the
		/// eight-digit loop consumes all of it.
		/// </summary>
		public static string LongToPassword8(ulong uValue)
		{
			//Encodes the given integer into a string of 8 digits base 36
			uValue = EncodeBits(uValue);
			//Need ~2^41 to goto 36^8 with exactly 8 digits
			ulong low41Bits = 2199023255552;
			ulong min40Bits = 2821109907456;
			uValue += (min40Bits - low41Bits);
			string result = "";
			for (int digit = 0; digit < 8; ++digit)
			{
				// Digits are taken least significant first and prepended, so the result reads most
				// significant first; remainder 10 becomes 'A' and 35 becomes 'Z'.
				ulong curDigit = uValue % 36;
				char encodedDigit;
				if (curDigit < 10)
				{
					encodedDigit = (char)('0' + curDigit);
				}
				else
				{
					encodedDigit = (char)('A' + curDigit - 10);
				}
				result = encodedDigit + result;
				uValue = uValue / 36;
			}
			return result;
		}
		/// <summary>
		/// Exchanges two single bits and leaves the rest alone; for example, value 1 with bits 0
		/// and 9 gives 512, and equal positions return the value unchanged.
		/// </summary>
		public static ulong SwapBits(ulong value, int bitA, int bitB)
		{
			ulong aValue = (value >> bitA) & 0x1;
			ulong bValue = (value >> bitB) & 0x1;

			ulong maskA = 1;
			maskA <<= bitA;

			ulong maskB = 1;
			maskB <<= bitB;

			//Zero out the bits
			value &= ~maskA;
			value &= ~maskB;

			//Or in the swapped values
			value |= (aValue << bitB);
			value |= (bValue << bitA);

			return value;
		}

		/// <summary>
		/// The seven swaps touch fourteen distinct bits, so their order does not matter and each
		/// one undoes itself; this is why DecodeBits can repeat them after moving the nibble swap
		/// to the front.
		/// </summary>
		public static ulong EncodeBits(ulong bits)
		{
			//Swap bits 0 and 9
			bits = SwapBits(bits, 0, 9);
			//Swap bits 1 and 36
			bits = SwapBits(bits, 1, 36);
			//Swap bits 2 and 19
			bits = SwapBits(bits, 2, 19);
			//Swap bits 4 and 25
			bits = SwapBits(bits, 4, 25);
			//Swap bits 5 and 29
			bits = SwapBits(bits, 5, 29);
			//Swap bits 6 and 13
			bits = SwapBits(bits, 6, 13);
			//Swap bits 8 and 40
			bits = SwapBits(bits, 8, 40);
			//Swap the nibbles, keeping the top bit
			ulong topBitMask = 0x10000000000;
			ulong bitsToZero = bits & topBitMask;
			// Exchanges the two nibbles of each of the low five bytes, so 0x12 becomes 0x21; bit
			// 40 is carried over separately, and every bit above 40 is dropped.
			bits = ((bits & 0xF0F0F0F0F0) >> 4) | ((bits & 0xF0F0F0F0F) << 4);
			bits |= bitsToZero;
			return bits;
		}
		/// <summary>
		/// Inverse of EncodeBits for values below 2^41: the nibble swap comes first here because it
		/// ran last there.
		/// </summary>
		public static ulong DecodeBits(ulong bits)
		{
			//Swap the nibbles, keeping the top bit
			ulong topBitMask = 0x10000000000;
			ulong bitsToZero = bits & topBitMask;
			bits = ((bits & 0xF0F0F0F0F0) >> 4) | ((bits & 0xF0F0F0F0F) << 4);
			bits |= bitsToZero;
			//Swap bits 0 and 9
			bits = SwapBits(bits, 0, 9);
			//Swap bits 1 and 36
			bits = SwapBits(bits, 1, 36);
			//Swap bits 2 and 19
			bits = SwapBits(bits, 2, 19);
			//Swap bits 4 and 25
			bits = SwapBits(bits, 4, 25);
			//Swap bits 5 and 29
			bits = SwapBits(bits, 5, 29);
			//Swap bits 6 and 13
			bits = SwapBits(bits, 6, 13);
			//Swap bits 8 and 40
			bits = SwapBits(bits, 8, 40);
			return bits;
		}

		public static void DebugPrintPassword()
		{
		}

		/// <summary>
		/// True for the cutscene and track prefixes, and for any password a PasscodeAction object
		/// in the current room listens for; that comparison uses the full password text.
		/// </summary>
		public bool IsInstantaneous(string password)
		{
			if (password.StartsWith("CUTSCENE")
			|| password.StartsWith("TRACK"))
			{
				return true;
			}
			THRoom room = THGame.GetGameplay().GetCurrentRoom();
			List<THMapObject> objects = room.GetMapObjects();
			foreach (THMapObject mo in objects)
			{
				if (mo.mType == THMapObjectType.PasscodeAction &&
					password == mo.GetProperty("Passcode"))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only this one string is reported, so OnRoomActivate reapplies no other password.
		/// </summary>
		public bool AppliesOnRoomActivate(string password)
		{
			if (password == "AXIOAAOETYZA")//Walk on Water Cheat
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Exact-match passwords are tested before the prefix branches, so the room-bound cheat
		/// string is handled by its own branch and never reaches the generic AXIO decoder below.
		/// </summary>
		internal void ActivatePassword(string password)
		{
			THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
			THTileMap tileMap = currentRoom.GetTileMap();
			Rectangle roomBounds = currentRoom.GetTileBounds();
			Boolean isValidPassword = true;
			//Handle special cases first
			if (password == "JUSTINBAILEY")
			{
				THGame.mGame.GetCurrentSave().mJustinBailey = true;
				//Fix the trace's inventory if the game is running
				if (THGame.IsGameplay() && THGame.GetGameplay().GetTrace() != null)
				{
					THGame.GetGameplay().GetTrace().RebuildInventory();
				}
			}
			else if (password == "AXIOAAOETYZA")
			{
				tileMap.ApplyTileDelegate(roomBounds, new THWalkOnWaterFunctor(tileMap).Apply);
			}
			else if (password == "REVEALSUDRAN")
			{
				THGame.mGame.GetCurrentSave().mTranslatePrimordial = true;
			}
			else if (password == "REVEALVYKHYA")
			{
				THGame.mGame.GetCurrentSave().mTranslateVykhya = true;
			}
			else if (password.StartsWith("CUTSCENE"))//Open a cutscene from the start of the game
			{
				//Strip the cutscene at the start
				password = password.Substring(8);
				// The text after "CUTSCENE" must be a number within the cutscene list.
				int cutsceneIndex;
				// TryParse rejects empty or non-numeric text, so "CUTSCENE" alone is invalid;
				// "CUTSCENE3" opens index 3 only if the factory has at least four cutscenes.
				if (Int32.TryParse(password, out cutsceneIndex) && cutsceneIndex >= 0
					&& cutsceneIndex < THGame.mGame.GetCutsceneFactory().GetCutsceneCount())
				{
					string cutsceneName = THGame.mGame.GetCutsceneFactory().GetCutsceneName(cutsceneIndex);
					THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene(cutsceneName, THGame.GetGameplay().GetContent(), null);
					THGame.mGame.AddUIState(cutscene);
				}
				else
				{
					isValidPassword = false;
				}
			}
			else if (password.StartsWith("TRACK"))//Play a song from the cyphers and begin looping it
			{
				//Strip the track at the start
				password = password.Substring(5);
				// The text after "TRACK" must be a number within the song list.
				int trackIndex;
				// Same rule as for cutscenes: "TRACK0" plays the first song, and anything
				// unparsable or not below GetSongCount is invalid.
				if (Int32.TryParse(password, out trackIndex) && trackIndex >= 0
					&& trackIndex < THGame.mGame.mAudio.GetSongCount())
				{
					THGame.mGame.mAudio.PlaySong(trackIndex, true);
				}
				else
				{
					isValidPassword = false;
				}
			}
			else if (String.Compare(password, 0, "AXIO", 0, 4, true) == 0)//Cheat Code
			{
				// The prefix test ignores case, so "axio" matches too; the cheats flag is set
				// before decoding, so a payload with an unknown opcode still marks the save.
				THGame.mGame.GetCurrentSave().mCheatsUsed = true;
				password = password.Substring(4);
				ulong uCheatValue = Password8ToLong(password);
				// The decoded 41-bit value splits into a 32-bit opcode in bits 9 to 40 and a 9-bit
				// amount in bits 0 to 8.
				uint opCode = (uint)((uCheatValue >> 9) &
									0xFFFFFFFF);
				uint iCheatValue = (uint)(uCheatValue &
									0x1FF);
				// Scales the amount to 0..1, so 0 gives 0 and 511 gives 1; each float cheat below
				// stretches that over its own range, for example Lerp(0, 4, 1) = 4 for gravity.
				float uCheatAmount = ((float)iCheatValue / (float)0x1FF);

				THCheatValues cheatVals = THGame.mGame.GetCurrentSave().GetCheatValues();
				switch ((THCheatOpcodes)opCode)
				{
					case THCheatOpcodes.TraceGravity:
						cheatVals.mTraceGravity = MathHelper.Lerp(0, 4, uCheatAmount);
						break;
					case THCheatOpcodes.TraceReleaseGravity:
						cheatVals.mTraceJumpReleaseGravity = MathHelper.Lerp(0, 4, uCheatAmount);
						break;
					case THCheatOpcodes.TraceJumpVelocity:
						cheatVals.mTraceJumpVelocity = MathHelper.Lerp(0, 8, uCheatAmount);
						break;
					case THCheatOpcodes.DroneGravity:
						cheatVals.mDroneGravity = MathHelper.Lerp(0, 4, uCheatAmount);
						break;
					case THCheatOpcodes.DroneReleaseGravity:
						cheatVals.mDroneJumpReleaseGravity = MathHelper.Lerp(0, 4, uCheatAmount);
						break;
					case THCheatOpcodes.DroneJumpVelocity:
						cheatVals.mDroneJumpVelocity = MathHelper.Lerp(0, 8, uCheatAmount);
						break;
					case THCheatOpcodes.PCWeaponCooldown:
						cheatVals.mPCWeaponCooldown = MathHelper.Lerp(0, 2, uCheatAmount);
						break;
					case THCheatOpcodes.PCProjectileSpeed:
						cheatVals.mPCProjectileSpeed = MathHelper.Lerp(0, 8, uCheatAmount);
						break;
					case THCheatOpcodes.PCDamage:
						cheatVals.mPCDamage = MathHelper.Lerp(0, 10, uCheatAmount);
						break;
					case THCheatOpcodes.EnemyDamage:
						cheatVals.mEnemyDamage = MathHelper.Lerp(0, 10, uCheatAmount);
						break;
					case THCheatOpcodes.NumSizeNodes:
						// Integer cheats use only the low four bits of the amount, so their range
						// is 0..15, and an amount of 0x1FF yields 15.
						cheatVals.mNumSizeNodes = (int)iCheatValue & 0xF;
						break;
					case THCheatOpcodes.NumRangeNodes:
						cheatVals.mNumRangeNodes = (int)iCheatValue & 0xF;
						break;
					case THCheatOpcodes.MaxHitPoints:
						// The same four bits times 100, so 0x1FF gives 15 * 100 = 1500.
						cheatVals.mMaxHitPoints = ((int)iCheatValue & 0xF) * 100;
						break;
					case THCheatOpcodes.MaxGlitchBombs:
						cheatVals.mMaxGlitchBombs = (int)(iCheatValue & 0xF);
						break;
					case THCheatOpcodes.HealthDropPercent:
						cheatVals.mHealthDropPercent = MathHelper.Lerp(0, 100, uCheatAmount);
						break;
					case THCheatOpcodes.HealthDropAmount:
						cheatVals.mHealthDropAmount = MathHelper.Lerp(0, 100, uCheatAmount);
						break;
					case THCheatOpcodes.EffectivePowerNodes:
						cheatVals.mEffectivePowerNodes = ((int)iCheatValue & 0xF);
						break;
					case THCheatOpcodes.DroneLaunchSpeed:
						cheatVals.mDroneLaunchSpeed = MathHelper.Lerp(0, 8, uCheatAmount);
						break; 
					default:
						break;
				}
			}
			else
			{
				// Unrecognised text is marked invalid here, but it can still become valid below if
				// a room object's Passcode matches it.
				isValidPassword = false;
			}
			//Check for any actions in the room
			List<THMapObject> objects = currentRoom.GetMapObjects();
			// The prefix branches above may have shortened password, so this Passcode match uses
			// the shortened text.
			foreach (THMapObject mo in objects)
			{
				if (mo.mType == THMapObjectType.PasscodeAction &&
					password == mo.GetProperty("Passcode"))
				{
					// Enum.Parse ignores case and throws if the Action text names no THRoomAction;
					// likewise Int32.Parse below throws on a coordinate that is not an integer.
					THRoomAction action = (THRoomAction)Enum.Parse(typeof(THRoomAction), mo.GetProperty("Action"), true);
					if (action == THRoomAction.CopyTiles)
					{
						int sourceX = Int32.Parse(mo.GetProperty("SourceX"));
						int sourceY = Int32.Parse(mo.GetProperty("SourceY"));
						int destX = Int32.Parse(mo.GetProperty("DestX"));
						int destY = Int32.Parse(mo.GetProperty("DestY"));
						int sizeX = Int32.Parse(mo.GetProperty("Width"));
						int sizeY = Int32.Parse(mo.GetProperty("Height"));
						// Copies a Width by Height block from the source position to the
						// destination position within the same tile map.
						tileMap.CopyTiles(tileMap, new Rectangle(sourceX, sourceY, sizeX, sizeY), new Point(destX, destY));
						isValidPassword = true;
					}//if it's a copy tiles 
					//Show doors are unlocked
					currentRoom.RevealDoors();
					//Play a sound
					THGame.mGame.GetItemFactory().GetItemPickupSound().Play();
				}//If this is a passcode action that applies to this passcode
			}//for each object in the room

			//Unlock the Cryptologist Trophy on a valid password only
			//(doesn't matter whether it applies to the room or not)
			if (isValidPassword && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Cryptologist))
			{
				// Checked first, so an already unlocked trophy is not unlocked a second time.
				THGame.mGame.GetTrophyManager().Unlock(THTrophies.Cryptologist);
			}
		}//end ActivatePassword()

		/// <summary>
		/// Mirrors ActivatePassword for lasting effects; cutscene and track passwords have no
		/// branch here, so removing them changes nothing, and mCheatsUsed stays set after a cheat
		/// is removed.
		/// </summary>
		private void DeactivatePassword(string password)
		{
			THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();

			THTileMap tileMap = currentRoom.GetTileMap();
			Rectangle roomBounds = currentRoom.GetTileBounds();

			//Handle special cases
			if (password == "JUSTINBAILEY")
			{
				THGame.mGame.GetCurrentSave().mJustinBailey = false;
				//Fix the trace's inventory if the game is running
				if (THGame.IsGameplay() && THGame.GetGameplay().GetTrace() != null)
				{
					THGame.GetGameplay().GetTrace().RebuildInventory();
				}
			}
			else if (password == "AXIOAAOETYZA")
			{
				tileMap.ApplyTileDelegate(roomBounds, new THWalkOnWaterFunctor(tileMap).Remove);
			}
			else if (password == "REVEALSUDRAN")
			{
				THGame.mGame.GetCurrentSave().mTranslatePrimordial = false;
			}
			else if (password == "REVEALVYKHYA")
			{
				THGame.mGame.GetCurrentSave().mTranslateVykhya = false;
			}
			else if (String.Compare(password, 0, "AXIO", 0, 4, true) == 0)//Cheat Code
			{
				password = password.Substring(4);
				ulong uCheatValue = Password8ToLong(password);
				uint opCode = (uint)((uCheatValue >> 9) & 0xFFFFFFFF);

				THCheatValues cheatVals = THGame.mGame.GetCurrentSave().GetCheatValues();
				// Each recognised opcode copies the matching field back from the save's default
				// set, so the amount bits are not needed to undo a cheat.
				THCheatValues defaultCheatVals = THGame.mGame.GetCurrentSave().GetDefaultCheatValues();
				switch ((THCheatOpcodes)opCode)
				{
					case THCheatOpcodes.TraceGravity://Cheat_TraceGravity
						cheatVals.mTraceGravity = defaultCheatVals.mTraceGravity;
						break;
					case THCheatOpcodes.TraceReleaseGravity://Cheat_TraceReleaseGravity
						cheatVals.mTraceJumpReleaseGravity = defaultCheatVals.mTraceJumpReleaseGravity;
						break;
					case THCheatOpcodes.TraceJumpVelocity://Cheat_TraceJumpVelocity
						cheatVals.mTraceJumpVelocity = defaultCheatVals.mTraceJumpVelocity;
						break;
					case THCheatOpcodes.DroneGravity://Cheat_DroneGravity
						cheatVals.mDroneGravity = defaultCheatVals.mDroneGravity;
						break;
					case THCheatOpcodes.DroneReleaseGravity://Cheat_DroneReleaseGravity
						cheatVals.mDroneJumpReleaseGravity = defaultCheatVals.mDroneJumpReleaseGravity;
						break;
					case THCheatOpcodes.DroneJumpVelocity://Cheat_DroneJumpVelocity
						cheatVals.mDroneJumpVelocity = defaultCheatVals.mDroneJumpVelocity;
						break;
					case THCheatOpcodes.PCWeaponCooldown://Cheat_PCWeaponCooldown
						cheatVals.mPCWeaponCooldown = defaultCheatVals.mPCWeaponCooldown;
						break;
					case THCheatOpcodes.PCProjectileSpeed://Cheat_PCProjectileSpeed
						cheatVals.mPCProjectileSpeed = defaultCheatVals.mPCProjectileSpeed;
						break;
					case THCheatOpcodes.PCDamage://Cheat_PCDamage
						cheatVals.mPCDamage = defaultCheatVals.mPCDamage;
						break;
					case THCheatOpcodes.EnemyDamage://Cheat_EnemyDamage
						cheatVals.mEnemyDamage = defaultCheatVals.mEnemyDamage;
						break;
					case THCheatOpcodes.NumSizeNodes:
						cheatVals.mNumSizeNodes = defaultCheatVals.mNumSizeNodes;
						break;
					case THCheatOpcodes.NumRangeNodes:
						cheatVals.mNumRangeNodes = defaultCheatVals.mNumRangeNodes;
						break;
					case THCheatOpcodes.MaxHitPoints:
						cheatVals.mMaxHitPoints = defaultCheatVals.mMaxHitPoints;
						break;
					case THCheatOpcodes.MaxGlitchBombs:
						cheatVals.mMaxGlitchBombs = defaultCheatVals.mMaxGlitchBombs;
						break;
					case THCheatOpcodes.HealthDropPercent:
						cheatVals.mHealthDropPercent = defaultCheatVals.mHealthDropPercent;
						break;
					case THCheatOpcodes.HealthDropAmount:
						cheatVals.mHealthDropAmount = defaultCheatVals.mHealthDropAmount;
						break;
					case THCheatOpcodes.EffectivePowerNodes:
						cheatVals.mEffectivePowerNodes = defaultCheatVals.mEffectivePowerNodes;
						break;
					case THCheatOpcodes.DroneLaunchSpeed:
						cheatVals.mDroneLaunchSpeed = defaultCheatVals.mDroneLaunchSpeed;
						break;
					default:
						break;
				}
			}
		}
	}

	/// <summary>
	/// mX and mY are serialized as XML attributes, and the item set is written as repeated mItem
	/// elements with no wrapping element.
	/// </summary>
	public class THAreaSaveData
	{
		public string mAreaName;
		public int mSeed;
		public int mScreenCount;
		[System.Xml.Serialization.XmlAttribute("mX")]
		public float mX;
		[System.Xml.Serialization.XmlAttribute("mY")]
		public float mY;
		[System.Xml.Serialization.XmlElement("mItem")]
		public HashSet<string> mItems = new HashSet<string>();
	}

	public class THSecretWorldSaveData
	{
		public string mAreaName;
		public string mSecretWorldName;

		public string mPrimaryItem;
		public string mSecondaryItem;
	}

	public class THPasswordSaveEntry
	{
		public bool mEnabled;
		public string mPassword = "";

		public THPasswordSaveEntry()
		{
		}
		/// <summary>
		/// Copies both fields from another entry; other must not be null.
		/// </summary>
		public THPasswordSaveEntry(THPasswordSaveEntry other)
		{
			mPassword = string.Copy(other.mPassword);
			mEnabled = other.mEnabled;
		}
	}

	public class THSpeedrunCheckpoint
	{
		public string mName;
		public long mFrames;

		public THSpeedrunCheckpoint()
		{
		}

		public THSpeedrunCheckpoint(string name, long frames)
		{
			mName = name;
			mFrames = frames;
		}
	}

	/// <summary>
	/// Float fields start at 1 and integer fields at 0; ActivatePassword overwrites them from cheat
	/// amounts, and DeactivatePassword restores them from the save's default set.
	/// </summary>
	class THCheatValues
	{
		public int mNumSizeNodes;
		public int mNumRangeNodes;
		public int mMaxHitPoints;
		public int mMaxGlitchBombs;
		public int mEffectivePowerNodes;
		public float mTraceJumpVelocity = 1;
		public float mTraceGravity = 1;
		public float mTraceJumpReleaseGravity = 1;
		public float mDroneJumpVelocity = 1;
		public float mDroneGravity = 1;
		public float mDroneJumpReleaseGravity = 1;
		public float mPCWeaponCooldown = 1;
		public float mPCProjectileSpeed = 1;
		public float mPCDamage = 1;
		public float mEnemyDamage = 1;
		public float mHealthDropPercent = 1;
		public float mHealthDropAmount = 1;
		public float mDroneLaunchSpeed = 1;
	}
}
