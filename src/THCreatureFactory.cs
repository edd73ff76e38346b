/*
 * Builds creatures for the game from settings deserialized out of an XML file, and keeps those
 * settings, prebuilt melee weapons and a count of glitchable creatures for lookup by creature
 * name. Creation goes through a chain of Create overloads: a map object supplies the name,
 * position and flips, the name is resolved to its THCreatureData, and the data's name then picks
 * either a registered creation delegate or a built-in constructor. The table of creation delegates
 * is static, so every factory instance shares it. CorruptCreature reuses the same path to swap an
 * existing creature for its glitch counterpart while keeping some of its state.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THCreatureFactory
    {
        /// <summary>
        /// Holds the deserialized settings whose mCreatureDataList feeds both lookup dictionaries
        /// in the constructor.
        /// </summary>
        private readonly THCreatureSettings mCreatureSettings;
        /// <summary>
        /// Creature data keyed by mName; if two entries share a name, the later one replaces the
        /// earlier one.
        /// </summary>
        Dictionary<string, THCreatureData> mCreatureData;
        /// <summary>
        /// Static and public, so registrations persist across factory instances and can also be
        /// changed outside AddDelegate.
        /// </summary>
        public static Dictionary<string, THCreatureCreationDelegate> mCreationDelegates = new Dictionary<string, THCreatureCreationDelegate>();
        /// <summary>
        /// Only creatures whose data has an mMeleeWeapon get an entry here.
        /// </summary>
        Dictionary<string, THWeapon> mCreatureMeleeWeapons = new Dictionary<string, THWeapon>();
        /// <summary>
        /// Counts each list entry with mGlitchable set, so it is fixed once the constructor
        /// finishes.
        /// </summary>
        int mNumGlitchableCreatures;

        /// <summary>
        /// Registers a creation delegate under a creature name; the first registration for a name
        /// wins and later ones are ignored.
        /// </summary>
        public static void AddDelegate(string name, THCreatureCreationDelegate creator) 
        {
            // Rebuilds the table if it has been set to null from outside, because the field is
            // public.
            if (mCreationDelegates == null) 
            {
                mCreationDelegates = new Dictionary<string, THCreatureCreationDelegate>();
            }

            if (mCreationDelegates.ContainsKey(name))
            {
                // Can happen if a player tries to hot-reload the content and the delegates
                // don't get reset (because they're static)
                THDebug.PrintVerbose("Creature factory already contains a creation delegate for creature " + name);
                return;
            }

            // Delegates are looked up before any built-in creature type in the data-based Create,
            // so a delegate registered under a built-in name replaces that type.
            mCreationDelegates[name] = creator;
        }


        struct THGlitchCandidate
        {
            public string mName;
            public float mWeightMin;
            public float mWeightMax;
        }

        /// <summary>
        /// Loads the settings once and indexes them; the lookup and creation methods all rely on
        /// the dictionaries filled here.
        /// </summary>
        public THCreatureFactory(string xmlFile)
        {
            mCreatureSettings = (THCreatureSettings)THXMLDataLoader.Deserialize(xmlFile, typeof(THCreatureSettings));
            mCreatureData = new Dictionary<string,THCreatureData>();
           
            // Create a dictionary for easy lookup
            foreach (THCreatureData d in mCreatureSettings.mCreatureDataList)
            {
                mCreatureData[d.mName] = d;

                // The owner type and weapon type are overwritten whatever the XML gave, before the
                // weapon is built from that data.
                if (d.mMeleeWeapon != null) {
                    d.mMeleeWeapon.mOwnerType = THOwnerType.NPC;
                    d.mMeleeWeapon.mType = THWeaponType.MELEE;
                    THWeapon meleeWeapon = new THWeapon(null, d.mMeleeWeapon, null, null);
                    mCreatureMeleeWeapons[d.mName] = meleeWeapon;
                }

                if (d.mGlitchable) {
                    mNumGlitchableCreatures++;
                }
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the name is unknown.
        /// </summary>
        public THCreatureData GetCreatureData(string name)
        {
            if (mCreatureData.ContainsKey(name))
            {
                return mCreatureData[name];
            }

            return null;
        }

        /// <summary>
        /// Returns null for unknown names and for creatures with no melee weapon.
        /// </summary>
        public THWeapon GetMeleeWeapon(string name)
        {
            if (mCreatureMeleeWeapons.ContainsKey(name))
            {
                return mCreatureMeleeWeapons[name];
            }

            return null;
        }

        /// <summary>
        /// Only reports the count taken in the constructor; it does not filter the current
        /// creatures.
        /// </summary>
        public int GetNumGlitchableCreatures()
        {
            return mNumGlitchableCreatures;
        }

        /// <summary>
        /// Spawns from a map object, taking the name and flips from it and adding 8 to the x pixel
        /// position; for example, mXPixels 100 and mYPixels 40 give a position of (108, 40).
        /// </summary>
        public THCreature Create(ContentManager content, THMapObject mapObject)
        {
            return Create(content, mapObject, 
                mapObject.mName, 
                new Vector2(mapObject.mObjectData.mXPixels + 8,mapObject.mObjectData.mYPixels), 
                mapObject.mFlipH, 
                mapObject.mFlipV);
        }

        /// <summary>
        /// Resolves a name to its data and returns null for any name missing from the settings, so
        /// no delegate or constructor is reached then.
        /// </summary>
        public THCreature Create(
            ContentManager content,
            THMapObject mapObject, 
            string name, 
            Vector2 position, 
            bool flipH = false, 
            bool flipV = false)
        {
            if (mCreatureData.ContainsKey(name))
            {
                THCreatureData creatureData = mCreatureData[name];
                return Create(content, mapObject, creatureData, position, flipH, flipV);
            }

            return null;
        }

        /// <summary>
        /// The name alone picks the creature: registered delegates first, then the built-in types;
        /// any name matched by neither returns null.
        /// </summary>
        public THCreature Create(
            ContentManager content, 
            THMapObject mapObject, 
            THCreatureData creatureData, 
            Vector2 position, 
            bool flipH, 
            bool flipV)
        {
            string name = creatureData.mName;
            if (mCreationDelegates.ContainsKey(name))
            {
                // The delegate receives every argument, including the flips, which the built-in
                // constructors below do not take.
                return mCreationDelegates[name](content, mapObject, creatureData, position, flipH, flipV);
            }
            else if (name == "Piston1" || name == "Piston2")
            {
                return new THPiston(content, creatureData, position);
            }
            else if (name == "Arachnoptopus")
            {
                return new THArachnoptopus(content, creatureData, position);
            }
            else if (name == "Blurst")
            {
                return new THBlurst(content, creatureData, position, mapObject);
            }
            else if (name == "BlurstSpawn")
            {
                return new THBlurstSpawn(content, creatureData, position);
            }
            else if (name == "Buoyg")
            {
                return new THBuoyg(content, creatureData, position);
            }
            else if (name == "Buhbull")
            {
                return new THBuhbull(content, creatureData, position);
            }
            else if (name == "BuhbullSpawner")
            {
                return new THBuhbullSpawner(content, creatureData, position);
            }
            else if (name == "FlynnStone")
            {
                return new THFlynnStone(content, creatureData, position, mapObject);
            }
            else if (name == "Fungine")
            {
                return new THFungine(content, creatureData, position);
            }
            else if (name == "Gill")
            {
                return new THGill(content, creatureData, position, "Gill");
            }
            else if (name == "Glugg")
            {
                return new THGlugg(content, creatureData, position);
            }
            else if (name == "Goolumn")
            {
                return new THGoolumn(content, creatureData, position);
            }
            else if (name == "LoopDiatom" || name == "LoopDiatom_Violet")
            {
                // LoopDiatom variants reuse THSpiru with a different idle animation name from the
                // Spiru branch below.
                return new THSpiru(content, creatureData, position, "LoopDiatomIdle");
            }
            else if (name == "Mogra" || name == "SmallMogra")
            {
                return new THMogra(content, creatureData, position, mapObject);
            }
            else if (name == "MushroomPoof")
            {
                return new THMushroomPoof(content, creatureData, position);
            }
            else if (name == "Mutant" || name == "Mutant_Strong")
            {
                return new THMutant(content, creatureData, position, mapObject);
            }
            else if (name == "Nrok")
            {
                return new THNrok(content, creatureData, position);
            }
            else if (name == "NrokSpawner")
            {
                return new THNrokSpawner(content, creatureData, position);
            }
            else if (name == "Oraca")
            {
                return new THOraca(content, creatureData, position, mapObject);
            }
            else if (name == "Pliaa")
            {
                return new THPliaa(content, creatureData, position);
            }
            else if (name == "Quadropus")
            {
                return new THQuadropus(content, creatureData, position);
            }
            else if (name == "RepairDrone")
            {
                return new THRepairDrone(content, creatureData, position, mapObject);
            }
            else if (name == "Rugg" || name == "Rugg_Meta")
            {
                return new THRugg(content, creatureData, position);
            }
            else if (name == "Scorpiant")
            {
                return new THScorpiant(content, creatureData, position);
            }
            else if (name == "Spiru")
            {
                return new THSpiru(content, creatureData, position, "SpiruIdle");
            }
            else if (name == "SpitBug")
            {
                return new THSpitBug(content, creatureData, position);
            }
            else if (name == "Streeg")
            {
                return new THStreeg(content, creatureData, position);
            }
            else if (name == "SwarmilyParent")
            {
                return new THSwarmilyParent(content, creatureData, position);
            }
            else if (name == "Yorchug")
            {
                return new THYorchug(content, creatureData, position);
            }
            else if (name == "SoldierBoss")
            {
                // When the current save marks this boss as completed, the branch falls through to
                // the final return null, so no boss is created.
                if (!THGame.mGame.GetCurrentSave().IsCompleted(name)) {
                    //This game doesn't actually save the bosses so we are doing it here.
                    return new THSoldierBoss(content, creatureData, position);
                }
            }
            else if (name == "SlugBellyGun")
            {
                return new THSlugBellyGun(content, creatureData, position);
            }
            else if (name == "SlugCenterGun")
            {
                return new THSlugCenterGun(content, creatureData, position);
            }
            else if (name == "SlugTopGun")
            {
                return new THSlugTopGun(content, creatureData, position);
            }
            else if (name == "SlugShoulderCannon")
            {
                return new THSlugShoulderCannon(content, creatureData, position);
            }

            return null;
        }

        /// <summary>
        /// Replaces a creature with the creature named by its data's mGlitchCreature; that name
        /// must be a key in the settings, or the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public THCreature CorruptCreature(THCreature sourceCreature)
        {
            THCreature corruptedCreature = null;

            THCreatureData sourceData = sourceCreature.GetCreatureData();
            THCreatureData corruptedData = mCreatureData[sourceData.mGlitchCreature];
            // Passes a new THCreatureData built from the shared entry, not the dictionary entry
            // itself, to Create.
            THCreatureData corruptedDataCopy = new THCreatureData(corruptedData);

            // Each flip flag is true only when the sprite's flip equals exactly that single value,
            // so a sprite flipped both ways yields false for both.
            bool hflip = (sourceCreature.GetSprite().GetFlip() == SpriteEffects.FlipHorizontally);
            bool vflip = (sourceCreature.GetSprite().GetFlip() == SpriteEffects.FlipVertically);

            // Uses the gameplay content manager and no map object, so creature types that take a
            // map object receive null here.
            corruptedCreature = Create(
                THGame.GetGameplay().GetContent(),
                null,
                corruptedDataCopy,
                sourceCreature.GetPosition(),
                hflip,
                vflip);

            corruptedCreature.SetGlitched(true, THGlitchType.ADDRESS);

            // If this can be cast into an THSprite, wich encompasses most of them
            THSprite corruptedSprite = corruptedCreature.GetSprite() as THSprite;
            if (corruptedSprite != null) {
                THSprite sourceSprite = sourceCreature.GetSprite() as THSprite;
                corruptedSprite.SetTexture(sourceSprite.GetTexture());
            }
            // Hit points never rise through corruption: a source with 3 HP becoming a creature
            // that starts with 10 keeps 3.
            corruptedCreature.mHitPoints = System.Math.Min(sourceCreature.mHitPoints, corruptedCreature.mHitPoints);
            corruptedCreature.SetGlitchCooldown(120f);
            // Carries the source's glitch types over to the new creature.
            corruptedCreature.SetGlitchTypes(sourceCreature.GetGlitchTypes());

            return corruptedCreature;
        }

        /// <summary>
        /// Checks the loaded settings only, not the registered delegates, so a name can be
        /// registered but still unknown here.
        /// </summary>
        public bool Contains(string name)
        {
            return mCreatureData.ContainsKey(name);
        }
 

    }
}
