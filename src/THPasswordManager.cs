/*
 * Turns passwords stored in the five save slots into game effects and undoes them again.
 * OnPasswordsChanged compares the enabled slots with mActivePasswords, calls DeactivatePassword
 * for those that dropped out before ActivatePassword for new ones, then keeps the enabled set as
 * the new active set. ActivatePassword handles three kinds of input: fixed words that toggle save
 * flags, CUTSCENE and TRACK prefixes that start a cutscene or song, and AXIO-prefixed codes whose
 * last eight base-36 characters carry a scrambled opcode and value, read through Password8ToLong
 * and DecodeBits. A matching passcode object in the current room also fires, and a successful
 * password unlocks a trophy.
 */
namespace WelveRex
{
	class THPasswordManager
	{
		/// <summary>
		/// Matches the length of every named password here, and of the four-character AXIO prefix
		/// plus eight encoded characters.
		/// </summary>
		public const int PASSWORD_LENGTH = 12;
		
		/// <summary>
		/// Each opcode is compared against bits 9 through 40 of a decoded AXIO value.
		/// </summary>
		enum THCheatOpcodes: uint {
			TraceGravity = unchecked(3737844653u),
			TraceReleaseGravity = unchecked(4195425054u),
			TraceJumpVelocity = unchecked(218157549u),
			DroneGravity = unchecked(13634989u),
			DroneReleaseGravity = unchecked(262213887u),
			DroneJumpVelocity = unchecked(4200069719u),
			PCWeaponCooldown = unchecked(3221340161u),
			PCProjectileSpeed = unchecked(4054171877u),
			PCDamage = unchecked(3517645084u),
			EnemyDamage = unchecked(2774143469u),
			NumSizeNodes = unchecked(3222295969u),
			NumRangeNodes = unchecked(3466927701u),
			MaxHitPoints = unchecked(2954754766u),
			MaxGlitchBombs = unchecked(11582445u),
			HealthDropPercent = unchecked(2984599249u),
			HealthDropAmount = unchecked(3231835598u),
			EffectivePowerNodes = unchecked(2969620973u),
			DroneLaunchSpeed = unchecked(10555877u)
		}

		/// <summary>
		/// Passwords whose effects are currently applied; OnPasswordsChanged replaces it with the
		/// enabled slot set once the difference is applied, and OnRoomActivate walks it.
		/// </summary>
		protected System.Collections.Generic.HashSet<string> mActivePasswords =
			new System.Collections.Generic.HashSet<string>();

		public THPasswordManager()
		{
		}
		
		/// <summary>
		/// Only passwords whose enabled state changed are touched, so a password that is already
		/// active is not applied a second time here.
		/// </summary>
		internal void OnPasswordsChanged()
		{
			THSaveData save = THGame.mGame.GetCurrentSave();
			System.Collections.Generic.HashSet<string> enabledPasswords =
					new System.Collections.Generic.HashSet<string>();
			// The save holds five password slots; two enabled slots with the same text add it
			// once, because the set drops duplicates.
			for(int passwordNo = 0; passwordNo < 5; passwordNo++) {
				THPasswordSaveEntry passwordEntry = save.GetPassword(passwordNo);
				if(passwordEntry.mEnabled) {
					enabledPasswords.Add(passwordEntry.mPassword);
				}
			}
			
			// Deactivation runs before activation, so removed effects are undone before new ones
			// are applied.
			System.Collections.Generic.HashSet<string> passwordsToDeactivate =
					new System.Collections.Generic.HashSet<string>(mActivePasswords);
			passwordsToDeactivate.ExceptWith(enabledPasswords);
			foreach(string password in passwordsToDeactivate) {
				DeactivatePassword(password);
			}
			
			System.Collections.Generic.HashSet<string> passwordsToActivate =
					new System.Collections.Generic.HashSet<string>(enabledPasswords);
			passwordsToActivate.ExceptWith(mActivePasswords);
			foreach(string password in passwordsToActivate) {
				ActivatePassword(password);
			}
			
			mActivePasswords = enabledPasswords;
		}
		
