using System;
using System.Runtime.InteropServices;
using System.Windows;
using AimoFX;
using AimoEffect.Events;
using AimoEffect.Helper;
using Microsoft.Win32;



namespace AimoEffect
{
    /// <summary>
    /// EventType enum holds current event types
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Mute event aka Mute button has been pressed, it is a toggle
        /// </summary>
        Mute = 0,

        /// <summary>
        /// DPI event aka DPIUP or DPIDOWN has been pressed, the reason they are combined as one
        /// into DPI event is because they both have the same parameters to send the event
        /// </summary>
        Dpi = 1,

        /// <summary>
        /// unsupported event for now
        /// </summary>
        Timeout = 2,

        /// <summary>
        /// unsupported event for now
        /// </summary>
        Application_Start = 3,

        /// <summary>
        /// Volume up or volume down event aka volume change event. please note that unlike AppStart,
        /// it gets both the up and down in one event, THOUGH, please note that right now you can only
        /// change the volume one button at a time, even if you press both they will be the button
        /// who was pressed later and send the event
        /// </summary>
        Volume = 4,

        /// <summary>
        /// Base event aka baseline event, to visualize current keymap, this is sent when
        /// synapse is loaded up, settings applied or keamap changes, LedLocationDescriptors
        /// and ColorMatrix are both loaded before Base event is sent, so you can assume their
        /// validity (not null or empty, though cal still be invalid). also by default Base event
        /// is being sent when GetLedSettings (prop) is called
        /// </summary>
        Base = 5,

        /// <summary>
        /// unsupported event for now
        /// </summary>
        Click = 6,

        /// <summary>
        /// unsupported event for now
        /// </summary>
        Mouse = 7,

        /// <summary>
        /// easy shift event has started
        /// </summary>
        Easy_Shift = 8,

