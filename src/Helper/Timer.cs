/*
 * Measures milliseconds elapsed between successive reads of Delta, using Environment.TickCount as
 * the clock. Initialize marks the current tick as the start and arms a first-call flag. The first
 * Delta read after that restarts the mark and returns 0. Later reads return the time since the
 * previous read and move the mark forward. TickAge reads the time since the mark without moving
 * it.
 */
using System;

namespace AimoEffect.Helper
{
    public class Timer
    {
        private int firstCallTick;
        private bool firstCall;

        public int TickCount
        {
            get;
            private set;
        }

        public int TickAge
        {
            get
            {
                return SafeDifference(Environment.TickCount, TickCount);
            }
        }

        public int Delta
        {
            get
            {
                int delta = 0;
                // The first read reports 0, so time between Initialize and first use is never
                // counted.
                if (firstCall)
                {
                    this.Initialize();
                    this.firstCall = false;
                    this.firstCallTick = Environment.TickCount;
                }else
                {
                    int now = Environment.TickCount;
                    delta = SafeDifference(now, TickCount);
                    TickCount = now;
                }
                return delta;
            }
        }

        public float DeltaF
        {
            get
            {
                // Goes through Delta, so it advances the mark too; reading DeltaF and then DeltaD
                // returns the elapsed time only once.
                return this.Delta;
            }
        }

        public double DeltaD
        {
            get
            {
                return this.Delta;
            }
        }

        public Timer()
        {
            this.Initialize();
        }

        public void Initialize()
        {
            this.TickCount = Environment.TickCount;
            this.firstCall = true;
        }

        public static int SafeDifference(int a, int b)
        {
            if (a >= b)
            {
                return a - b;
            }
            else
            {
                // The tick counter wrapped past int.MaxValue, so add the distance up to MaxValue,
                // the step from MaxValue to MinValue and the distance up from MinValue. For
                // example, b = MaxValue-5 and a = MinValue+3 give 5 + 1 + 3 = 9.
                return a - int.MinValue + (int.MaxValue - b) + 1;
            }
        }
    }
}
