using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    /* Just a tuple of lists, one per explosion render pass.
     * So that we can add new explosions in the last pass
     * but not crash due to mutating during enumeration.
     * 
     * The spriteExplosionsToAdd and spriteExplosionsToRemove
     * lists will always be empty at the start and end respectively,
     * if they are not empty after any normal routines then
     * we have found an issue.
     */
    class THEffectLayer
    {
        /// <summary>
        /// Index i of each outer list is render pass i. Pending adds and removes are applied
        /// outside enumeration of the main list for the same pass.
        /// </summary>
        public List<List<THSpriteExplosion>> mSpriteExplosions = new List<List<THSpriteExplosion>>();
        public List<List<THSpriteExplosion>> mSpriteExplosionsToAdd = new List<List<THSpriteExplosion>>();
        public List<List<THSpriteExplosion>> mSpriteExplosionsToRemove = new List<List<THSpriteExplosion>>();

        public List<List<THProjectile>> mProjectiles = new List<List<THProjectile>>();
        public List<List<THProjectile>> mProjectilesToAdd = new List<List<THProjectile>>();
        public List<List<THProjectile>> mProjectilesToRemove = new List<List<THProjectile>>();

        public THEffectLayer() {
            // Six passes. All six outer lists must keep the same count so one pass index works in
            // each.
            for (int i = 0; i < 6; i++) {
                mSpriteExplosions.Add(new List<THSpriteExplosion>(16));
                mSpriteExplosionsToAdd.Add(new List<THSpriteExplosion>(16));
                mSpriteExplosionsToRemove.Add(new List<THSpriteExplosion>(16));

                // mProjectiles stuff is mostly just a copy of the above
                mProjectiles.Add(new List<THProjectile>(32));
                // Initial capacities only; the lists grow past them.
                mProjectilesToAdd.Add(new List<THProjectile>(8));
                mProjectilesToRemove.Add(new List<THProjectile>(8));
            }
        }
    }
}