		/// <summary>
		/// Disables and undoes every enabled save slot holding one of the first three given
		/// passwords, then runs the same slot comparison as the parameterless overload; slots
		/// disabled here are missing from the enabled set built next, so the comparison treats them
		/// as removed.
		/// </summary>
		internal void OnPasswordsChanged(string[] passwords)
		{
			DeactivatePasswords(passwords);
			
			THSaveData save = THGame.mGame.GetCurrentSave();
			System.Collections.Generic.HashSet<string> enabledPasswords =
					new System.Collections.Generic.HashSet<string>();
			for(int passwordNo = 0; passwordNo < 5; passwordNo++) {
				THPasswordSaveEntry passwordEntry = save.GetPassword(passwordNo);
				if(passwordEntry.mEnabled) {
					enabledPasswords.Add(passwordEntry.mPassword);
				}
			}
			
			System.Collections.Generic.HashSet<string> passwordsToDeactivate =
					new System.Collections.Generic.HashSet<string>(mActivePasswords);
			passwordsToDeactivate.ExceptWith(enabledPasswords);
			foreach(string password in passwordsToDeactivate) {
				DeactivatePassword(password);
			}
			
			System.Collections.Generic.HashSet<string> passwordsToActivate =
					new System.Collections.Generic.HashSet<string>(enabledPasswords);
			passwordsToActivate.ExceptWith(mActivePasswords);
			foreach(string password in passwordsToActivate) {
				ActivatePassword(password);
			}
			
			mActivePasswords = enabledPasswords;
		}
		
		/// <summary>
		/// Reapplies active passwords whose effect is written into the current room's tile map,
		/// since ActivatePassword applied them only to the room that was current at that time.
		/// </summary>
		internal void OnRoomActivate()
		{
			foreach(string password in mActivePasswords) {
				if(AppliesOnRoomActivate(password)) {
					ActivatePassword(password);
				}
			}
		}

		// Convert 8 character password string to a 64-bit unsigned number.
		// Valid characters: 0-9, A-Z, where A=10 and Z=35
		public static ulong Password8ToLong(string password)
		{
			long value = 0;
			// Characters are read from the right, so i is the digit's place: for "00000010" only
			// the '1' at i = 1 counts, giving 36.
			for(int i = 0; i < password.Length; i++)
			{
				long digitValue = 0;
				int charOffset = password.Length - 1 - i;
				char c = password[charOffset];
				// Anything that is not a digit is treated as an offset from 'A', so the code
				// expects uppercase letters.
				if(char.IsDigit(c))
				{
					digitValue = (int)(c - '0');
				
				}
				else
				{
					digitValue = (int)(10 + (c - 'A'));
				}
				
				long placeValue = (long)System.Math.Pow(36.0, i);
				value += digitValue*placeValue;
			}
			
			unchecked {
				// 2821109907456 is 36^8, the number of eight-digit base-36 strings, and
				// 2199023255552 is 2^41; subtracting their difference maps the top 2^41 strings
				// onto 0 through 2^41 - 1.
				long offset = 2821109907456L - 2199023255552L;
				value -= offset;
			}
			// Strings below the offset come out negative and are clamped to 0, so "00000010"
			// decodes as DecodeBits(0), which is 0.
			value = System.Math.Max(value, 0);
			
			return DecodeBits((ulong)value);
		}
		
		// Convert a 64-bit unsigned value to 8 character password string
		// Valid characters: 0-9, A-Z, where A=10 and Z=35
		public static string LongToPassword8(ulong uValue)
		{
			// Scrambles first, then adds the offset that Password8ToLong subtracts; a scrambled
			// value below 2^41 stays below 36^8 and fits in eight digits.
			uValue = EncodeBits(uValue);
			
			unchecked
			{
				ulong offset = 2821109907456ul - 2199023255552ul;
				uValue += offset;
			}
			string password = "";
			// Emits the least significant digit first and prepends it, so the result is always
			// eight characters with leading zeros kept; a remainder of 35 becomes 'Z' and 10
			// becomes 'A'.
			for(int i = 0; i < 8; i++)
			{
				ulong digitValue = uValue % 36;
			
				char c;
				if(digitValue < 10)
					c = (char)('0' + digitValue);
				else
					c = (char)('A' + digitValue - 10);
				
				password = c + password;
				
				uValue /= 36;
			}
			
			return password;
		}
		
