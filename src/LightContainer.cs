/*
 * Holds the lights of the effect and passes each call to all of them, or, for a color lookup, to
 * the light nearest the point. Every member that reads or replaces the light array takes the lock
 * object handed in by the caller, so rebuilding the array in UpdatePIDs does not overlap a move or
 * a lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AimoEffect
{
    class LightContainer : IEffect
    {
        private Light[] lights;
        Dictionary<int, double> lightIdxDistanceDict = new Dictionary<int, double>();
        private AimoEffect parent;
        private Random rng;
        private object _threadLock;
        private int allColorArrayPos;

        public int NumberOfLights
        {
            get
            {
                // C# locks are reentrant, so UpdatePIDs can read this while it already holds the
                // same lock.
                lock (this._threadLock)
                {
                    return lights.Length;
                }
            }
        }

        public LightContainer(AimoEffect parent, object threadLock)
        {
            this.parent = parent;
            rng = this.parent.Rng;
            this._threadLock = threadLock;
            this.UpdatePIDs(this.parent.Pids);
            this.allColorArrayPos = rng.Next(0, 179);
        }

        public void UpdatePIDs(int[] pids)
        {
            lock (this._threadLock)
            {
                // Five lights when any of these three device ids is present, otherwise one.
                if (pids.Contains(12410) || pids.Contains(12440) || pids.Contains(12570))
                    this.lights = new Light[5];
                else
                {
                    this.lights = new Light[1];
                }
                Console.WriteLine("LightContainer has {0} lights", this.NumberOfLights);
                for (int i = 0; i < lights.Length; i++)
                {
                    this.lights[i] = new Light(parent);
                    // All lights share one hue index; on the constructor's call it is still 0,
                    // since the index is drawn only after UpdatePIDs returns, and later rebuilds
                    // use the drawn value.
                    this.lights[i].AllColorArrayPosition = this.allColorArrayPos;
                }
                // Distances keyed by indices of a larger earlier array would otherwise remain and
                // point past the new array.
                this.lightIdxDistanceDict.Clear();
            }
        }
        public void MoveLightVivid(float speed = 0f)
        {
            lock (this._threadLock)
            {
                foreach (var light in lights)
                {
                    if (light != null)
                    {
                        light.MoveLightVivid(speed);
                    }
                }
            }
        }
        /// <summary>
        /// Gives the first light's center color, whatever distance is passed.
        /// </summary>
        public AimoFX.Color GetColorAtDistance(double distance)
        {
            AimoFX.Color agg;
            lock (this._threadLock)
            {
                agg = this.lights[0].GetColorAtDistance(0);
            }
            return agg;
        }
        public AimoFX.Color GetColorAtPoint(System.Windows.Point pt, System.Windows.Size maxSize)
        {
            Light closestLight = GetClosestLight(pt);
            // With no light found the result is a fully transparent black.
            if (closestLight == null)
                return new AimoFX.Color(0, 0, 0, 0);
            return closestLight.GetColorAtPoint(pt, maxSize);
        }
        public void MoveBy(int change)
        {
            lock (this._threadLock)
            {
                foreach (var light in lights)
                    if (light != null)
                        light.MoveBy(change);
            }
        }
        public void NextColor()
        {
            lock (this._threadLock)
            {
                foreach (var light in lights)
                    if (light != null)
                        light.NextColor();
            }
        }
        public void CalculateBoundaries()
        {
            lock (this._threadLock)
            {
                foreach (var light in lights)
                    if (light != null)
                        light.CalculateBoundaries();
            }
        }

        private Light GetClosestLight(System.Windows.Point pt)
        {
            Light closest;
            lock (this._threadLock)
            {
                for (int i = 0; i < lights.Length; i++)
                {
                    try
                    {
                        // The dictionary is refilled by index on each call.
                        lightIdxDistanceDict[i] = lights[i].GetDistanceToPoint(pt);
                    }
                    catch (NullReferenceException)
                    {
                        Console.WriteLine("lights[] was null");
                        return null;
                    }
                }
                var sortedLightIdxListOfPairs = lightIdxDistanceDict.ToList();
                // An ascending sort by distance puts the nearest light first; equal distances keep
                // no guaranteed order.
                sortedLightIdxListOfPairs.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));
                var argMinIdx = sortedLightIdxListOfPairs[0].Key;
                closest = lights[argMinIdx];
            }
            return closest;
        }
    }
}