        /// <summary>
        /// unsupported event for now
        /// </summary>
        Scroll = 9,
    }

    /// <summary>
    /// COM interface of IAimoEffect. this is the current interface being used
    /// </summary>
    [Guid("152001F1-0117-4CAA-A1EA-A2582826D829")]
    [ComVisible(true)]
    public interface IAimoEffect
    {
        /// <summary> 
        /// Init method to initialize the effect. this method must be called before any other method
        /// and must be called only once. pids is a virtual pids by which the Synapse View canvas frames
        /// are calculated for the interpolation of ledpoints. calculation happen inside init method
        /// so expect CPU on Init
        /// </summary>
        /// <param name="pids">pids'RnSpids'playerId defined in LedLocationDescriptorExtension</param>
        /// <param name="useOutput">verbose outputting for console applications</param>
        void Init([MarshalAs(UnmanagedType.SafeArray)]int[] pids, bool useOutput);

        /// <summary>
        /// Update PIDs is used by the client to updaet the virtual PIDs by which the Synapse View
        /// canvas frames are calculated for the interpolation of ledpoints. calculation happens inside
        /// and localy so the client should expect CPU usage on func call
        /// </summary>
        /// <param name="pids">pids'RnSpids'playerId defined in LedLocationDescriptorExtension</param>
        void UpdatePIDs([MarshalAs(UnmanagedType.SafeArray)]int[] pids);

        /// <summary>
        /// Start method to start thhe aimo effect, must be called once and only once before Stop.
        /// any calling of Start more than once (and not called already) will cause multiple renders
        /// and cause flickering
        /// </summary>
        void Start();

        /// <summary>
        /// Stop method to stop the aimo effect, must be called once and only once (after start has been called)
        /// </summary>
        void Stop();

        /// <summary>
        /// Reset method to reset thee aimoeffect renders and logics, but not reinitialized the events.
        /// this is supposed to be a refresh function which you only want to use when very usre its needed
        /// and srecifically used in debugging
        /// </summary>
        void Reset();

        /// <summary>
        /// SendEvent method is how you send OS events like Mouse click, DPI, volume etc
        /// </summary>
        /// <param name="eventNum">a number representation of the event which is to be sent, the eventnum
        /// is based off the eventType enum named the same as the event</param>
        /// <param name="additionalInfo">additional information abouth the event which may not concern the
        /// aimoeffect. this param is something forward and backward facing application such as the client application
        /// and the aimoeffect. who can communicate with each other per your request. an example for this
        /// could be name of the volume as which volume bar is active. or the speed of pressey or h speed
        /// of scroll. though in none of the events this params is used yet, and the value should be left at 0
        /// </param>
        /// <param name="speed">speed int he range [0, 255], it tells visualizing speed of some events,
        /// such as scroll or presseyshift, but in most cases should be left at 0</param>
        /// <param name="PID">PID is which keyboard (by its PID) was the instigator of the event. when left
        /// at 0, the event is invalid and is discarded (refer to DPI event). though in newer events like
        /// easy shift it is not so, there are Zone checks done when adding peices of data to the canvas, aka
        /// for dpi event all valid keyboards wil be visualizing dpi, but for easy shift and mute (possibly all
        /// other events which will only happen on one device at a time) the responsible device will be visualizing
        /// them</param>
        /// <param name="eventColorRed">the red element of the color for the RGB event wil be visualizing</param>
        /// <param name="eventColorGreen">the green element of the color for the RGB event wil be visualizing</param>
        /// <param name="eventColorBlue">the blue element of the color for the RGB event wil be visualizing</param>
        void SendEvent(byte eventNum, int additionalInfo, byte speed, int PID, byte eventColorRed, byte eventColorGreen, byte eventColorBlue);

        /// <summary>
        /// SetSpeed method applies a speed parameter to the entire aimoeffect and its changes
        /// </summary>
        /// <param name="speed">speed int he range [0, 10]</param>
        void SetSpeed(byte speed);

        /// not yet used
        void SetBrightness(byte brightness);

        /// <summary>
        /// SetColorTheme method sets the sin colors used to build up the keyboard render
        /// </summary>
        /// <param name="pMinR">red element for min color</param>
        /// <param name="pMinG">greenelement for min color</param>
        /// <param name="pMinB">blue element for min color</param>
        /// <param name="pMaxR">red element for max color</param>
        /// <param name="pMaxG">greenelement for max color</param>
        /// <param name="pMaxB">blue element for max color</param>
        void SetColorTheme(byte pMinR, byte pMinG, byte pMinB, byte pMaxR, byte pMaxG, byte pMaxB);

        /// unused
        byte GetElement(int elementNumber);

        /// <summary>
        /// InitLedSettings method is called by SetLegSetting method during aimoeffect initialization,
        /// it adds new ledsetting at given pid (if ledsetting for it not already exists) with given size
        /// </summary>
        /// <param name="pid">pid to instantiate the ledsetting for/at</param>
        /// <param name="len">length of the ledsetting</param>
        void InitLedSettings(int pid, int len);

        /// <summary>
        /// GetLedSettings apiish command to get the ledsettings for first keyboard (first ledSettings'PID != 0)
        /// this is supposed to be called by client after construction to get ledsettings after events have occured
        /// and pixels are changed (aka renders are done). meaning after aimoeffect.stop has been called
        /// </summary>
        byte[] GetLedSettings { get; }
    }

    /// <summary>
    /// IEffect interface holds core methods needed for the Frame drawing
    /// </summary>
    interface IEffect
    {

        /// <summary>
        /// Speed defaults to 0 when not given.
        /// </summary>
        void MoveLightVivid(float speed = 0f);

        Color GetColorAtDistance(double distnace);

        /// <summary>
        /// maxSize is passed by the caller for each point.
        /// </summary>
        Color GetColorAtPoint(Point pt, Size maxSize);

        /// <summary>
        /// change is a signed step count.
        /// </summary>
        void MoveBy(int change);

        void NextColor();

        void CalculateBoundaries();
    }
}