		/// <summary>
		/// Exchanges two bits and leaves the rest; with bitA equal to bitB the value comes back
		/// unchanged, and for value 2 with bits 0 and 1 it returns 1. Bit indexes must lie from 0
		/// to 63.
		/// </summary>
		public static ulong SwapBits(ulong value, int bitA, int bitB)
		{
			ulong bitAValue = (value >> bitA) & 1u;
			ulong bitBValue = (value >> bitB) & 1u;
			ulong bitAMask = 1ul << bitA;
			ulong bitBMask = 1ul << bitB;
			value &= ~bitAMask;
			value &= ~bitBMask;
			value |= bitAValue << bitB;
			value |= bitBValue << bitA;
			
			return value;
		}
	
		/// <summary>
		/// The seven swapped pairs share no bit, so their order does not matter and each swap
		/// undoes itself, which lets DecodeBits replay the same list.
		/// </summary>
		public static ulong EncodeBits(ulong bits)
		{
			bits = SwapBits(bits, 0, 9);
			bits = SwapBits(bits, 1, 36);
			bits = SwapBits(bits, 2, 19);
			bits = SwapBits(bits, 4, 25);
			bits = SwapBits(bits, 5, 29);
			bits = SwapBits(bits, 6, 13);
			bits = SwapBits(bits, 8, 40);	
			
			// Bit 40 is kept as it is.
			ulong storedMsb = bits & (1ul << 40);
			
			// Swap the high and low nibble of each of the five low bytes.
			bits = ((bits & 0xF0F0F0F0F0ul) >> 4) | ((bits & 0x0F0F0F0F0Ful) << 4);
			// Only bits 0 to 40 survive: the nibble swap covers bits 0 to 39 and bit 40 is put
			// back, so anything from bit 41 up is lost.
			bits |= storedMsb;
			
			return bits;
		}
	
		/// <summary>
		/// Inverts EncodeBits by undoing the nibble swap first and the bit swaps second, the
		/// reverse of the encode order, so DecodeBits(EncodeBits(x)) equals x for any x below 2^41.
		/// </summary>
		public static ulong DecodeBits(ulong bits)
		{
			ulong storedMsb = bits & (1ul << 40);
			
			// Swap the high and low nibble of each of the five low bytes back.
			bits = ((bits & 0xF0F0F0F0F0ul) >> 4) | ((bits & 0x0F0F0F0F0Ful) << 4);
			bits |= storedMsb;
			
			bits = SwapBits(bits, 0, 9);
			bits = SwapBits(bits, 1, 36);
			bits = SwapBits(bits, 2, 19);
			bits = SwapBits(bits, 4, 25);
			bits = SwapBits(bits, 5, 29);
			bits = SwapBits(bits, 6, 13);
			bits = SwapBits(bits, 8, 40);	
			
			return bits;
		}

		public static void DebugPrintPassword()
		{
		}
		
