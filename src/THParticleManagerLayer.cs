/*
 * Holds six lists of particle buffers, created up front so callers can index any of the six slots
 * without adding lists first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using log4net;

namespace WelveRex
{
    class THParticleManagerLayer
    {
        public List<List<THParticleBuffer>> mBufferLists;

        public THParticleManagerLayer()
        {
            mBufferLists = new List<List<THParticleBuffer>>();
            for (int i = 0; i < 6; i++)
            {
                mBufferLists.Add(new List<THParticleBuffer>());
            }
        }
    }
}
