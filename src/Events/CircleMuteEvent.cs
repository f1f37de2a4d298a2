/*
 * Animates a red ring that pulses around a center LED while a mute state is on, and collapses once
 * it is off, tinting each queried point inside the ring. UpdatePIDs sizes the ring and picks its
 * center from the device set, and Call sets the mute state. Tick advances the ring size once per
 * frame from the timer's elapsed time, and GetColorAtPoint overlays the ring on a color given by
 * the caller. Tick and the color lookup share the ring size, its direction and the elapsed time;
 * Pause and Resume only change a flag that Tick reads.
 */
using System;
using System.Linq;
using AimoEffect.Helper;
using AimoFX;
using System.Windows;

namespace AimoEffect.Events
{
    internal class CircleMuteEvent
    {
        #region Constants
        /// <summary>
        /// Base duration of one grow or shrink sweep; Tick divides it by the speed, so at the
        /// starting speed 0.6 one sweep spans about 1667 time units.
        /// </summary>
        private const float _RING_TTL = 1000;
        private int _RING_MAXIMUM_SIZE;
        private readonly int _STEPSIZE = 1;
        private Point _MIDDLE_POINT = new Point(96, 60);
        private int _RING_MINIMUM_SIZE = 2;
        #endregion
        #region Variables
        private bool mute = false;
        private int direction = 1; //if positive, the ring grows, if negative, it gets smaller
        private int iRingSize = 0;
        private float fRingSize = 0;
        private bool paused = false;
        private float fPassedTimeTotal;
        private System.Threading.Mutex mut = new System.Threading.Mutex();
        Helper.Timer timer = new Helper.Timer();
        private bool onlyKhan;
        private bool firstDeltaTime = true;
        private float fSpeed = 0.6f;
        private readonly Color eventColor = new Color(1f, 0f, 0f, 1f);
        Random rng = new Random();
        #endregion


        public CircleMuteEvent(string[] pids)
        {
            UpdatePIDs(pids);
        }

        public void UpdatePIDs(string[] pids)
        {
            AimoFX.Logger.Write(Logger.Level.DEBUG, "CircleMuteEvent.UpdatePIDs({0})", string.Join(",", Array.ConvertAll(pids, x => x.ToString())));
            // The ring may reach 1.5 times the larger frame side, capped at 48, and its floor is a
            // fifteenth of that by integer division; a 30 by 6 frame gives 45 and 3, while a 40
            // wide frame gives 60, capped to 48, with a floor of 3.
            this._RING_MAXIMUM_SIZE = (int)(Math.Max(Engine.GetSizeOfActualFrame(pids).Width, Engine.GetSizeOfActualFrame(pids).Height) * 1.5);
            _RING_MAXIMUM_SIZE = Math.Min(this._RING_MAXIMUM_SIZE, 48);
            _RING_MINIMUM_SIZE = Math.Max(0, _RING_MAXIMUM_SIZE / 15);
            Console.WriteLine("_RING_MAXIMUM_SIZE: {0}, _RING_MINIMUM_SIZE: {1}", _RING_MAXIMUM_SIZE, _RING_MINIMUM_SIZE);
            var rect = Engine.GetRectOfActualFrame(pids);
            this.onlyKhan = false;
            // With this device id in the set, the ring centers on a fixed LED of one device; a
            // negative coordinate from that lookup falls back to the frame's center.
            if (pids.Contains("307A"))
            {
                AimoFX.Logger.Write(Logger.Level.DEBUG, "CircleMuteEvent.pids.Contains(\"307A\")");
                this._MIDDLE_POINT = Engine.GetLedPoint(35, 12410);
                if (_MIDDLE_POINT.X < 0 || _MIDDLE_POINT.Y < 0)
                {
                    this._MIDDLE_POINT = new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
                }
            }
            else
            {
                this._MIDDLE_POINT = new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
                AimoFX.Logger.Write(Logger.Level.DEBUG, "NOT CircleMuteEvent.GotRectOfActualFrame");
                // When this id is the only device, the ring tints uniformly instead of fading, and
                // its maximum is cut to 10 after the floor was derived from the larger value, so a
                // floor of 3 can stay with a maximum of 10.
                if (pids.Length == 1 && pids.Contains("39D0"))
                {
                    this.onlyKhan = true;
                    this._RING_MAXIMUM_SIZE = 10;
                }
            }
        }

        /// <summary>
        /// starts the event in a certain state
        /// </summary>
        /// <param name="mute">starts in muted state?</param>
        public void Call(bool mute)
        {
            // Tick reads this flag: while true the ring keeps pulsing, and once false it shrinks
            // and Tick reports completion at the floor.
            this.mute = mute;
        }

        /// <summary>
        /// Pauses the effect
        /// </summary>
        public void Pause()
        {
            // Only the turn from growing to shrinking in Tick checks this flag, so a paused ring
            // does not turn around at its peak.
            mut.WaitOne();
            this.paused = true;
            mut.ReleaseMutex();
        }

        /// <summary>
        /// Resumes the effect
        /// </summary>
        public void Resume()
        {
            mut.WaitOne();
            this.paused = false;
            mut.ReleaseMutex();
        }

