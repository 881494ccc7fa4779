/*
 * Keeps a set of MIDI parts that code on different threads can add to, remove from, test and
 * clear. Every access takes the same lock, so set operations never overlap. Null parts are
 * ignored, and HasPart reports false for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    class RenderMidiPartsInfo
    {
        private readonly object infoLock = new object();

        /// <summary>
        /// A HashSet, so adding a part twice keeps one entry, and removing a part that is not there
        /// does nothing.
        /// </summary>
        private readonly HashSet<WIVSMMidiPart> parts = new HashSet<WIVSMMidiPart>();

        public void Add(WIVSMMidiPart part)
        {
            if (part == null)
            {
                return;
            }

            lock (infoLock)
            {
                parts.Add(part);
            }
        }

        public void Remove(WIVSMMidiPart part)
        {
            if (part == null)
            {
                return;
            }

            lock (infoLock)
            {
                parts.Remove(part);
            }
        }

        public bool HasPart(WIVSMMidiPart part)
        {
            if (part == null)
            {
                return false;
            }

            lock (infoLock)
            {
                return parts.Contains(part);
            }
        }

        public void RemoveAll()
        {
            lock (infoLock)
            {
                parts.Clear();
            }
        }
    }
}
