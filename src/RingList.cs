/*
 * A list of rings with lookups by exact position, used to find the ring at a clicked LED.
 */
using System.Collections.Generic;

namespace AimoEffect
{
    /// <summary>
    /// A list of rings
    /// </summary>
    class RingList : List<Ring>
    {
        public bool ContainsByPosition(Ring item)
        {
            foreach (var ring in this)
            {
                // Positions must be exactly equal, so a ring matches only a click mapped to the
                // same point.
                if (ring.Position == item.Position)
                    return true;
            }
            return false;
        }
        public bool ContainsByPosition(System.Windows.Point position)
        {
            foreach (var ring in this)
            {
                if (ring.Position == position)
                    return true;
            }
            return false;
        }
        public Ring GetRingByPosition(System.Windows.Point position)
        {
            foreach (var ring in this)
            {
                if (ring.Position == position)
                    return ring;
            }
            // With no ring at that position the result is null.
            return null;
        }
    }
}