        /// <summary>
        /// With no new speed, a positive direction raises the speed by 0.05 and a negative one
        /// lowers it by 0.05, never below 0.05; a nonzero value replaces it. The result is rounded
        /// to three decimals and lasts only until Tick draws a random speed at the next peak.
        /// </summary>
        public void UpdateSpeed(float newSpeed = 0, int direction = 0)
        {
            if (newSpeed == 0)
            {
                if (direction > 0)
                    fSpeed += 0.05f;
                if (direction < 0)
                    fSpeed = Math.Max(0.05f, fSpeed - 0.05f);
            }
            else
            {
                fSpeed = newSpeed;
            }
            fSpeed = (float)Math.Round(fSpeed, 3);
            Console.WriteLine("Speed updated to {0}", fSpeed);
        }

        /// <summary>
        /// Each call makes the direction changes below, advances the elapsed time and then sets the
        /// ring size from it. It returns true only when the mute is off and the ring has shrunk to
        /// its floor, after resetting to size 0 and growing, so a later pulse starts afresh.
        /// </summary>
        public bool Tick()
        {

            // At the maximum size or after a full sweep, a growing ring turns to shrink and draws
            // a random speed from 0.50 to 0.79, unless paused.
            if (iRingSize >= this._RING_MAXIMUM_SIZE ||
                fPassedTimeTotal > _RING_TTL / fSpeed)
            {
                if (direction > 0 && !this.paused)
                {
                    direction *= -1;
                    fPassedTimeTotal = 0;
                    fSpeed = this.rng.Next(50, 80) / 100.0f;
                }
            }
            // At the floor or after a full sweep, a shrinking ring turns to grow again, but only
            // while muted; this turn makes the ring pulse.
            if (iRingSize <= this._RING_MINIMUM_SIZE ||
                fPassedTimeTotal > _RING_TTL / fSpeed)
            {
                if (direction < 0 && mute)
                {
                    direction *= -1;
                    fPassedTimeTotal = 0;
                }
            }
            // Unmuting turns a growing ring around at once; with the elapsed time reset, the
            // shrink sweep starts from the maximum size.
            if (!mute && direction > 0)
            {
                direction *= -1;
                fPassedTimeTotal = 0;
            }
            var delta = timer.DeltaF;
            this.fPassedTimeTotal += delta;
            // The fraction is elapsed time over the sweep duration, so at speed 0.6 about 833
            // units is halfway through a sweep in time.
            if (direction > 0)
            {
                fRingSize = Mathfx.Sinerp(
                    this._RING_MINIMUM_SIZE,
                    this._RING_MAXIMUM_SIZE,
                    fPassedTimeTotal / (_RING_TTL / fSpeed));
            }
            else
            {
                fRingSize = Mathfx.Sinerp(
                    this._RING_MAXIMUM_SIZE,
                    this._RING_MINIMUM_SIZE,
                    fPassedTimeTotal / (_RING_TTL / fSpeed));
            }
            this.iRingSize = (int)fRingSize;
            // Completion needs both conditions; while muted the floor only turns the ring around.
            var rt = !mute && this.iRingSize <= this._RING_MINIMUM_SIZE;
            if (rt)
            {
                this.iRingSize = 0;
                fRingSize = 0;
                fPassedTimeTotal = 0;
                direction = 1;
                firstDeltaTime = true;
            }
            return rt;
        }

        /// <summary>
        /// returns the color at a certain point
        /// </summary>
        /// <param name="pt">point to get color for</param>
        /// <param name="effectColorAtPoint">the color to be overlaid</param>
        /// <returns></returns>
        public Color GetColorAtPoint(Point pt, Color effectColorAtPoint)
        {
            // The ring size is compared with this distance, so it acts as a radius around the
            // center.
            var distance = Ex.DistanceTo(this._MIDDLE_POINT, pt);
            return GetColorAtDistance(distance, effectColorAtPoint);
        }
        private Color GetColorAtDistance(double distance, Color effectColorAtPoint)
        {
            var dcFactor = 0f;
            // A distance below the ring size means the size is above zero, so the divisions by it
            // below never divide by zero.
            if (distance < iRingSize)
            {
                if (this.onlyKhan)
                {
                    // Uniform tint by ring growth: a size of 5 with a maximum of 10 gives half red
                    // over half the caller's color, the same at every point inside.
                    dcFactor = (float)this.iRingSize / _RING_MAXIMUM_SIZE;
                    var c1 = new Color(eventColor);
                    c1.A = dcFactor;
                    var c2 = new Color(effectColorAtPoint);
                    c2.A = 1.0f - dcFactor;
                    return AimoFX.Color.BlendByAlpha(c1, c2).Saturate(0.8f, 0f);
                }
                else
                {
                    var c3 = new Color(eventColor);
                    // The red weight is 1 at the center and eases to 0 at the ring edge through
                    // two nested Coserp curves on distance over ring size; the caller's color gets
                    // the mirrored weight.
                    c3.A = Mathfx.Coserp(
                        1.0f,
                        0.0f,
                        Math.Min(1.0f, Mathfx.Coserp(0.0f, 1.0f, Math.Min(1.0f, (float)distance / this.iRingSize))));
                    var baseColor = new Color(effectColorAtPoint);
                    baseColor.A = Mathfx.Coserp(
                        0.0f,
                        1.0f,
                        Math.Min(1.0f, Mathfx.Coserp(0.0f, 1.0f, Math.Min(1.0f, (float)distance / this.iRingSize))));
                    return Color.BlendByAlpha(c3, baseColor).Saturate(1f, 0.5f);
                }
            }
            else
            {
                // Points outside the ring keep the caller's color unchanged.
                return effectColorAtPoint;
            }
        }
    }
}
