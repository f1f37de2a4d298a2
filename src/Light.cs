/*
 * Models one moving spot of color: a position that glides between random targets near the corners
 * of the frame, with a hue that fades from a center color to a border color over a fixed radius.
 * The constructor derives bounds from the parent's frame sizes, picks a random start and a first
 * target, and builds a 180 step hue table. MoveLightVivid is called per frame to advance along a
 * Hermite curve from start to target by elapsed time, rolling a new target and duration when it
 * arrives or overshoots. MoveBy shifts or rotates the position on demand. The hue index, position
 * and bounds are shared by these moves and the color lookups.
 */
using System;
using System.Linq;
using System.Text;
using AimoFX;
using System.Windows;

namespace AimoEffect
{
    public class Light : IEffect
    {
        private float fInternalSpeed = 1f;
        private AimoFX.Color centerColor;
        private AimoFX.Color borderColor;
        private readonly AimoEffect parent;
        /// <summary>
        /// Radius of the color falloff, set to 15 in the constructor; MoveBy also uses it as the
        /// margin for wrapping.
        /// </summary>
        private int radius;
        private Point currentPosition;
        private Point startPosition;
        private Point travelPosition;
        private Random rng;
        private float totalTime;
        private int minY;
        private int minX;
        private int maxY;
        private int maxX;
        private double longestLineInRect;
        /// <summary>
        /// Duration of the current glide in timer units; MoveLightVivid divides elapsed time by it.
        /// </summary>
        private double timeScaling;
        private int nextColorMultiplier = 1;
        public bool IsMoving { get; set; }
        /// <summary>
        /// Distance between the previous and the current travel target; MoveLightVivid rolls a new
        /// target when the light is farther than this from the current one.
        /// </summary>
        private double completeDistance;
        Helper.Timer timer = new Helper.Timer();
        private System.Text.StringBuilder sb = new StringBuilder();
        private readonly int minTravelDistance;
        private readonly int maxTravelDistance;
        private Color[] allColors;
        private Rect actualFrameRect;
        private Size actualFrameSize;
        private Size theoreticalFrameSize;
        private System.Threading.Mutex mut = new System.Threading.Mutex();

        public bool IsTransitioning
        {
            get { return isTransitioning; }
            set { isTransitioning = value; }
        }

        public Color CenterColor
        {
            get
            {
                // The center hue index wraps into the table; BorderColor reads the entry a quarter
                // table further, 45 of 180 steps, a hue a quarter turn away.
                var idx = this.AllColorArrayPosition % allColors.Length;
                centerColor = new AimoFX.Color(allColors[idx]);
                return centerColor;
            }
            private set { }
        }
        public Color BorderColor
        {
            get
            {
                var idx = (this.AllColorArrayPosition + (allColors.Length/4)) % allColors.Length;
                borderColor = new AimoFX.Color(allColors[idx]);
                return borderColor;
            }
            private set { }
        }

        /// <summary>
        /// Index into the 180 entry hue table; NextColor resets it to 0 at each multiple of the
        /// table length.
        /// </summary>
        private int allColorArrayPosition = 90;
        public int AllColorArrayPosition
        {
            get { return allColorArrayPosition; }
            set
            {
                allColorArrayPosition = value;
            }
        }

        #region Constructor

