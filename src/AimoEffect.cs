/*
 * Composes frames of a 48 by 27 lighting effect and passes them to the AimoFX Engine for
 * rendering, through a COM-visible class. Init prepares logging, the devices for the given PIDs,
 * the base LightContainer and four event objects, and Start then runs two threads. The effect
 * thread layers event colours over the base light into a working frame and queues copies of it.
 * The render thread takes frames off that queue and renders them. One lock object, also handed to
 * each LightContainer, guards the queue, the event objects, the playing flags, speed, brightness
 * and the colour theme. An HSV colour stepper and static console, geometry and hex-string helpers
 * sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using AimoFX;

using AimoEffect.Events;
using System.Diagnostics;
using System.Reflection;

namespace AimoEffect
{
    /// <summary>
    /// COM-exposed effect class; the Guid gives it a fixed COM class identity, so changing it
    /// changes how COM clients find the class.
    /// </summary>
    [ComVisible(true)]
    [Guid("E8316CCE-6C3E-43B0-998B-49B508C0D1A6")]
    public class AimoEffect : IAimoEffect
    {
        /// <summary>
        /// Returns and replaces the ledSetting array instance itself, with no copy, so callers
        /// editing the returned array change the effect's data; it stays null until InitLedSettings
        /// or the setter fills it.
        /// </summary>
        public byte[] GetLedSettings
        {
            get { return ledSetting; }
            set { ledSetting = value; }
        }

        /// <summary>
        /// Logical frame grid, set to 48 by 27 in the constructor; the frame array and both pixel
        /// loops take their bounds from it.
        /// </summary>
        public System.Windows.Size size;
        /// <summary>
        /// Recomputed from the Engine for the current PIDs in Init and again, under the lock, in
        /// UpdatePIDs.
        /// </summary>
        public System.Windows.Rect actualFrameRect;
        public System.Windows.Size actualFrameSize;
        /// <summary>
        /// SetColorTheme writes the backing fields under the lock, but these accessors read and
        /// write them without it.
        /// </summary>
        public AimoFX.Color CMax
        {
            get { return cMax; }
            set { cMax = value; }
        }
        public AimoFX.Color CMin
        {
            get { return cMin; }
            set { cMin = value; }
        }
        public bool IsTranstitioning
        {
            get { return isTranstitioning;}
            set { isTranstitioning = value;}
        }

        #region Constants

        /// <summary>
        /// Each value is both an eventNum that SendEvent switches on and an index into playing,
        /// which has 10 slots, so values 0 to 9 all fit.
        /// </summary>
        const int _EVENT_MUTE           = 0;
        const int _EVENT_DPI            = 1;
        const int _EVENT_TIMEOUT        = 2;
        const int _EVENT_APPLICATION_START = 3;
        const int _EVENT_VOLUME         = 4;
        const int _EVENT_BASE           = 5;
        const int _EVENT_CLICK = 6;
        const int _EVENT_MOUSE          = 7;
        const int _EVENT_EASY_SHIFT     = 8;
        const int _EVENT_SCROLL = 9;

        #endregion

        /// <summary>
        /// Loop conditions for both threads; Start sets both true and Stop clears both under the
        /// lock, while the threads read them without taking it.
        /// </summary>
        private bool bStarted = false;
        private bool bRunning = false;
        Thread tEffectThread;
        Thread tRenderThread;

        /// <summary>
        /// Base light speed: 0.4 from InitSettings, otherwise the SetSpeed byte divided by 10; each
        /// frame it is scaled by _fInternalSpeed before the light moves.
        /// </summary>
        private float fSpeed;
        private float fBri = 0.5f;

        private const float _fInternalSpeed = 0.75f;

        private Random rng = new Random();
        
        private AimoFX.Color cMax;
        private AimoFX.Color cMin;

        /// <summary>
        /// The private setter discards its value, so fBri changes only through SetBrightness.
        /// </summary>
        public float Brightness
        {
            get { return fBri; }
            private set { }
        }

        public string[] SPids
        {
            get { return sPids; }
            private set { }
        }

        public Random Rng
        { 
            get { return rng; }
            private set { }
        }

        public int[] Pids
        {
            get { return pids; }
            private set { }
        }

        /// <summary>
        /// Working frame indexed [x, y] and reused across ticks; a pixel no layer sets keeps its
        /// colour from the previous frame.
        /// </summary>
        private AimoFX.Color[,] frame;

        private LightContainer light;

        /// <summary>
        /// Hands frames from the effect thread to the render thread; the effect thread adds one
        /// only while at most 5 are queued, so the queue holds at most 6, and Reset empties it.
        /// </summary>
        Queue<AimoFX.Color[,]> frameBuffer = new Queue<AimoFX.Color[,]>();

        private bool isTranstitioning;
        byte[] ledSetting;

        /// <summary>
        /// Serves two purposes: the number of produced frames between theme changes, and the queue
        /// length above which no new frame is produced.
        /// </summary>
        private const int framesTillNextColorTheme = 5;
        private int curentFrame;

        string[] sPids;
        int[] pids;
        /// <summary>
        /// One flag per event constant; set by SendEvent or Start, cleared when an event's Tick
        /// reports it has finished, or by Stop.
        /// </summary>
        bool[] playing = new bool[10];

        /// <summary>
        /// Reads the file version of the executing assembly's file again on each access.
        /// </summary>
        public string VERSION
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion; }
            private set {  }
        }

        /// <summary>
        /// Passed into every LightContainer, so the light and this class synchronise on the same
        /// object.
        /// </summary>
        object threadLock;

        //Events
        ClickImpulseEventBouncy clickImpulseEvent;
        EasyShiftEventBouncy easyShiftEvent;
        DpiEvent dpiEvent;
        CircleMuteEvent circleMuteEvent;

        /// <summary>
        /// Only sets the grid size and the lock; Init must run before Start, because the effect
        /// thread uses the light, frame and event objects that Init creates.
        /// </summary>
        public AimoEffect()
        {
            size = new Size(48,27);
            threadLock = new object();
        }

        #region Public Methods

        /// <summary>
        /// pids must hold at least one entry for the joins below to run. Engine, logger and devices
        /// are prepared before the frame geometry is read, and the light and events are built last,
        /// using the hex PID strings. Hex formatting example: 4660 becomes "1234".
        /// </summary>
        public void Init(int[] pids = null, bool pUseOutput = false)
        {
            this.pids = pids;
            
            Console.WriteLine("AimoEffect.Init({0})", string.Join(",", Array.ConvertAll(pids, (x) => { return x.ToString("X4");})) );

            Engine.InitEngine(size, pUseOutput);
            Helpers.bUseOutput = pUseOutput;
            // The logger is set up once per process; a second Init keeps the first level, which is
            // ALL when output is on and OFF otherwise.
            if (!Logger.Initialized)
            {
                if (pUseOutput)
                    Logger.Init("Aimo_log.txt", Logger.Level.ALL);
                else
                    Logger.Init("Aimo_log.txt", Logger.Level.OFF);
            }

            Logger.Write(Logger.Level.ALL, VERSION);
            Logger.Write(Logger.Level.DEBUG, "AimoEffect.Init()");
            Logger.Write(Logger.Level.DEBUG, "AimoEffect.Init({0})", string.Join(",", Array.ConvertAll(pids, (x) => { return x.ToString("X4"); })) );

            Engine.InitDevices(pids, 2, true);
            sPids = Helpers.ToStringArray(pids);
            // These queries come after InitDevices and use the hex strings produced from the same
            // pids.
            actualFrameSize = Engine.GetSizeOfActualFrame(SPids);
            actualFrameRect = Engine.GetRectOfActualFrame(SPids);

            InitSettings();

            // Built after the geometry is known; it gets this instance and the shared lock.
            light = new LightContainer(this, threadLock);

            // Dimensions are width then height, so x is the first index and y the second.
            frame = new AimoFX.Color[(int)size.Width, (int)size.Height];

            clickImpulseEvent = new ClickImpulseEventBouncy(SPids);
            easyShiftEvent = new EasyShiftEventBouncy(SPids);
            dpiEvent = new DpiEvent(SPids);
            circleMuteEvent = new CircleMuteEvent(SPids);

            Helpers.Output("Init Done");
        }

        /// <summary>
        /// Devices and the light get the new PIDs outside the lock. Geometry, light boundaries and
        /// event PIDs change inside it, so they do not interleave with the effect thread's tick
        /// section or with SendEvent.
        /// </summary>
        public void UpdatePIDs(int[] pids = null)
        {
            this.pids = pids;

            Helpers.Output("AimoEffect.UpdatePIDs:: {0}", string.Join(",", Array.ConvertAll(pids, (x) => { return x.ToString("X4"); })) );

            Engine.UpdateDevices(pids, 2, true);
            sPids = Helpers.ToStringArray(pids);
            light.UpdatePIDs(pids);
            lock (threadLock)
            {
                actualFrameSize = Engine.GetSizeOfActualFrame(sPids);
                actualFrameRect = Engine.GetRectOfActualFrame(sPids);
                light.CalculateBoundaries();
            
                clickImpulseEvent.UpdatePIDs(sPids);
                easyShiftEvent.UpdatePIDs(sPids);
                dpiEvent.UpdatePIDs(sPids);
                circleMuteEvent.UpdatePIDs(sPids);
            }
        }

        /// <summary>
        /// Under the lock, drops every queued frame and replaces the light with a new one; the
        /// working frame, event objects, playing flags and threads keep running unchanged.
        /// </summary>
        public void Reset()
        {         
            Logger.Write(Logger.Level.DEBUG, "AimoEffect.Reset()");
            lock (threadLock)
            {
                frameBuffer.Clear();
                light = new LightContainer(this, threadLock);
            }
        }

        /// <summary>
        /// Bool-returning wrapper; it returns true whenever Reset returns without throwing.
        /// </summary>
        public bool ResetB()
        {
            this.Reset();
            return true;
        }

        /// <summary>
        /// Setting the base flag makes the effect thread draw the light layer. Both threads are
        /// created before either starts, and both loops run until Stop clears the flags.
        /// </summary>
        public void Start()
        {
            playing[_EVENT_BASE] = true;

            Logger.Write(Logger.Level.DEBUG, "AimoEffect.Start()");

            bStarted = true;
            bRunning = true;
            tEffectThread = new Thread(() => { this.EffectThread(); }) { Name = "EffectThread" };
            Logger.Write(Logger.Level.DEBUG, "AimoEffect:: EffectThread() created");

            tRenderThread = new Thread(() => { this.RenderThread(); }) { Name = "RenderThread" };
            Logger.Write(Logger.Level.DEBUG, "AimoEffect:: RenderThread() created");

            tEffectThread.Start();
            Logger.Write(Logger.Level.DEBUG, "AimoEffect:: EffectThread() started");

            tRenderThread.Start();
            Logger.Write(Logger.Level.DEBUG, "AimoEffect:: RenderThread() started");

        }

        /// <summary>
        /// Start must have run first, since both thread fields are used without a null check. The
        /// flags are cleared under the lock, then live threads are aborted and joined, so the
        /// method returns only after both loops have ended.
        /// </summary>
        public void Stop()
        {
            playing[_EVENT_BASE] = false;
            Logger.Write(Logger.Level.DEBUG, "AimoEffect.Stop()");
            lock (threadLock)
            {
                bStarted = false;
                bRunning = false;
            }
            Logger.Write(Logger.Level.DEBUG, "AimoEffect:: Waiting for tRenderThread to join");
            if (tEffectThread.IsAlive)
                tEffectThread.Abort();
            Logger.Write(Logger.Level.DEBUG, "AimoEffect:: Waiting for tRenderThread to join");
            if (tRenderThread.IsAlive)
                tRenderThread.Abort();

            Logger.Write(Logger.Level.DEBUG, "AimoEffect:: Waiting for tRenderThread to join");
            if (tEffectThread.IsAlive)
                tEffectThread.Join();
            Logger.Write(Logger.Level.DEBUG, "AimoEffect:: Waiting for tRenderThread to join");
            if (tRenderThread.IsAlive)
                tRenderThread.Join();

        }

        public bool StopB()
        {
            Stop();
            return true;
        }

        /// <summary>
        /// Example: 4 gives 0.4, as set by InitSettings, and 255 gives 25.5; at 0.4 the light moves
        /// by 0.4 × 0.75 = 0.3 per frame.
        /// </summary>
        public void SetSpeed(byte pSpeed)
        {
            lock (threadLock)
            {
                fSpeed = pSpeed / 10.0f;
            }

            Logger.Write(Logger.Level.DEBUG, "AimoEffect::SetSpeed Set speed to: {0}; given parameter was: {1}", fSpeed, pSpeed);
        }

        public void SetBrightness(byte pBrightness)
        {
            // Zero is raised to 1, so brightness never reaches 0; 1 maps to about 0.002, 128 to
            // 0.25 and 255 to about 0.498.
            pBrightness = Math.Max((byte)1, pBrightness);

            lock (threadLock)
            {
                fBri = pBrightness/512.0f;
             
            }

            Logger.Write(Logger.Level.DEBUG, "AimoEffect::SetBrightness Set brightness to: {0}; given parameter was: {1}", fBri, pBrightness);
            Console.WriteLine("AimoEffect::SetBrightness Set brightness to: {0}; given parameter was: {1}", fBri, pBrightness);
        }

        /// <summary>
        /// These overloads build fully opaque colours, alpha 255, from separate channels.
        /// </summary>
        public void SetColorTheme(byte pMinR, byte pMinG, byte pMinB, byte pMaxR, byte pMaxG, byte pMaxB, float pSpeed)
        {
            SetColorTheme(new Color(pMinR, pMinG, pMinB, 255), new Color(pMaxR, pMaxG, pMaxB, 255), pSpeed);
        }

        public void SetColorTheme(byte pMinR, byte pMinG, byte pMinB, byte pMaxR, byte pMaxG, byte pMaxB)
        {
            SetColorTheme(new Color(pMinR, pMinG, pMinB, 255), new Color(pMaxR, pMaxG, pMaxB, 255));
        }

        /// <summary>
        /// Replaces both theme bounds in one locked step, so no reader holding the lock sees a new
        /// minimum with an old maximum.
        /// </summary>
        public void SetColorTheme(Color min, Color max, float pSpeed = 0.5f)
        {
            lock (threadLock)
            {
                cMin = min;
                cMax = max;
            }
        }

        /// <summary>
        /// An in-range index returns that byte; any other index returns the array length cast to
        /// byte, e.g. length 20 and index 25 give 20, and a length of 300 would give 44. ledSetting
        /// must already be set.
        /// </summary>
        public byte GetElement(int elementNum)
        {
            if (elementNum < ledSetting.Length && elementNum >= 0)
                return ledSetting[elementNum];
            return (byte)ledSetting.Length;
        }

        /// <summary>
        /// Looks up LED data by the PID in four-digit hex and stores a clone of the returned array,
        /// so later changes to the Engine's array do not reach ledSetting. On ArgumentException the
        /// message goes to the console and the previous ledSetting stays in place.
        /// </summary>
        public void InitLedSettings(int pid, int len)
        {
            try
            {
                lock (threadLock)
                {
                    var ledData = Engine.GetLedData(pid.ToString("X4"));

                    ledSetting = (byte[])ledData.Clone();
                }
            }
            catch (System.ArgumentException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Runs until Stop. Each produced frame first updates the base light and the event states,
        /// then composes every pixel in layer order, then queues a copy and sleeps.
        /// </summary>
        private void EffectThread()
        {
            while (bStarted)
            {
                if (bRunning)
                {

                    // curentFrame counts produced frames; once 5 have been queued, the next pass
                    // advances the light's colour theme and starts counting again from 0.
                    if (curentFrame >= framesTillNextColorTheme)
                    {
                        NextColorTheme();
                        curentFrame = 0;
                    }

                    if (frameBuffer.Count <= framesTillNextColorTheme)
                    {

                        // A pending scroll has already moved the light through MoveBy, so the
                        // automatic step is skipped for that frame.
                        if (!playing[_EVENT_SCROLL])
                            light.MoveLightVivid(fSpeed * _fInternalSpeed );

                        // Tick returns true when an effect has finished, which clears its playing
                        // flag. SendEvent sets the flags on the caller's thread, so both hold the
                        // lock, and an event sent during a tick is not cleared as finished.
                        lock (threadLock)
                        {
                            if (playing[_EVENT_DPI])
                                playing[_EVENT_DPI] = !dpiEvent.Tick();
                            if (playing[_EVENT_CLICK])
                                playing[_EVENT_CLICK] = !clickImpulseEvent.Tick();
                            if (playing[_EVENT_EASY_SHIFT])
                                playing[_EVENT_EASY_SHIFT] = !easyShiftEvent.Tick();
                            if (playing[_EVENT_MUTE])
                                playing[_EVENT_MUTE] = !circleMuteEvent.Tick();
                        }

                        // Rows are the outer loop and columns the inner one. Layers apply in the
                        // order base light, easy-shift, click, DPI, mute; each layer receives the
                        // colour so far, so a later layer can override an earlier one.
                        for (int i = 0; i < size.Height; ++i)
                        {
                            for (int j = 0; j < size.Width; ++j)
                            {
                                
                                // Opaque black is the starting colour when no layer sets this
                                // pixel.
                                AimoFX.Color color = new AimoFX.Color( 0,0,0,255 );
                                bool bColorWasSet = false;

                                var now = new Point(j,i);

                                if (playing[_EVENT_BASE])
                                {
                                    try
                                    {
                                        AimoFX.Color lightColor = new AimoFX.Color(light.GetColorAtPoint(new Point(j, i), size));

                                        if (lightColor != null)
                                        {
                                            color = lightColor;
                                            bColorWasSet = true;
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        Logger.Write(Logger.Level.WARNING, ex);
                                    }
                                }

                                // The scroll flag is cleared at the first pixel, so one scroll
                                // suppresses exactly one automatic light step.
                                if (playing[_EVENT_SCROLL])
                                    playing[_EVENT_SCROLL] = false;

                                // EASY-SHIFT DC
                                if (playing[_EVENT_EASY_SHIFT]) 
                                {
                                    try
                                    {
                                        AimoFX.Color eventColor = new AimoFX.Color(easyShiftEvent.GetColorAtPoint(now, color));
                                        if (eventColor != null)
                                        {
                                            color = eventColor;
                                            bColorWasSet = true;
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        Logger.Write(Logger.Level.WARNING, ex);
                                    }
                                }
                                
                                // CLICK
                                if (playing[_EVENT_CLICK])
                                {
                                    try
                                    {
                                        // The click layer also receives the light's colour at
                                        // distance 0.
                                        AimoFX.Color eventColor = new AimoFX.Color(clickImpulseEvent.GetColorAtPoint(now, color, light.GetColorAtDistance(0)));
                                        if (eventColor != null)
                                        {
                                            color = eventColor;
                                            bColorWasSet = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Write(Logger.Level.WARNING, ex);
                                    }
                                }

                                // DPI
                                if (playing[_EVENT_DPI])
                                {
                                    try
                                    {
                                        AimoFX.Color eventColor = new AimoFX.Color(dpiEvent.GetColorAtPoint(now, color));
                                        if (eventColor != null)
                                        {
                                            color = eventColor;
                                            bColorWasSet = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Write(Logger.Level.WARNING, ex);
                                    }
                                }

                                // MUTE
                                if (playing[_EVENT_MUTE])
                                {
                                    try
                                    {
                                        AimoFX.Color eventColor = new AimoFX.Color(circleMuteEvent.GetColorAtPoint(now, color));
                                        if (eventColor != null)
                                        {
                                            color = eventColor;
                                            bColorWasSet = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Write(Logger.Level.WARNING, ex);
                                    }
                                }

                                // A pixel is written when any layer produced a colour, or when it
                                // is still null on the first frame; otherwise it keeps its
                                // previous value.
                                if ( bColorWasSet || frame[j, i] == null)
                                    frame[j, i] = color;
                                
                            }
                        }

                        curentFrame++;

                        // The frame is cloned so that later writes to frame do not change frames
                        // already queued for the render thread. The queue is shared with that
                        // thread, so it is used under the lock.
                        lock (threadLock)
                        {
                            // A shallow copy of the array; each queued frame holds its own grid of
                            // references.
                            frameBuffer.Enqueue((AimoFX.Color[,])frame.Clone());
                        }
                            
                        // About 33 ms per frame, roughly 30 frames per second, close to the render
                        // thread's 34 ms pace.
                        Thread.Sleep(33);

                    }
                }
            }

        }

        // 0 - input
        // 1 - additional info, usually "Begin of event" bool
        // 2 - speed
        // 3 - PID
        // 4 - event color R
        // 5 - event color G
        // 6 - event color B
        public void SendEvent(byte eventNum, int additionalInfo, byte speed, int PID, byte eventColorRed, byte eventColorGreen, byte eventColorBlue)
        {
            // Event numbers without a case here, such as timeout or volume, are ignored. The lock
            // keeps the events and their flags from changing during the effect thread's tick.
            lock (threadLock)
            {
                switch (eventNum)
                {
                    // The circle-mute event receives a bool, true for any nonzero additionalInfo.
                    case _EVENT_MUTE:
                        // 1 mutes, 0 unmutes.
                        circleMuteEvent.Call(Convert.ToBoolean(additionalInfo));

                        playing[_EVENT_MUTE] = true;
                        break;
                    // additionalInfo is the offset passed to MoveBy; the flag makes the effect
                    // thread skip its own move for the next frame.
                    case _EVENT_SCROLL:
                        playing[_EVENT_SCROLL] = true;
                        light.MoveBy(additionalInfo);
                        break;
                    case  _EVENT_CLICK:
                        // For this PID the value is shifted down by one before the click is sent,
                        // so 1 arrives as 0.
                        if (PID == 12410) //workaround for PID 12410
                            --additionalInfo;

                        clickImpulseEvent.SendClick(additionalInfo, PID);

                        playing[_EVENT_CLICK] = true;
                        break;
                    case _EVENT_DPI:
                        // The DPI colour is built opaque from the three channel bytes; any nonzero
                        // additionalInfo becomes true.
                        dpiEvent.Call(new AimoFX.Color(eventColorRed, eventColorGreen, eventColorBlue, 255), Convert.ToBoolean(additionalInfo));

                        playing[_EVENT_DPI] = true;
                        break;
                    case _EVENT_EASY_SHIFT:
                        // The easy-shift event receives additionalInfo, the PID and the speed
                        // unchanged.
                        easyShiftEvent.Call(additionalInfo, PID, speed);

                        playing[_EVENT_EASY_SHIFT] = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Takes at most one frame per pass under the lock and renders it outside the lock, so
        /// rendering does not block the effect thread; it sleeps 34 ms even when the queue is
        /// empty.
        /// </summary>
        private void RenderThread()
        {
            while (bStarted)
            {
                if (bRunning)
                {
                    AimoFX.Color[,] cFrame = null;
                    // The queue is shared with the effect thread and Reset, so it is read under
                    // the lock.
                    lock (threadLock)
                    {
                        if (frameBuffer.Count > 0)
                            cFrame = frameBuffer.Dequeue();
                    }
                    if(cFrame != null)
                        Engine.Render( cFrame, true);
                    
                    Thread.Sleep(34);
                }
            }
        }

        /// <summary>
        /// Switching the theme belongs to the light; this only forwards the call.
        /// </summary>
        private void NextColorTheme()
        {
            light.NextColor();
        }

        #endregion

        /// <summary>
        /// Sets only the default speed, 0.4, the same value SetSpeed(4) would give.
        /// </summary>
        private void InitSettings()
        {
            Logger.Write(Logger.Level.DEBUG, "AimoEffect.InitSettings()");

            fSpeed = 0.4f;
        }
    }

    /// <summary>
    /// Moves a colour from one value to another in HSV space: each call to GetNext advances hue,
    /// saturation and value by a fixed step, snaps a component to its target once it is within one
    /// step, and reports finished when all three have snapped.
    /// </summary>
    class ColorTransition
    {
        bool hueFinished, satFinished, valFinished, isStarted, isFinished;
        const float _step = 0.15f;

        public bool IsStarted { get {return isStarted;} set { isStarted = value; }}
        /// <summary>
        /// Reading this has side effects: once all three components have snapped, it clears
        /// isStarted and sets isFinished; the setter can force the flag either way.
        /// </summary>
        public bool IsFinished { get { if (hueFinished && satFinished && valFinished) { isStarted = false; isFinished = true; } return isFinished; } set { isFinished = value; } }


        public ColorTransition(AimoFX.Color from, AimoFX.Color to, float speed = -1)
        {
            hueStep = satStep = valStep = _step;

            oldColor = new AimoFX.Color(from);
            newColor = new AimoFX.Color(to);

            currentColor = new AimoFX.Color(from);

            // A failed conversion is ignored and leaves the matching hue, saturation and value at
            // 0.
            try
            {
                AimoFX.Color.RGB2HSV(oldColor, out oldHue, out oldSat, out oldVal);
            }
            catch (System.Exception)
            {
            }

            try
            {
                AimoFX.Color.RGB2HSV(newColor, out newHue, out newSat, out newVal);
            }
            catch (System.Exception)
            {
            }
            // Only a positive speed scales the steps: 2 gives 0.3 per call, and the default -1
            // keeps 0.15.
            if (speed > 0)
            {
                hueStep *= speed;
                satStep *= speed;
                valStep *= speed;
            }

            // Each step first points toward its target. Where the gap exceeds 0.5 it is reversed
            // to go the short way round the wrap. Example: hue 0.9 to 0.1 differs by -0.8, so the
            // step turns negative, then positive again.
            if (newHue - oldHue < 0)
                hueStep *= -1;
            if (newSat - oldSat < 0)
                satStep *= -1;
            if (newVal - oldVal < 0)
                valStep *= -1;

            if (Math.Abs(newHue - oldHue) > 0.5)
                hueStep *= -1;
            if (Math.Abs(newSat - oldSat) > 0.5)
                satStep *= -1;
            if (Math.Abs(newVal - oldVal) > 0.5)
                valStep *= -1;
        }

        private AimoFX.Color oldColor, newColor, currentColor;
        private float oldHue, oldSat, oldVal;
        private float newHue, newSat, newVal;
        float hueStep, satStep, valStep;

        public AimoFX.Color GetNext()
        {
            if (IsFinished)
                return newColor;

            isStarted = true;

            #region Steps

            // Within one step of the target the component snaps to it and stops moving; the steps
            // never change size.
            if (Math.Abs(oldHue - newHue) < Math.Abs(hueStep))
            {
                oldHue = newHue;
                hueFinished = true;
            }
            else if (!hueFinished)
            {
                oldHue += hueStep;

                // Passing 1 while the target lies below 1 minus one step wraps to 0.01. Example:
                // 0.9 + 0.15 = 1.05 becomes 0.01, which is within 0.15 of a target of 0.1, so the
                // next call snaps. Going below 0 wraps to 0.99.
                if (oldHue > 1.0f && newHue + Math.Abs(hueStep) < 1.0f)
                    oldHue = 0.01f;
                if (oldHue < 0.0f)
                    oldHue = 0.99f;
            }

            if (Math.Abs(oldSat - newSat) < Math.Abs(satStep))
            {
                oldSat = newSat;
                satFinished = true;
            }
            else if (!satFinished)
            {
                oldSat += satStep;

                // Saturation wraps the same way, above 1 to 0.01 and below 0 to 0.99.
                if (oldSat > 1)
                {
                    oldSat = 0.01f;
                }

                if (oldSat < 0)
                {
                    oldSat = 0.99f;
                }
            }

            if (Math.Abs(oldVal - newVal) < Math.Abs(valStep))
            {
                oldVal = newVal;
                valFinished = true;
            }
            else if (!valFinished)
            {
                oldVal += valStep;

                // Value wraps the same way as saturation.
                if (oldVal > 1)
                {
                    oldVal = 0.01f;
                }

                if (oldVal < 0)
                {
                    oldVal = 0.99f;
                }
            }

            #endregion

            // A new colour is built from the current components on every call until finished;
            // after that, the target colour itself is returned.
            currentColor = AimoFX.Color.FromHSV(

                    oldHue, oldSat, oldVal

            );

            return currentColor;
        }
    }

    class SimpleTransition
    {

    }


    /// <summary>
    /// Static helpers used by the effect classes, mostly extension methods on WPF Point, Vector,
    /// Size and int arrays.
    /// </summary>
    public static class Helpers
    {
        public static bool bUseOutput = false;
        /// <summary>
        /// Prints only when bUseOutput is set, which Init does. A trailing bool argument acts as a
        /// show flag but also stays among the format arguments. Floats and doubles are rounded to
        /// three decimals, so 1.23456f prints as 1.235, and null arguments print as NULL. The args
        /// array is changed in place.
        /// </summary>
        public static void Output(object msg, params object[] args)
        {
            bool show = true;
           
            string fMsg = msg.ToString();

            if (args.Length > 0)
            {
                object obj = args[args.Length - 1];
                if (obj != null && obj.GetType() == typeof(bool))
                {
                    show = (bool)obj;
                }
            }

            for (int j = 0; j < args.Length; ++j)
            {
                object p = args[j];
                if (p != null)
                {
                    if (p.GetType() == typeof(float) || p.GetType() == typeof(double))
                    {
                        var d = Double.Parse( p.ToString());
                       args[j] =  Math.Round(d,3);
                    }
                }
                else
                {
                    args[j] = "NULL";
                }
            }
            if (bUseOutput && show )
                System.Console.WriteLine(String.Format(fMsg, args));
        }

        /// <summary>
        /// Euclidean distance, e.g. from (0,0) to (3,4) it is 5.
        /// </summary>
        public static double DistanceTo(this Point from, Point to)
        {
            return (to - from).Length;
        }

        public static Vector ToVector(this Point pt)
        {
            return new Vector( pt.X, pt.Y);
        }

        public static Point ToPoint(this Vector v)
        {
            return new Point(v.X, v.Y); 
        }

        /// <summary>
        /// Uses double division, so the 48 by 27 grid gives (24, 13.5).
        /// </summary>
        public static Point GetMiddlePoint(this Size sz)
        {
            return new Point( (sz.Width)/2, (sz.Height)/2);
        }

        /// <summary>
        /// Uppercase hex with at least four digits: 255 gives "00FF" and 4660 gives "1234"; the
        /// order of the input is kept.
        /// </summary>
        public static string[] ToStringArray(this int[] other)
        {
            string[] ret = new string[other.Length];
            for (int i = 0; i < other.Length; ++i)
            {
                ret[i] = other[i].ToString("X4");
            }
            return ret;
        }
    }
}
