/*
 * Holds one ring's position, size and timing for the click and mute effects. Diameter keeps the
 * stored radius in step, SizeFactor carries the growth state that a caller eases into a diameter,
 * and Tick marks a fresh call by adding the time since the last one to TimeAlive.
 */
using System;
using System.Windows;

namespace AimoEffect
{
    /// <summary>
    /// Represents a ring
    /// Can be used in mute or click events
    /// </summary>
    class Ring : IComparable<Ring>
    {
        private Point position;
        private double radius;
        private double diameter;
        private DateTime lastCallTime;
        private double fTimeAlive;

        public double TimeAlive
        {
            get { return fTimeAlive; }
            set { fTimeAlive = value; }
        }

        private float sizeFactor;

        public Point Position
        {
            get { return position; }
            set { position = value; }
        }

        public double Radius
        {
            get { return diameter/2; }
            private set { }
        }

        /// <summary>
        /// Setting the diameter also stores half of it as the radius, while the Radius getter
        /// computes it from the diameter.
        /// </summary>
        public double Diameter
        {
            get { return this.diameter; }
            set { this.diameter = value;
                this.radius = value / 2;
            }
        }

        public DateTime LastCallTime
        {
            get { return lastCallTime; }
            set { lastCallTime = value; }
        }

        public float SizeFactor
        {
            get
            {
                return sizeFactor;
            }
            set
            {
                sizeFactor = value;
            }
        }

        public Ring()
        {
            this.Position = new Point(0, 0);
            this.Diameter = 0;
            // Creation counts as the first call, so the time since the last call starts at zero.
            this.LastCallTime = DateTime.Now;
        }

        public Ring(Point position, int diameter)
        {
            this.Position = position;
            this.Diameter = diameter;
            this.LastCallTime = DateTime.Now;
        }

        /// <summary>
        /// Orders rings by diameter, smallest first.
        /// </summary>
        int IComparable<Ring>.CompareTo(Ring other)
        {
            if (other.Diameter > this.Diameter)
                return -1;
            if (other.Diameter == this.Diameter)
                return 0;
            else
                return 1;
        }

        /// <summary>
        /// Gets called, when the ring gets called to continue
        /// </summary>
        public void Tick()
        {
            // The milliseconds since the previous call are added before the call time moves to
            // now; ClickImpulseEventBouncy reads that call time to decide whether a ring grows.
            var passedTime = DateTime.Now.Subtract(this.LastCallTime).TotalMilliseconds;
            this.TimeAlive += passedTime;
            this.LastCallTime = DateTime.Now;
        }
    }
}
