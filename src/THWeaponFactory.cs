using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// Builds weapons from the weapon XML. A weapon without its own mSpriteSheet draws from the
    /// effects manager's sprite effects sheet.
    /// </summary>
    class THWeaponFactory
    {
        private readonly THWeaponSettings mWeaponSettings;
        private Dictionary<string, THWeaponData> mWeaponData;
        /// <summary>
        /// The one shared instance of each weapon handed out by GetWeapon, built on first request.
        /// </summary>
        private Dictionary<string, THWeapon> mWeapons = new Dictionary<string, THWeapon>();
        private ContentManager mContent;
        /// <summary>
        /// Static like the creature factory's, so registrations outlive any single factory.
        /// </summary>
        private static Dictionary<string, THWeaponCreationDelegate> mCreationDelegates = new Dictionary<string, THWeaponCreationDelegate>();

        /// <summary>
        /// Registers a constructor for a weapon name, checked ahead of the built-in names in
        /// CreateWeapon. The first registration for a name is kept.
        /// </summary>
        public static void AddDelegate(string name, THWeaponCreationDelegate creator)
        {
            if (mCreationDelegates.ContainsKey(name))
            {
                THDebug.PrintVerbose("Weapon factory already contains a creation delegate for weapon " + name);
                return;
            }

            mCreationDelegates[name] = creator;
        }

        /// <summary>
        /// A later entry with the same mName replaces the earlier one.
        /// </summary>
        public THWeaponFactory(ContentManager content, string xmlFile)
        {
            mContent = content;
            mWeaponSettings = (THWeaponSettings)THXMLDataLoader.Deserialize(xmlFile, typeof(THWeaponSettings));
            mWeaponData = new Dictionary<string, THWeaponData>();
            foreach (THWeaponData d in mWeaponSettings.mWeaponDataList)
            {
                mWeaponData[d.mName] = d;
            }
        }

        /// <summary>
        /// Returns the shared instance of the named weapon, built on the first request. Null and
        /// unknown names give null, so a save with no current weapon equips nothing.
        /// </summary>
        public THWeapon GetWeapon(string name)
        {
            if (name == null)
            {
                return null;
            }

            THWeapon weapon;
            if (!mWeapons.TryGetValue(name, out weapon))
            {
                weapon = CreateWeapon(mContent, name);
                if (weapon != null)
                {
                    mWeapons[name] = weapon;
                }
            }

            return weapon;
        }

        /// <summary>
        /// Builds a new instance that the caller owns. A registered delegate wins, then the
        /// built-in names; any other listed name gets a plain THWeapon. Unknown names give null.
        /// </summary>
        public THWeapon CreateWeapon(ContentManager content, string name)
        {
            if (name == null || !mWeaponData.ContainsKey(name))
            {
                return null;
            }

            THWeaponData weaponData = mWeaponData[name];
            THSpriteData spriteData = THGame.GetGameplay().GetEffectsManager().GetSpriteEffectsData();
            Texture2D texture = THGame.GetGameplay().GetEffectsManager().GetSpriteEffectsTexture();

            if (mCreationDelegates.ContainsKey(name))
            {
                return mCreationDelegates[name](content, weaponData, spriteData, texture);
            }
            else if (name == "DistortionField")
            {
                return new THDistortionField(content, weaponData, spriteData, texture);
            }
            else if (name == "FatBeam")
            {
                return new THFatBeam(content, weaponData, spriteData, texture);
            }
            else if (name == "FlameThrower")
            {
                return new THFlameThrower(content, weaponData, spriteData, texture);
            }
            else if (name == "GlitchBomb")
            {
                return new THGlitchBomb(content, weaponData, spriteData, texture);
            }
            else if (name == "Grapple")
            {
                return new THGrapple(content, weaponData, spriteData, texture);
            }
            else if (name == "IonBeam")
            {
                return new THIonBeam(content, weaponData, spriteData, texture);
            }
            else if (name == "LightningGun")
            {
                return new THLightningGun(content, weaponData, spriteData, texture);
            }
            else if (name == "Scythe")
            {
                return new THScythe(content, weaponData, spriteData, texture);
            }
            else if (name == "Shards")
            {
                return new THShards(content, weaponData, spriteData, texture);
            }
            else if (name == "TetheredCharge")
            {
                return new THTetheredCharge(content, weaponData, spriteData, texture);
            }
            else if (name == "TriCone")
            {
                return new THTriCone(content, weaponData, spriteData, texture);
            }
            else if (name == "WallTrace")
            {
                return new THWallTrace(content, weaponData, spriteData, texture);
            }
            else if (name == "WebSlicer")
            {
                return new THWebSlicer(content, weaponData, spriteData, texture);
            }

            return new THWeapon(content, weaponData, spriteData, texture);
        }

        /// <summary>
        /// Shuts down the shared instances; weapons from CreateWeapon belong to their callers.
        /// </summary>
        public void Shutdown()
        {
            foreach (THWeapon weapon in mWeapons.Values)
            {
                weapon.Shutdown();
            }
            mWeapons.Clear();
        }
    }
}