        public Light(AimoEffect parent)
        {
            this.parent = parent;
            this.actualFrameRect = this.parent.actualFrameRect;
            this.actualFrameSize = this.parent.actualFrameSize;
            this.theoreticalFrameSize = this.parent.size;

            // Bounds must exist before the random start point below is drawn from them.
            this.CalculateBoundaries();

            this.rng = parent.Rng;
            // The upper bound of Random.Next is exclusive, so this gives 0 to 178.
            this.AllColorArrayPosition = this.rng.Next(0, 179);
            centerColor = new Color(1, 0, 0, 255);
            borderColor = new Color(0, 1, 0, 255);
            this.startPosition = new Point(this.rng.Next(this.minX, this.maxX),
                                           this.rng.Next(this.minY, this.maxY));
            this.currentPosition = startPosition;
            radius = 15;
            CreateAllColors();
            // The travel range runs from two thirds of the shorter frame side up to the longer
            // side: a 90 by 24 frame gives 16 and 90.
            minTravelDistance = (int)(Math.Min(actualFrameRect.Height, actualFrameRect.Width) / 1.5);
            maxTravelDistance = (int)Math.Max(actualFrameRect.Height, actualFrameRect.Width);
            // The first roll aims at the origin.
            RollNewTravelLocation(minTravelDistance, maxTravelDistance, true);
        }
        #endregion
        #region Private methods
        private void RotatePoint(ref Point pt, double angle)
        {
            // The pivot's X and Y come from two LEDs of one device.
            var pivotX = AimoFX.Engine.GetLedPoint(38, 12410).X;
            var pivotY = AimoFX.Engine.GetLedPoint(16, 12410).Y;
            // Degrees become radians, and the terms below rotate about the pivot as R(p - pivot) +
            // pivot; with pivot (10,10), rotating (11,10) by 90 degrees gives (10,11).
            var rotationAngle = 2 * Math.PI * angle / 360;
            var cos = Math.Cos(rotationAngle);
            var negSin = -1.0 * Math.Sin(rotationAngle);
            var sin = Math.Sin(rotationAngle);
            var newX = (cos * pt.X) + (negSin * pt.Y) + (pivotX - (cos * pivotX) - (negSin * pivotY));
            var newY = (sin * pt.X) + (cos * pt.Y) + (pivotY - (sin * pivotX) - (cos * pivotY));
            pt.X = newX;
            pt.Y = newY;
        }

        public void MoveBy(int change)
        {
            mut.WaitOne();
            var newCenter = this.currentPosition;
            mut.ReleaseMutex();
            // The remainder of the absolute change picks the move: 0 rotates by 15 degrees, 1
            // steps Y and 2 steps X by one, each in the sign of change; 4 steps Y by +1, -5 steps
            // X by -1, and 0 itself rotates by -15. For 1 and 2 the change is nonzero, so dividing
            // by its absolute value gives exactly plus or minus one.
            int type = Math.Abs(change) % 3;
            if (type == 0)
            {
                double angle = 15;
                if (change > 0)
                {
                    RotatePoint(ref newCenter, angle);
                }
                else
                {
                    RotatePoint(ref newCenter, -angle);
                }
            }
            //vertical
            else if (type == 1)
            {
                newCenter.Y += change / Math.Abs(change);
                // Going more than a radius past one edge wraps the position to the opposite edge.
                if (newCenter.Y < 0 - radius)
                {
                    newCenter.Y = theoreticalFrameSize.Height;
                }
                else if (newCenter.Y > theoreticalFrameSize.Height + radius)
                {
                    newCenter.Y = 0;
                }
            }
            //horizontal
            else if (type == 2)
            {
                newCenter.X += change / Math.Abs(change);
                if (newCenter.X < 0 - radius)
                {
                    newCenter.X = actualFrameSize.Width + radius;
                }
                else if (newCenter.X > actualFrameSize.Width + radius)
                {
                    newCenter.X = 0 - radius;
                }
            }
            // The position is written back under the same mutex that guarded its read.
            mut.WaitOne();
            currentPosition = newCenter;
            mut.ReleaseMutex();
           // A fresh target from the moved position, with elapsed time reset, restarts the glide
           // from here.
           this.RollNewTravelLocation(minTravelDistance, maxTravelDistance);
            totalTime = 0;
        }