		/// <summary>
		/// Reports whether a password acts at once: cutscene and track codes, and any code matched
		/// by a PasscodeAction object in the current room.
		/// </summary>
		public bool IsInstantaneous(string password)
		{
			if(password.StartsWith("CUTSCENE")) {
				return true;
			}
			else if(password.StartsWith("TRACK")) {
				return true;
			}
			else {
				foreach(THMapObject mapObj in THGame.GetGameplay().GetCurrentRoom().GetMapObjects()) {
					if(mapObj.mType == THMapObjectType.PasscodeAction &&
							password == mapObj.GetProperty("Passcode")) {
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Only this password is reapplied on room entry, because its effect lives in the current
		/// room's tiles.
		/// </summary>
		public bool AppliesOnRoomActivate(string password) {
			if(password == "AXIOAAOETYZA") {
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Applies one password's effect; appliedPassword starts true, is cleared when no branch
		/// recognises the text, and can be set again by a matching room passcode object below.
		/// </summary>
		internal void ActivatePassword(string password)
		{
			// Room, tile map and bounds are fetched before any branch runs, so a current room is
			// required even for passwords that only change save flags.
			THRoom room = THGame.GetGameplay().GetCurrentRoom();
			THTileMap tileMap = room.GetTileMap();
			Microsoft.Xna.Framework.Rectangle tileBounds = room.GetTileBounds();
			bool appliedPassword = true;
			// This check stands apart from the if-else chain that follows, so the chain is still
			// evaluated for this password.
			if(password == "SECRETWINDOW") {
				THGame.mGame.GetCurrentSave().mCheatsUsed = true;
				THGame.mGame.GetCurrentSave().GetCheatValues().mPracticeMenus = true;
				THGame.mGame.GetCurrentSave().mSecretWindow = true;
			}
			if(password == "JUSTINBAILEY") {
				THGame.mGame.GetCurrentSave().mJustinBailey = true;
				// The inventory is rebuilt only while gameplay runs and the player object exists;
				// otherwise only the save flag changes.
				if(THGame.IsGameplay() && THGame.GetGameplay().GetTrace() != null) {
					THGame.GetGameplay().GetTrace().RebuildInventory();
				}
			}
			else if(password == "SEETHEMATRIX") {
				THGame.mGame.GetCurrentSave().mTraceBlack = true;
				if(THGame.IsGameplay() && THGame.GetGameplay().GetTrace() != null) {
					THGame.GetGameplay().GetTrace().RebuildInventory();
				}
			}
			else if(password == "CALLINTRACEY") {
				THGame.mGame.GetCurrentSave().mTraceYellow = true;
				if(THGame.IsGameplay() && THGame.GetGameplay().GetTrace() != null) {
					THGame.GetGameplay().GetTrace().RebuildInventory();
				}
			}
			else if(password == "SECRETJACKET") {
				THGame.mGame.GetCurrentSave().mTraceBlues = true;
				if(THGame.IsGameplay() && THGame.GetGameplay().GetTrace() != null) {
					THGame.GetGameplay().GetTrace().RebuildInventory();
				}
			}
			else if(password == "AXIOAAOETYZA") {
				THTileDelegate @delegate =
						new THWalkOnWaterFunctor(tileMap).Apply;
				tileMap.ApplyTileDelegate(tileBounds, @delegate);
			}
			else if(password == "REVEALSUDRAN") {
				THGame.mGame.GetCurrentSave().mTranslatePrimordial = true;
			}
			else if(password == "REVEALVYKHYA") {
				THGame.mGame.GetCurrentSave().mTranslateVykhya = true;
			}
			else if(password.StartsWith("CUTSCENE")) {
				// Strips "CUTSCENE" and parses the rest, so CUTSCENE3 plays cutscene 3 when the
				// factory has more than three; text that does not parse or is out of range clears
				// appliedPassword.
				password = password.Substring(8);
				int cutsceneNo;
				if(int.TryParse(password, out cutsceneNo) &&
						cutsceneNo < THGame.mGame.GetCutsceneFactory().GetCutsceneCount()) {
					string cutsceneName = THGame.mGame.GetCutsceneFactory().GetCutsceneName(cutsceneNo);
					THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene(
							cutsceneName, THGame.GetGameplay().GetContent(), null);
					THGame.mGame.AddUIState(cutscene);
				}
				else {
					appliedPassword = false;
				}
			}
			else if(password.StartsWith("TRACK")) {
				// Same pattern for songs: TRACK2 plays song 2 when there are more than two songs,
				// and anything else clears appliedPassword.
				password = password.Substring(5);
				int trackNo;
				if(int.TryParse(password, out trackNo) &&
						trackNo < THGame.mGame.mAudio.GetSongCount()) {
					THGame.mGame.mAudio.PlaySong(trackNo, true);
				}
				else {
					appliedPassword = false;
				}
			}
			else if(string.Compare(password, 0, "AXIO", 0, 4, true) == 0) {
				THGame.mGame.GetCurrentSave().mCheatsUsed = true;
				// From here password holds only the text after the prefix, and the passcode-object
				// loop below compares against that suffix.
				password = password.Substring(4);
				ulong uValue = Password8ToLong(password);
				// Bits 9 to 40 select the opcode and bits 0 to 8 hold a value from 0 to 511.
				uint valueMask = (uint)((uValue >> 9) & 0xffffffff);
				uint valueBits = (uint)(uValue & 0x1ff);
				
				// Scales to the range 0 to 1: 511 gives 1.0, so TraceGravity becomes 4.0, while
				// 128 gives about 0.25, so it becomes about 1.0.
				float value = (float)valueBits / (float)0x1ff;
				
				THCheatValues cheatVal = THGame.mGame.GetCurrentSave().GetCheatValues();
				switch((THCheatOpcodes)valueMask) {
				case THCheatOpcodes.TraceGravity:
					cheatVal.mTraceGravity = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 4.0f, value);
					break;
				case THCheatOpcodes.TraceReleaseGravity:
					cheatVal.mTraceJumpReleaseGravity = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 4.0f, value);
					break;
				case THCheatOpcodes.TraceJumpVelocity:
					cheatVal.mTraceJumpVelocity = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 8.0f, value);
					break;
				
				case THCheatOpcodes.DroneGravity:
					cheatVal.mDroneGravity = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 4.0f, value);
					break;
				case THCheatOpcodes.DroneReleaseGravity:
					cheatVal.mDroneJumpReleaseGravity = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 4.0f, value);
					break;
				case THCheatOpcodes.DroneJumpVelocity:
					cheatVal.mDroneJumpVelocity = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 8.0f, value);
					break;
				
				case THCheatOpcodes.PCWeaponCooldown:
					cheatVal.mPCWeaponCooldown = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 2.0f, value);
					break;
				case THCheatOpcodes.PCProjectileSpeed:
					cheatVal.mPCProjectileSpeed = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 8.0f, value);
					break;
				case THCheatOpcodes.PCDamage:
					cheatVal.mPCDamage = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 10.0f, value);
					break;
				
