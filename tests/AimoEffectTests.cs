/*
 * Drives the effect through its public calls and reads its private state by reflection. Each test
 * builds an effect with NewEffect, feeds it device lists, events, speed, colour or brightness, and
 * then checks LED bytes, lights or event objects. Tests that call Start let the render loop run
 * for a fixed sleep before Stop. They then call InitLedSettings to load one device's LED bytes
 * into GetLedSettings before asserting on them.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using AimoEffect.Events;
using AimoFX;
using Xunit;

// The engine and the logger are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AimoEffect.Tests
{
    public class AimoEffectTests
    {
        /// <summary>
        /// Builds an effect already initialised for the given device ids, so each test starts from
        /// the same setup.
        /// </summary>
        internal static AimoEffect NewEffect(params int[] pids)
        {
            var effect = new AimoEffect();
            effect.Init(pids, false);
            return effect;
        }

        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null, so the
        /// call throws a NullReferenceException instead of failing an assertion.
        /// </summary>
        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void HarnessSequenceRendersColourIntoTheLedData()
        {
            var effect = NewEffect(12440, 14800, 11815);
            // Rendering must still put colour into 12440's LED data after the device list changes
            // and a click names 12570, which is in neither list.
            effect.UpdatePIDs(new[] { 12580, 12440 });
            effect.Start();
            effect.SendEvent(6, 100, 0, 12570, 0, 0, 0);
            // One second gives the render loop time to write frames before Stop.
            Thread.Sleep(1000);
            effect.Stop();

            // GetLedSettings only holds a device's bytes after InitLedSettings has loaded them for
            // that device.
            effect.InitLedSettings(12440, 0);
            Assert.Contains(effect.GetLedSettings, b => b != 0);

            // Past its radius of 15 a light shows its border colour, however far the point.
            var light = Field<Light[]>(Field<LightContainer>(effect, "light"), "lights")[0];
            var edge = light.GetColorAtDistance(15);
            var far = light.GetColorAtDistance(54);
            Assert.Equal(new[] { edge.R, edge.G, edge.B }, new[] { far.R, far.G, far.B });
        }

        [Fact]
        public void UpdatePIDsTakesTheNewDevicesForLightsEventsAndLedData()
        {
            var effect = NewEffect(12440, 14800, 11815);
            // Three devices give five lights, while the single device 12580 gives one, so the
            // light count follows the devices passed in.
            Assert.Equal(5, Field<LightContainer>(effect, "light").NumberOfLights);
            effect.InitLedSettings(14800, 0);
            var headsetData = effect.GetLedSettings;

            effect.UpdatePIDs(new[] { 12580 });

            Assert.Equal(1, Field<LightContainer>(effect, "light").NumberOfLights);
            // The frame and the dpi middle point are recomputed for the new device: the frame (2,
            // 8, 42, 10) has its middle at (2 + 42 / 2, 8 + 10 / 2) = (23, 13).
            Assert.Equal(new Rect(2, 8, 42, 10), effect.actualFrameRect);
            Assert.Equal(new Point(23, 13), Field<Point>(Field<DpiEvent>(effect, "dpiEvent"), "_MIDDLE_POINT"));
            effect.InitLedSettings(14800, 0);
            // The same buffer object comes back for 14800 even though it is no longer in the
            // device list.
            Assert.Same(headsetData, effect.GetLedSettings);
        }

        [Fact]
        public void SetSpeedSetsTheSpeedTheLightsMoveAt()
        {
            // Each run measures how far the first light moved in one second. Tenfold speed must
            // cover more than five times the distance, which leaves room for timing jitter.
            Assert.True(DistanceMovedAt(10) > 5 * DistanceMovedAt(1));
        }

        private static double DistanceMovedAt(byte speed)
        {
            var effect = NewEffect(12580);
            var light = Field<Light[]>(Field<LightContainer>(effect, "light"), "lights")[0];
            // Point is a struct, so start keeps a copy of the position from before rendering
            // begins.
            var start = Field<Point>(light, "currentPosition");
            effect.SetSpeed(speed);
            effect.Start();
            Thread.Sleep(1000);
            effect.Stop();
            return start.DistanceTo(Field<Point>(light, "currentPosition"));
        }

        [Fact]
        public void SetColorThemeKeepsMinAndMax()
        {
            var effect = NewEffect(12440);

            // Byte channels are divided by 255 and alpha comes out as 1: 51 becomes 0.2 and 102
            // becomes 0.4.
            effect.SetColorTheme(255, 0, 51, 0, 102, 255);
            Assert.Equal(new[] { 1f, 0f, 0.2f, 1f }, new[] { effect.CMin.R, effect.CMin.G, effect.CMin.B, effect.CMin.A });
            Assert.Equal(new[] { 0f, 0.4f, 1f, 1f }, new[] { effect.CMax.R, effect.CMax.G, effect.CMax.B, effect.CMax.A });

            // The order is minimum red, green, blue, then maximum red, green, blue. So 255 in
            // second place gives CMin.G 1, and 51 in fourth place gives CMax.R 0.2.
            effect.SetColorTheme(0, 255, 0, 51, 0, 0, 0.3f);
            Assert.Equal(1f, effect.CMin.G);
            Assert.Equal(0.2f, effect.CMax.R);
        }

        [Fact]
        public void ResetSetsTheLightsUpAnewAndKeepsRendering()
        {
            var effect = NewEffect(12440);
            var lights = Field<LightContainer>(effect, "light");
            effect.Start();
            Thread.Sleep(300);

            effect.Reset();
            // Reset replaces the light container with a new object rather than changing the old
            // one.
            Assert.NotSame(lights, Field<LightContainer>(effect, "light"));
            // Fresh, all-zero LED buffers: whatever colour they hold afterwards was rendered after the reset.
            Engine.UpdateDevices(new[] { 12440 }, 2, true);
            Thread.Sleep(600);
            effect.Stop();

            effect.InitLedSettings(12440, 0);
            Assert.Contains(effect.GetLedSettings, b => b != 0);
        }

        [Fact]
        public void MuteShowsARedRingUntilUnmuted()
        {
            var effect = NewEffect(12440);
            // The array is read once, and later reads still see the effect's changes because the
            // reference is shared.
            var playing = Field<bool[]>(effect, "playing");
            effect.Start();

            // Event type 0 with value 1 mutes and with value 0 unmutes, as the red LED and the
            // later check on playing[0] show.
            effect.SendEvent(0, 1, 0, 12440, 0, 0, 0);
            Thread.Sleep(800);
            // LED 54 sits at (22, 12), next to the middle of the frame; the lights alone never pass half brightness.
            effect.InitLedSettings(12440, 0);
            var led = effect.GetLedSettings;
            // The test reads each LED as three bytes, red, green, blue, so LED 54 starts at byte
            // 162. Red above 200 with green and blue below 30 means the ring is drawn over the
            // lights.
            Assert.True(led[54 * 3] > 200 && led[54 * 3 + 1] < 30 && led[54 * 3 + 2] < 30);

            effect.SendEvent(0, 0, 0, 12440, 0, 0, 0);
            // Waits up to 200 × 50 ms = 10 s for the effect to clear playing[0] after the unmute,
            // and stops waiting as soon as it does.
            for (int i = 0; i < 200 && playing[0]; i++)
                Thread.Sleep(50);
            effect.Stop();
            Assert.False(playing[0]);
        }

        [Fact]
        public void EventWithoutACaseChangesNothing()
        {
            var effect = NewEffect(12440);

            // Event type 4 reaches no case, so no playing flag is set even with nonzero arguments.
            effect.SendEvent(4, 1, 1, 12440, 1, 2, 3);

            Assert.DoesNotContain(true, Field<bool[]>(effect, "playing"));
        }

        [Fact]
        public void LowerBrightnessDarkensTheLightsAndZeroIsTakenAsOne()
        {
            var effect = NewEffect(12440);
            var lights = Field<LightContainer>(effect, "light");
            var before = lights.GetColorAtDistance(0);

            // At brightness 64 the largest channel at the centre must fall below its value at the
            // starting brightness.
            effect.SetBrightness(64);
            var after = lights.GetColorAtDistance(0);
            Assert.True(Math.Max(after.R, Math.Max(after.G, after.B)) < Math.Max(before.R, Math.Max(before.G, before.B)));

            effect.SetBrightness(0);
            // Brightness reads back as the setting over 512, so zero, taken as one, gives 1 / 512.
            Assert.Equal(1 / 512f, effect.Brightness);
        }

        [Fact]
        public void GetElementGivesTheByteOrTheLowBitsOfTheLength()
        {
            var effect = new AimoEffect();
            // There is no Init here: the buffer is assigned directly, so GetElement is tested on
            // its own.
            effect.GetLedSettings = new byte[300];
            effect.GetLedSettings[5] = 42;

            Assert.Equal(42, effect.GetElement(5));
            // Out of range in either direction, the result is the length's low byte: 300 is 0x12C,
            // whose low byte 0x2C is 44.
            Assert.Equal(44, effect.GetElement(300));
            Assert.Equal(44, effect.GetElement(-1));
        }
    }
}
