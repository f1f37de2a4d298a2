/*
 * Draws DPI-change feedback as rings centred on the frame that the given pids cover. Call queues a
 * ring that grows from size 1 for DPI up or shrinks from ringMaxSize for DPI down. Tick moves
 * every ring two units per call and drops rings that leave that range. GetColorAtPoint blends the
 * nearest qualifying ring's color over the effect color supplied for a point. The rings list is
 * shared by these calls, with additions and removals taken under mut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using AimoFX;

namespace AimoEffect.Events
{
    class DpiEvent
    {
        #region Variables

        /// <summary>
        /// Centre the rings grow from and shrink toward; the constructor and UpdatePIDs replace it
        /// with the centre of the pids' frame rectangle.
        /// </summary>
        private Point _MIDDLE_POINT = new Point(96, 60);
        private const int _RINGWIDTH = 12;
        private int ringId;
        private const int _INCREMENT_STEP = 2;
        /// <summary>
        /// Largest ring size, set to the longer side of the frame rectangle; a DPI-down ring starts
        /// here and a DPI-up ring is dropped once it passes it.
        /// </summary>
        private int ringMaxSize = 30;

        
        private List<DpiRing> rings;
        private const int _INACTIVE_TICK_MAXIMUM = 20;
        Mutex mut = new Mutex();
        #endregion Variables


        #region Public Methods

        public DpiEvent(string[] pids)
        {
            Logger.Write(Logger.Level.DEBUG, "DpiEvent");

            rings = new List<DpiRing>();
            Rect r = Engine.GetRectOfActualFrame(pids);
            // For a 60 by 40 frame this gives 60, so an up ring needs 30 ticks (1, 3, ... 61)
            // before it exceeds the limit.
            ringMaxSize = (int)Math.Max(r.Width, r.Height);
            _MIDDLE_POINT = new Point(r.Left + r.Width / 2.0, r.Top + r.Height/2.0);
        }

        /// <summary>
        /// Recomputes the same limit and centre as the constructor; rings already in the list keep
        /// their current sizes.
        /// </summary>
        public void UpdatePIDs(string[] pids)
        {
            Rect r = Engine.GetRectOfActualFrame(pids);
            ringMaxSize = (int)Math.Max(r.Width, r.Height);
            _MIDDLE_POINT = new Point(r.Left + r.Width / 2.0, r.Top + r.Height / 2.0);
        }

        public void Call(Color ringColor, bool dpiUp)
        {
            if (dpiUp)
            {
                //dpi up
                Console.WriteLine("Adding up ring");
                mut.WaitOne();
                // Up rings start at size 1 with direction +1; the Add is made under mut so it does
                // not run alongside a removal in Tick.
                rings.Add(new DpiRing(ringId, 1, ringColor, true, 1));
                mut.ReleaseMutex();
            }
            else
            {
                Console.WriteLine("Adding down ring");
                mut.WaitOne();
                // Down rings start at the full size and move with direction -1 toward the centre.
                rings.Add(new DpiRing(ringId, ringMaxSize, ringColor, true, -1));
                mut.ReleaseMutex();
            }
            // Each ring gets the next id, counted across up and down rings alike.
            ringId++;
        }

        public bool Tick()
        {
            // An empty list reports true, which Tick uses to signal that no ring is left to draw.
            if (rings.Count == 0 || rings == null)
            {
                return true;
            }


            // Walking from the end lets a ring be removed at index i without shifting the rings
            // still to be visited.
            for(int i = rings.Count - 1; i >= 0; i--)
            {
                try
                {
                    DpiRing current = rings[i];
                    Console.WriteLine("ring[{0}].Size: {1}, active: {2}, direction: {3}", rings.Count, current.Size, current.IsActive, current.Direction);
                    current.Size += _INCREMENT_STEP * current.Direction;

                    // A ring ends when it passes ringMaxSize going up or reaches 0 going down;
                    // with ringMaxSize 30 a down ring goes 28, 26, ... 0 and is removed on its
                    // fifteenth tick.
                    if (current.Size > ringMaxSize || current.Size <= 0)
                    {
                        current.IsActive = false;
                    }

                    if (!current.IsActive)
                    {
                        mut.WaitOne();
                        try
                        {
                            rings.Remove(current);
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("removing failed");
                        }
                        mut.ReleaseMutex();
                    }
                }
                catch (ArgumentOutOfRangeException) { 
                    return true;
                } 

            }

            


            // False means at least one ring was present when this tick began, even if all were
            // removed during it.
            return false;
        }
        
        /// <summary>
        /// DistanceToRing is signed and negative outside a ring. Among the rings that hold the point,
        /// the one whose edge is nearest wins if its value is below the point's distance from the
        /// centre. idx stays -1 when no ring qualifies, and the base color is kept.
        /// </summary>
        public Color GetColorAtPoint(Point pt, Color effectColorAtPoint)
        {
            // Starting d at the point's distance from the centre caps which ring can win: for a
            // point 20 from the centre, a ring of size 25 gives 5 and wins, while a ring of size
            // 15 gives -5 and is skipped.
            double d = Ex.DistanceTo(_MIDDLE_POINT, pt);
            int idx = -1;
            for (int i = 0; i < rings.Count; i++)
            {
                double altD = rings[i].DistanceToRing(pt, _MIDDLE_POINT);
                if (altD >= 0 && altD < d)
                {
                    d = altD;
                    idx = i;
                }
            }
            
           

            return GetColorAtDistance(d, effectColorAtPoint, idx);
        }

        #endregion Public Methods


        #region Private Methods


        /// <summary>
        /// Only points within _RINGWIDTH (12) inside the chosen ring's edge are tinted. The fade
        /// peaks at 1 at distance 6 and falls off both ways: at 9, cos(0.75 * pi/2) is about 0.38,
        /// at 3 the mirrored formula gives the same 0.38, and it reaches 0 at the edge and at 12.
        /// </summary>
        public Color GetColorAtDistance(double distance, Color effectColorAtPoint, int idx)
        {
            if (idx == -1 || distance > _RINGWIDTH)
            {
                return effectColorAtPoint;
            }

            Color c = rings[idx].RingColor;

            float fadeF = 1f;
            if (distance > _RINGWIDTH / 2.0)
            {
                fadeF = (float)Math.Cos(distance / _RINGWIDTH * (Math.PI / 2));
            }
            else if (distance < _RINGWIDTH / 2.0)
            {
                fadeF = (float)Math.Cos((_RINGWIDTH - distance) / _RINGWIDTH * (Math.PI / 2));
            }

            // The fade is divided by the ring's InactiveTick, which the DpiRing constructor sets
            // to 1.
            fadeF /= rings[idx].InactiveTick;

            // The ring color takes alpha fadeF and the effect color the rest, so at the peak only
            // the ring color shows; the blend is then passed through Saturate(0.5f).
            Color ringColor = new Color(c);
            ringColor.A = fadeF;

            Color backColor = new Color(effectColorAtPoint);
            backColor.A = (1.0f - fadeF);

            return Color.BlendByAlpha(ringColor, backColor).Saturate(0.5f);
            
        }

        private object[] GetColliding(double distance)
        {
            return null;
        }

        #endregion Private Methods
    }

    /// <summary>
    /// One ring of a DpiEvent: its id, color and direction are fixed at construction, while Size,
    /// IsActive and InactiveTick are changed by the owner during ticks.
    /// </summary>
    class DpiRing
    {
        #region Variables

        private readonly int id;
        private readonly int direction;
        private readonly Color ringColor;
        private int size;
        private bool isActive;
        private int inactiveTick;
        public int Direction
        {
            get { return direction; }
        }


        public int Id
        {
            get { return id; }
        }

        public Color RingColor
        {
            get { return ringColor; }
        }

        

        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        public int InactiveTick
        {
            get { return inactiveTick; }
            set { inactiveTick = value; }
        }

        #endregion Variables


        #region Public Methods

        public DpiRing(int id, int size, Color ringColor, bool isActive, int direction)
        {
            InactiveTick = 1;
            this.id = id;
            this.Size = size;
            this.ringColor = ringColor;
            this.IsActive = isActive;
            this.direction = direction;
        }

        #endregion Public Methods


        #region Private Methods

        /// <summary>
        /// Positive inside the ring, zero on its edge and negative outside; a ring of size 10 gives
        /// 4 for a point 6 from the centre.
        /// </summary>
        public double DistanceToRing(Point pt, Point middlePoint)
        {
            return Size - Ex.DistanceTo(pt, middlePoint);
        }
        #endregion Private Methods
    }
}