				case THCheatOpcodes.EnemyDamage:
					cheatVal.mEnemyDamage = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 10.0f, value);
					break;
				
				case THCheatOpcodes.NumSizeNodes:
					// Integer settings use only the low four bits, giving 0 to 15; MaxHitPoints
					// multiplies that by 100, up to 1500.
					cheatVal.mNumSizeNodes = (int)valueBits & 15;
					break;
				case THCheatOpcodes.NumRangeNodes:
					cheatVal.mNumRangeNodes = (int)valueBits & 15;
					break;
				case THCheatOpcodes.MaxHitPoints:
					cheatVal.mMaxHitPoints = ((int)valueBits & 15) * 100;
					break;
				case THCheatOpcodes.MaxGlitchBombs:
					cheatVal.mMaxGlitchBombs = (int)valueBits & 15;
					break;
				case THCheatOpcodes.HealthDropPercent:
					cheatVal.mHealthDropPercent = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 100.0f, value);
					break;
				case THCheatOpcodes.HealthDropAmount:
					cheatVal.mHealthDropAmount = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 100.0f, value);
					break;
				case THCheatOpcodes.EffectivePowerNodes:
					cheatVal.mEffectivePowerNodes = (int)valueBits & 15;
					break;
				case THCheatOpcodes.DroneLaunchSpeed:
					cheatVal.mDroneLaunchSpeed = Microsoft.Xna.Framework.MathHelper.Lerp(0.0f, 8.0f, value);
					break;
				
				// An unknown opcode changes nothing but leaves appliedPassword true.
				default:
					break;
				}
			}
			else {
				appliedPassword = false;
			}
			
			// Room passcode objects fire on top of any built-in effect; each match reveals the
			// room's doors and plays the pickup sound whatever its action, but only CopyTiles
			// marks the password as applied.
			foreach(THMapObject mapObject in room.GetMapObjects()) {
				if(mapObject.mType == THMapObjectType.PasscodeAction &&
						password == mapObject.GetProperty("Passcode")) {
					
					// Enum.Parse ignores case here and throws if the Action property names no
					// THRoomAction; the int.Parse calls below likewise throw on text that is not a
					// number.
					THRoomAction action = (THRoomAction)System.Enum.Parse(
						typeof(THRoomAction), mapObject.GetProperty("Action"), true);
					if(action == THRoomAction.CopyTiles) {
						int sourceX = int.Parse(mapObject.GetProperty("SourceX"));
						int sourceY = int.Parse(mapObject.GetProperty("SourceY"));
						int destX = int.Parse(mapObject.GetProperty("DestX"));
						int destY = int.Parse(mapObject.GetProperty("DestY"));
						int width = int.Parse(mapObject.GetProperty("Width"));
						int height = int.Parse(mapObject.GetProperty("Height"));
						// Copies a width-by-height block of tiles from the source corner to the
						// destination point within the same tile map.
						tileMap.CopyTiles(tileMap, new Microsoft.Xna.Framework.Rectangle(
							sourceX, sourceY, width, height), new Microsoft.Xna.Framework.Point(
								destX, destY));
						appliedPassword = true;
					}
					room.RevealDoors();
					THGame.mGame.GetItemFactory().GetItemPickupSound().Play();
				}
			}
			
			// The trophy is unlocked once; later successful passwords find it already unlocked.
			if(appliedPassword) {
				if(!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Cryptologist)) {
					THGame.mGame.GetTrophyManager().Unlock(THTrophies.Cryptologist);
				}
			}
		}
		
		/// <summary>
		/// Compares each enabled slot only with the first three array entries, so the array needs
		/// at least three elements whenever a slot is enabled; matching slots are disabled in the
		/// save and their effects undone.
		/// </summary>
		public void DeactivatePasswords(string[] password)
		{
			for(int passwordNo = 0; passwordNo < 5; passwordNo++)
			{
				THPasswordSaveEntry passwordEntry = THGame.mGame.GetCurrentSave().GetPassword(passwordNo);

				if(passwordEntry.mEnabled)
				{
					if(passwordEntry.mPassword == password[0] ||
							passwordEntry.mPassword == password[1] ||
							passwordEntry.mPassword == password[2]) {
						passwordEntry.mEnabled = false;
						DeactivatePassword(passwordEntry.mPassword);
					}
				}
			}
		}
		
		/// <summary>
		/// Mirrors ActivatePassword for the lasting effects by restoring flags and cheat values;
		/// cutscene, track and room passcode effects are not undone.
		/// </summary>
		private void DeactivatePassword(string password)
		{
			THRoom room = THGame.GetGameplay().GetCurrentRoom();
			THTileMap tileMap = room.GetTileMap();
			Microsoft.Xna.Framework.Rectangle tileBounds = room.GetTileBounds();
			if(password == "SECRETWINDOW") {
				// mCheatsUsed is left set, so the save keeps its cheat mark.
				THGame.mGame.GetCurrentSave().GetCheatValues().mPracticeMenus = false;

				THGame.mGame.GetCurrentSave().mSecretWindow = false;
			}
			if(password == "JUSTINBAILEY") {
				THGame.mGame.GetCurrentSave().mJustinBailey = false;
				if(THGame.IsGameplay() && THGame.GetGameplay().GetTrace() != null) {
					THGame.GetGameplay().GetTrace().RebuildInventory();
				}
			}
			else if(password == "SEETHEMATRIX") {
				THGame.mGame.GetCurrentSave().mTraceBlack = false;
				if(THGame.IsGameplay() && THGame.GetGameplay().GetTrace() != null) {
					THGame.GetGameplay().GetTrace().RebuildInventory();
				}
			}
			else if(password == "CALLINTRACEY") {
				THGame.mGame.GetCurrentSave().mTraceYellow = false;
				if(THGame.IsGameplay() && THGame.GetGameplay().GetTrace() != null) {
					THGame.GetGameplay().GetTrace().RebuildInventory();
				}
			}
			if(password == "SECRETJACKET") {
				THGame.mGame.GetCurrentSave().mTraceBlues = false;
				if(THGame.IsGameplay() && THGame.GetGameplay().GetTrace() != null) {
					THGame.GetGameplay().GetTrace().RebuildInventory();
				}
			}
			else if(password == "AXIOAAOETYZA") {
				// Remove is the counterpart of the Apply delegate used on activation and covers
				// only the current room's tile bounds.
				THTileDelegate @delegate =
						new THWalkOnWaterFunctor(tileMap).Remove;
				tileMap.ApplyTileDelegate(tileBounds, @delegate);
			}
			else if(password == "REVEALSUDRAN") {
				THGame.mGame.GetCurrentSave().mTranslatePrimordial = false;
			}
			else if(password == "REVEALVYKHYA") {
				THGame.mGame.GetCurrentSave().mTranslateVykhya = false;
			}
			else if(string.Compare(password, 0, "AXIO", 0, 4, true) == 0) {
				password = password.Substring(4);
				ulong uValue = Password8ToLong(password);
				// Only the opcode is needed, because each field is restored from the save's
				// default cheat values rather than from the encoded value.
				uint valueMask = (uint)((uValue >> 9) & 0xffffffff);
				
				THCheatValues cheatVal = THGame.mGame.GetCurrentSave().GetCheatValues();
				THCheatValues defaults = THGame.mGame.GetCurrentSave().GetDefaultCheatValues();
				switch((THCheatOpcodes)valueMask) {
				case THCheatOpcodes.TraceGravity:
					cheatVal.mTraceGravity = defaults.mTraceGravity;
					break;
				case THCheatOpcodes.TraceReleaseGravity:
					cheatVal.mTraceJumpReleaseGravity = defaults.mTraceJumpReleaseGravity;
					break;
				case THCheatOpcodes.TraceJumpVelocity:
					cheatVal.mTraceJumpVelocity = defaults.mTraceJumpVelocity;
					break;
				
				case THCheatOpcodes.DroneGravity:
					cheatVal.mDroneGravity = defaults.mDroneGravity;
					break;
				case THCheatOpcodes.DroneReleaseGravity:
					cheatVal.mDroneJumpReleaseGravity = defaults.mDroneJumpReleaseGravity;
					break;
				case THCheatOpcodes.DroneJumpVelocity:
					cheatVal.mDroneJumpVelocity = defaults.mDroneJumpVelocity;
					break;
				
				case THCheatOpcodes.PCWeaponCooldown:
					cheatVal.mPCWeaponCooldown = defaults.mPCWeaponCooldown;
					break;
				case THCheatOpcodes.PCProjectileSpeed:
					cheatVal.mPCProjectileSpeed = defaults.mPCProjectileSpeed;
					break;
				case THCheatOpcodes.PCDamage:
					cheatVal.mPCDamage = defaults.mPCDamage;
					break;
				
				case THCheatOpcodes.EnemyDamage:
					cheatVal.mEnemyDamage = defaults.mEnemyDamage;
					break;
				
				case THCheatOpcodes.NumSizeNodes:
					cheatVal.mNumSizeNodes = defaults.mNumSizeNodes;
					break;
				case THCheatOpcodes.NumRangeNodes:
					cheatVal.mNumRangeNodes = defaults.mNumRangeNodes;
					break;
				case THCheatOpcodes.MaxHitPoints:
					cheatVal.mMaxHitPoints = defaults.mMaxHitPoints;
					break;
				case THCheatOpcodes.MaxGlitchBombs:
					cheatVal.mMaxGlitchBombs = defaults.mMaxGlitchBombs;
					break;
				case THCheatOpcodes.HealthDropPercent:
					cheatVal.mHealthDropPercent = defaults.mHealthDropPercent;
					break;
				case THCheatOpcodes.HealthDropAmount:
					cheatVal.mHealthDropAmount = defaults.mHealthDropAmount;
					break;
				case THCheatOpcodes.EffectivePowerNodes:
					cheatVal.mEffectivePowerNodes = defaults.mEffectivePowerNodes;
					break;
				case THCheatOpcodes.DroneLaunchSpeed:
					cheatVal.mDroneLaunchSpeed = defaults.mDroneLaunchSpeed;
					break;
				}
			}
		}
	}
}