        /// <summary>
        /// moves the light towards its current travel location
        /// </summary>
        /// <param name="speedModifier">Multiplies the internal speed of the light by this value</param>
        public void MoveLightVivid(float speedModifier = 1.0f)
        {
            var currentDistance = this.currentPosition.DistanceTo(this.travelPosition);
            // A new target is rolled when the light is within one unit or a tenth of minY of its
            // target, or farther away than completeDistance.
            if (currentDistance < (this.minY / 10f) || currentDistance < 1  || currentDistance > completeDistance)
            {
                this.RollNewTravelLocation(this.minTravelDistance, this.maxTravelDistance);
                currentDistance = currentPosition.DistanceTo(this.travelPosition);
                var r1 = this.rng.Next(0, 100);
                // The duration comes from two random draws: r1 = 50 gives r2 = 1950, t = 139 by
                // integer division and t2 = 3842, so with a diagonal of 100 the glide lasts 13900
                // - 3842 = 10058 timer units.
                var r2 = this.rng.Next(1800, 2200) - r1;
                var t = r2 / 14;
                var t2 = t * 28 - r1;
                this.timeScaling = t * this.longestLineInRect - t2;
                totalTime = 0;
            }
            var td = this.timer.DeltaD;
            // A negative timer step is ignored, so the light never moves backwards along its path.
            if (td < 0)
            {
                td = 0;
            }
            this.totalTime += (float)td;
            var sv = this.startPosition.ToVector();
            var ev = this.travelPosition.ToVector();
            // A speed of 0 means normal speed, which is what LightContainer passes by default.
            if (speedModifier == 0)
                speedModifier = 1;
            var complete = (float)(this.totalTime / this.timeScaling) * speedModifier;
            // Progress is capped at 1, so after the duration the light rests on its target until
            // the next call rolls a new one.
            var percentage = Math.Min(1, complete);
            var vertex = Mathfx.Hermite(sv, ev, percentage);
            currentPosition = vertex.ToPoint();
        }
        public double GetDistanceToPoint(Point pt)
        {
            return currentPosition.DistanceTo(pt);
        }

        public Color GetColorAtDistance(double distance)
        {
            // The position is used here as an index without wrapping, so it must stay below 180.
            var border = allColors[(AllColorArrayPosition + (allColors.Length / 4)) % allColors.Length];
            var center = allColors[AllColorArrayPosition];
            // A quarter cosine falloff: alpha 1 at the center, 0 at one radius and beyond; at half
            // the radius it is about 0.71. The distance is capped at the radius, so the periodic
            // cosine does not rise again beyond it.
            var a = (float)Math.Max(0, Math.Cos(Math.Min(1, distance / this.radius) * (Math.PI / 2.0)));
            var c = new Color(center);
            c.A = a;
            var b = new Color(border);
            b.A = (float)(1.0 - a);
            // saturationIncForCurrentColor is set by NextColor.
            return Color.BlendByAlpha(c, b).Saturate(this.saturationIncForCurrentColor, this.parent.Brightness);
        }
        public Color GetColorAtPoint(Point pt, Size maxSize)
        {
            var distance = currentPosition.DistanceTo(pt);
            if (distance < 0)
                Console.ReadKey();
            // Exactly at the light's position the center color is returned without blending.
            if (distance <= 0)
                return CenterColor;
            return GetColorAtDistance(distance);
        }

