/*
 * Accumulates scroll steps into an x and y offset and applies that offset to any point passed to
 * GetNewPoint.
 */
using System.Windows;


namespace AimoEffect.Events
{
    class ScrollEvent
    {
        #region Variables

        private int xChange;
        private int yChange;
        private readonly Size maxSize;

        #endregion Variables


        #region Public Methods

        public ScrollEvent(Size maxSize)
        {
            this.maxSize = maxSize;
        }

        /// <summary>
        /// Odd values move Y and even values move X, with the sign choosing the way.
        /// </summary>
        public void SendScroll(int direction)
        {
            // In C# -1 % 2 is -1, so negative odd values also reach the Y branch; 0 is even and
            // not above 0, so it decrements xChange.
            if (direction % 2 != 0)
            {
                if (direction > 0)
                {
                    yChange += 1;
                }
                else
                {
                    yChange -= 1;
                }
            }
            else
            {
                if (direction > 0)
                {
                    xChange += 1;
                }
                else
                {
                    xChange -= 1;
                }
            }
        }

        /// <summary>
        /// The offset is the running total of all SendScroll calls; three calls with 1 and one with
        /// -2 give (-1, 3).
        /// </summary>
        public Point GetNewPoint(Point oldPoint)
        {
            return new Point(oldPoint.X + xChange, oldPoint.Y + yChange);
        }

        #endregion Public Methods
    }
}
