/*
 * Draws a blue circle at an LED for an easy-shift press, eased open on press and eased shut on
 * release. Call with speed above 0 starts the growing phase and with speed 0 the shrinking one,
 * both resetting the elapsed total and moving the centre to the LED's point. Tick adds the timer's
 * delta to that total and turns it into iDiameter, which GetColorAtPoint uses as the radius of a
 * fade over the effect color.
 */
using System;
using System.Windows;
using System.Linq;
using AimoFX;
using AimoEffect.Helper;


namespace AimoEffect.Events
{
    class EasyShiftEventBouncy
    {
        #region Variables

        private Point ptEasyShiftPosition = new Point(-1, -1);

        /// <summary>
        /// Full circle size, 25 for the single-pid case in UpdatePIDs and the frame's longer side
        /// otherwise.
        /// </summary>
        private int _CIRCLE_MAXIMUM_SIZE;
        private readonly Color _EVENT_COLOR = new Color(50, 162, 219, 255);
        
        private float fPassedTimeTotal = 0;
        private const int _TTL_INCREASING = 500; //ms
        private const int _TTL_DECREASING = 500; //ms
        
        private int iDiameter;
        private int iDirection = 1;

        private Helper.Timer tickTimer = new Helper.Timer();
        /// <summary>
        /// True while tickTimer still has to be restarted; set back to true when a shrink finishes,
        /// so the next press restarts the timer.
        /// </summary>
        private bool first = true;
        #endregion Variables


        #region Public Methods

        public EasyShiftEventBouncy(string[] pids)
        {
            Logger.Write(Logger.Level.DEBUG, "EasyShiftEventBouncy");
            
            UpdatePIDs(pids);

        }

        public void UpdatePIDs(string[] pids)
        {
            //hard coded for G610 when only this keyboards plugged in. in that case the current frame
            //pretty much represents the entire visible keyboard area.
            if (pids.Length == 1 && pids.Contains("2CF2"))
            {
                _CIRCLE_MAXIMUM_SIZE = 25;
                return;
            }

            _CIRCLE_MAXIMUM_SIZE = (int)Math.Max(Engine.GetSizeOfActualFrame(pids).Width, Engine.GetSizeOfActualFrame(pids).Height);

        }

        public void Call(int ledNum, int pid, byte speed)
        {
            if (speed > 0) // at speed == 0, there seems to be no event sent from Synapse, the speed is sent as a time value in ms
            {
                if (first) //these three lines are to reset tickTimer each time pressy goes off previuosly
                {
                    first = false;
                    tickTimer.Initialize();
                }


                // Resetting the total restarts the growth curve from its start, even if the circle
                // was partway through shrinking.
                iDirection = 1;
                fPassedTimeTotal = 0;
            }
            else
            {
                // The shrink curve always starts from _CIRCLE_MAXIMUM_SIZE, whatever the current
                // diameter is.
                iDirection = -1;
                fPassedTimeTotal = 0;
            }
             
            ptEasyShiftPosition = Engine.GetLedPoint(ledNum, pid);
            
            
        }

        public bool Tick()
        {
            fPassedTimeTotal += tickTimer.DeltaF;
            if (iDirection > 0)
            {
                // The fraction of _TTL_INCREASING clamps at 1, so after 250 of elapsed total the
                // curve is halfway and from 500 on the diameter stays at full size; the growing
                // phase never returns true.
                iDiameter = (int)Mathfx.Hermite(0, _CIRCLE_MAXIMUM_SIZE, Math.Min(1f,fPassedTimeTotal/_TTL_INCREASING));
            }
            else
            {
                iDiameter = (int)Mathfx.Hermite(_CIRCLE_MAXIMUM_SIZE, 0, Math.Min(1f, fPassedTimeTotal / _TTL_DECREASING));
                // The int cast turns a diameter under 1 into 0, which ends the shrink: the total
                // and first are reset and true signals the event is finished.
                if (iDiameter <= 0)
                {
                    fPassedTimeTotal = 0;
                    first = true;
                    return true;
                }

            }
            return false;
        }

        public Color GetColorAtPoint(Point pt, Color effectColorAtPoint)
        {
            double distance = Ex.DistanceTo(ptEasyShiftPosition, pt);
            
            return GetColorAtDistance(distance, effectColorAtPoint);
        }

        #endregion Public Methods


        #region Private Methods

        private Color GetColorAtDistance(double distance, Color effectColorAtPoint)
        {
            float fadeF = 0f;
            
            
            
            // A zero diameter tints nothing; inside it the fade is cos(distance / iDiameter *
            // pi/2), for example about 0.71 at half the diameter.
            if (distance < iDiameter)
            {
                fadeF = (float)Math.Cos(distance / iDiameter * Math.PI / 2.0);
                Color ringColor = new Color(_EVENT_COLOR);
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
