/*
 * Grows a ring at each clicked LED while clicks keep coming and shrinks it away once they stop,
 * brightening points near rings with the hue opposite a seed color. SendClick creates or refreshes
 * a ring under the mutex. Tick runs once per frame to grow, hold or shrink each ring from the time
 * since its last click, and drops rings that reach zero. GetColorAtPoint turns ring diameters and
 * distances into an overlay alpha. UpdatePIDs sets sizes and steps for the device set and clears
 * all rings, ending any running impulse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AimoEffect.Helper;
using AimoFX;

namespace AimoEffect.Events
{
    class ClickImpulseEventBouncy
    {
        /// <summary>
        /// Shared between the click path and the per-frame Tick; additions and removals take the
        /// mutex.
        /// </summary>
        private RingList rings;
        private readonly int _TTL = 1000;
        private int _MAXIMUM_CIRCLE_SIZE = 110;
        private const int _TIME_TO_START_RETREATING = 400;
        private const int _TIME_TO_START_GROWING = 30;
        private double _THRESH = 10;
        private float _CIRCLE_INCREMENT_STEP = 0.035f;
        private float _CIRCLE_DECREMENT_STEP = 0.03f;
        private bool mouseOnly = false;
        private int direction = 0;
        private System.Threading.Mutex mut = new System.Threading.Mutex();
        public ClickImpulseEventBouncy(string[] pids)
        {
            Logger.Write(Logger.Level.DEBUG, "ClickImpulseEventBouncy");
            this.rings = new RingList();
            this.UpdatePIDs(pids);
            
        }

        public void UpdatePIDs(string[] pids)
        {
            var size = AimoFX.Engine.GetSizeOfActualFrame(pids);
            var devTypes = AimoFX.Engine.GetDeviceTypes(pids);
            // A set made of one mouse gets a smaller threshold and slower steps: at 0.01 per Tick
            // a ring needs 100 frames to reach full size, against about 29 at 0.035.
            this.mouseOnly = devTypes.Count == 1 && devTypes[0] == DeviceType.Mouse;
            this._MAXIMUM_CIRCLE_SIZE = (int)(Math.Max(size.Width, size.Height) * 1.5);
            if (mouseOnly)
            {
                this._THRESH = 1;
                this._CIRCLE_INCREMENT_STEP = 0.01f;
                this._CIRCLE_DECREMENT_STEP = 0.015f;
            }
            else
            {
                this._THRESH = 10;
                this._CIRCLE_INCREMENT_STEP = 0.035f;
                this._CIRCLE_DECREMENT_STEP = 0.03f;
            }
            this.rings.Clear();
        }
        /// <summary>
        /// sends a click event to the eventhandler
        /// </summary>
        /// <param name="ledNum">the LED the click was sent at</param>
        /// <param name="pid">the product id of the device</param>
        public void SendClick(int ledNum, int pid)
        {
            var pt = AimoFX.Engine.GetLedPoint(ledNum, pid);
            // A repeat click at an existing ring's LED only refreshes that ring's time. The lookup
            // is under the mutex, so Tick cannot remove the ring between the check and the use.
            mut.WaitOne();
            if (!this.rings.ContainsByPosition(pt))
            {
                this.rings.Add(new Ring(pt, 0));
            }
            else
            {
                this.rings.GetRingByPosition(pt).Tick();
            }
            mut.ReleaseMutex();
        }

        /// <summary>
        /// should be called every frame, updates all circles and returns, if all circles have exceeded their life
        /// </summary>
        /// <returns></returns>
        public bool Tick()
        {
            // True means nothing is left to draw, which is also the case before any click arrives.
            if (rings.Count <= 0)
                return true;
            for (int i = 0; i < rings.Count; i++)
            {
                var ring = rings[i];
                var ts = DateTime.Now.Subtract(ring.LastCallTime).TotalMilliseconds;
                // More than 400 ms since the ring's last click shrinks it, under 30 ms grows it,
                // and anything in between holds its size, so only clicks closer than 30 ms apart
                // keep it growing.
                if (ts > _TIME_TO_START_RETREATING)
                {
                    direction = -1;
                }
                else if (ts < _TIME_TO_START_GROWING)
                {
                    direction = 1;
                }
                else direction = 0;
                if (direction > 0)
                    ring.SizeFactor = Math.Min(ring.SizeFactor + this._CIRCLE_INCREMENT_STEP, 1);
                else if (direction < 0)
                    ring.SizeFactor = Math.Max(ring.SizeFactor - this._CIRCLE_DECREMENT_STEP, 0);
                // The size factor is clamped to 0..1 and eased into a diameter; at factor 1 a ring
                // spans 1.5 times the larger frame side.
                ring.Diameter = Mathfx.Sinerp(0, this._MAXIMUM_CIRCLE_SIZE, ring.SizeFactor);
                // A ring that shrinks back to factor 0 is removed, and returning true as soon as
                // the list empties ends the event.
                if (ring.Diameter <= 0)
                {
                    ring.Diameter = 0;
                    mut.WaitOne();
                    this.rings.Remove(ring);
                    mut.ReleaseMutex();
                    if (rings.Count <= 0)
                        return true;
                }
            }
            return false;
        }

        public Color GetColorAtPoint(Point pt, Color effectColorAtPt, Color seedColor)
        {
            Color calcColor;
            // Without a seed the overlay is pure red; with one, its hue is turned half way round
            // the color wheel.
            if (ReferenceEquals(seedColor, null))
            {
                calcColor = new Color(1f, 0f, 0f, 1f);
            }
            else
            {
                calcColor = seedColor;
                float newColorHue, lastColorSaturation, lastColorBrightness;
                ColorEx.ToHSV(calcColor, out newColorHue, out lastColorSaturation, out lastColorBrightness);
                // Hue is a 0..1 fraction: 0.25 is 90 degrees, plus 180 gives 270, so 0.75; 0.8
                // gives 468 mod 360 = 108, so 0.3.
                newColorHue = ((360f * newColorHue) + 180) % 360 / 360f;
                calcColor = AimoFX.Color.FromHSV(newColorHue, lastColorSaturation, lastColorBrightness);
            }
            var dcFactor = 0f;
            var prevAlpha = 0f;
            for (int i = 0; i < this.rings.Count; i++)
            {
                var ring = this.rings[i];
                if (ring != null)
                {
                    if (this.mouseOnly)
                    {
                        // Flooring the distance at 0.1 keeps the division finite at a ring's own
                        // LED.
                        var distance = Math.Max(Ex.DistanceTo(ring.Position, pt), 0.1);
                        double dcFactorTemp = 0;
                        if (distance < 1)
                        {
                            // For a mouse the divisor is half the threshold, 0.5, from one unit
                            // out and 20 closer in; a 4 wide ring gives 1 at distance 8 and 1 at
                            // distance 0.2.
                            dcFactorTemp = (ring.Diameter / distance) / (_THRESH * 20);
                        }
                        else
                        {
                            dcFactorTemp = (ring.Diameter / distance) / (_THRESH / 2);
                        }
                        double dcFactor2 = Math.Min(dcFactorTemp, 1);
                        // Only the strongest ring counts, so overlapping rings never add up.
                        prevAlpha = dcFactor;
                        dcFactor = (float)Math.Max(dcFactor2, prevAlpha);
                    }
                    else
                    {
                        var distance = Math.Max(Ex.DistanceTo(ring.Position, pt), 0.1);
                        double dcFactorTemp = 0;
                        if (distance < 1)
                        {
                            // Intensity is diameter over distance over the threshold, with a ten
                            // times larger divisor under one unit; a 50 wide ring gives 0.5 at
                            // distance 10 and 1 at distance 0.5, and any value is capped at 1.
                            dcFactorTemp = (ring.Diameter / distance) / (_THRESH * 10);
                        }
                        else
                        {
                            dcFactorTemp = (ring.Diameter / distance) / (_THRESH);
                        }
                        double dcFactor2 = Math.Min(dcFactorTemp, 1);
                        prevAlpha = dcFactor;
                        dcFactor = (float)Math.Max(dcFactor2, prevAlpha);
                    }
                }
            }
            Color one = new AimoFX.Color(calcColor);
            // The strongest ring sets the overlay alpha through SinerpPow and the caller's color
            // takes the rest, so with no ring near, the caller's color shows fully.
            one.A = Mathfx.SinerpPow(0.0f, 1.0f, dcFactor);
            Color two = new AimoFX.Color(effectColorAtPt);
            two.A = 1.0f - one.A;
            return AimoFX.Color.BlendByAlpha(one, two).Saturate(0.5f, 0f);
        }
    }
}