        private void CreateAllColors()
        {
            // Entry i has hue i/180 of the wheel at full saturation and half brightness, so
            // neighboring entries differ by 2 degrees.
            allColors = new Color[180];
            float ifrac = 1f / this.allColors.Length;
            for (int i = 0; i < this.allColors.Length; i++)
            {
                allColors[i] = Color.FromHSV((i * ifrac), 1f, 0.5f);
            }
        }
        #endregion
        #region Public Methods
        public void NextColor()
        {
            // Advances one hue step and resets to 0 at 180; the saturation value lerps from 1
            // toward 0.7 with the index, giving 0.85 at index 90.
            this.AllColorArrayPosition += nextColorMultiplier;
            if (this.AllColorArrayPosition % this.allColors.Length == 0)
            {
                AllColorArrayPosition = 0;
            }
            this.saturationIncForCurrentColor = Mathfx.Lerp(1f, 0.7f, (float)this.AllColorArrayPosition / this.allColors.Length);
        }
        private void RollNewTravelLocation(int minimumDistance = 0, int maximumDistance = 300, bool first = false)
        {
            // Every glide starts at the current position.
            startPosition = currentPosition;
            // One random target in each corner region: X from a fifth to a third or from two
            // thirds to four fifths of maxX, Y from a tenth to a quarter or from three quarters to
            // nine tenths of maxY.
            var targets = new Point[] {
                new Point(rng.Next(maxX * 2/3, maxX * 4 / 5), rng.Next(maxY * 3/4 , maxY * 9 / 10)),
                new Point(rng.Next(maxX / 5, maxX / 3), rng.Next(maxY * 3/4, maxY * 9 / 10)),
                new Point(rng.Next(maxX / 5, maxX / 3), rng.Next(maxY / 10, maxY / 4)),
                new Point(rng.Next(maxX * 2/3, maxX * 4 / 5), rng.Next(maxY / 10, maxY / 4)),
            };
            if (first)
            {
                newPoint = new Point(0, 0);
            }
            else
            {
                newPoint = targets[rng.Next(0, 4)];
            }
            var dist = startPosition.DistanceTo(newPoint);
            // Targets are redrawn until one is at least 5 units from the start, so a glide never
            // has near zero length.
            while (dist < 5)
            {
                newPoint = targets[rng.Next(0, 4)];
                dist = startPosition.DistanceTo(newPoint);
            }
            completeDistance = travelPosition.DistanceTo(newPoint);
            travelPosition = newPoint;
        }

        private Point newPoint;
        private bool isTransitioning;
        private int numberofStepsToReachDestination;
        private double distanceToTravelEachStep;
        private float saturationIncForCurrentColor;

        public void CalculateBoundaries()
        {
            try
            {
                double heightByWidth = (actualFrameSize.Height / actualFrameSize.Width);
                double widthByHeight = (actualFrameSize.Width / actualFrameSize.Height);
                // This compares the squared aspect ratio with 10, so a 90 by 24 frame, 3.75
                // squared or about 14, takes the elongated branches.
                if (Math.Max(heightByWidth, widthByHeight) / Math.Min(heightByWidth, widthByHeight) < 10)
                {
                    minX = (int)actualFrameRect.Left;
                    maxX = (int)actualFrameRect.Right;
                    minY = (int)actualFrameRect.Top;
                    maxY = (int)actualFrameRect.Bottom;
                }
                else if (actualFrameSize.Width > actualFrameSize.Height)
                {
                    if (actualFrameSize.Width < theoreticalFrameSize.Height)
                    {
                        minX = (int)actualFrameRect.Left;
                        maxX = (int)actualFrameRect.Right;
                        minY = (int)actualFrameRect.Left;
                        maxY = (int)actualFrameRect.Right;
                    }
                    else
                    {
                        minX = (int)actualFrameRect.Left;
                        maxX = (int)actualFrameRect.Right;
                        minY = 1;
                        maxY = (int)theoreticalFrameSize.Height - 1;
                    }
                }
                else
                {
                    if (actualFrameSize.Height < theoreticalFrameSize.Width)
                    {
                        minX = (int)actualFrameRect.Top;
                        maxX = (int)actualFrameRect.Bottom;
                        minY = (int)actualFrameRect.Top;
                        maxY = (int)actualFrameRect.Bottom;
                    }
                    else
                    {
                        minX = 1;
                        maxX = (int)theoreticalFrameSize.Width - 1;
                        minY = (int)actualFrameRect.Top;
                        maxY = (int)actualFrameRect.Bottom;
                    }
                }
                // The bounds finally used span the whole theoretical frame, from 0 to its width
                // and height.
                minX = 0;
                maxX = (int)this.theoreticalFrameSize.Width;
                minY = 0;
                maxY = (int)this.theoreticalFrameSize.Height;
                // The diagonal of the bounds, the longest line that fits in them.
                this.longestLineInRect = new Vector(maxX - minX, maxY - minY).Length;
                Console.WriteLine("Max Distance: {0}", this.longestLineInRect);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
