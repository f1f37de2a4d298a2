/*
 * Draws an easy-shift highlight as a red circle around an LED that grows while calls keep arriving
 * and shrinks once they stop. Call fixes the centre and restarts the timer, Tick moves ringSize
 * toward the frame's longer side or back to 0, and GetColorAtPoint fades the red over the effect
 * color inside that radius.
 */
using System;
using System.Windows;
using AimoFX;
using AimoEffect.Helper;


namespace AimoEffect.Events
{
    class EasyShiftEvent
    {
        #region Variables

        private Point easyShiftPosition = new Point(-1, -1);

        private int ringSize;
        private readonly int ringMaxSize = 110;
        private readonly int _RING_INCREASE = 1;
        private Color easyShiftColor;
        private Color eventColor;

        private readonly Color _OLD_COLOR = new Color(101, 195, 247, 255);
        private readonly Color _NEW_COLOR = new Color(50, 162, 219, 255);
        private readonly int _TIME_TO_START_RETREATING = 50;

        private Helper.Timer timer = new Helper.Timer();
        #endregion Variables


        #region Public Methods

        public EasyShiftEvent(string[] pids)
        {
            eventColor = new Color(255, 0, 0, 255);


            ringMaxSize = (int)Math.Max(Engine.GetSizeOfActualFrame(pids).Width, Engine.GetSizeOfActualFrame(pids).Height);
            // With a frame 110 wide the step is 11, so the circle reaches full size in 10 ticks
            // and, shrinking by 22, is gone in 5.
            _RING_INCREASE = Math.Max(1, ringMaxSize / 10);

        }

        public void Call(int ledNum, int pid)
        {
            // The centre is taken only while it is still the (-1, -1) marker, so later calls keep
            // the first LED's point; each call still restarts the timer.
            if (easyShiftPosition.Equals(new Point(-1, -1)))
            {
                easyShiftPosition = Engine.GetLedPoint(ledNum, pid);
            }

            timer.Initialize();
        }

        public bool Tick()
        {
            bool finished = false;

            // Once the timer's TickAge passes 50 the circle shrinks at twice its growth rate, and
            // Tick returns true when it hits 0.
            if (timer.TickAge > _TIME_TO_START_RETREATING)
            {
                ringSize -= _RING_INCREASE * 2;
                if (ringSize <= 0)
                {
                    ringSize = 0;
                    finished = true;
                }
            }
            else
            {
                ringSize = Math.Min(ringSize + _RING_INCREASE, ringMaxSize);
            }

            


            return finished;
        }

        public Color GetColorAtPoint(Point pt, Color effectColorAtPoint)
        {
            double d = Ex.DistanceTo(easyShiftPosition, pt);

            return GetColorAtDistance(d, effectColorAtPoint);
        }

        #endregion Public Methods


        #region Private Methods

        private Color GetColorAtDistance(double distance, Color effectColorAtPoint)
        {
            float fadeF = 0f;



            // A ringSize of 0 leaves no distance below it, so the effect color comes back
            // unchanged; otherwise the fade runs from 1 at the centre to 0 at the edge, about 0.71
            // halfway.
            if (distance < ringSize)
            {
                fadeF = (float)Math.Cos(distance / ringSize * Math.PI / 2);
                Color ringColor = new Color(eventColor);
                ringColor.A = fadeF;

                Color backgroundColor = new Color(effectColorAtPoint);
                backgroundColor.A = (1.0f - fadeF);
                return Color.BlendByAlpha(ringColor, backgroundColor).Saturate(0.5f);
            }
            else
            {
                return effectColorAtPoint;
            }
        }

        #endregion Private Methods
    }
}
