/*
 * Tests each event object on its own. It pulls the event out of an effect with Field and calls
 * Tick and GetColorAtPoint directly, so no render loop runs. Tick returns false while an animation
 * is still going and true once it ends, and the loops wait for that with a bound on tries. The
 * click, easy shift and timer checks depend on elapsed time through sleeps. The last tests cover
 * scroll movement of lights and the wrapping timer helper.
 */
using System.Threading;
using System.Windows;
using AimoEffect.Events;
using AimoFX;
using Xunit;
using static AimoEffect.Tests.AimoEffectTests;

namespace AimoEffect.Tests
{
    public class EventTests
    {
        /// <summary>
        /// Base colour passed to GetColorAtPoint, so any green seen on top of it comes from the
        /// event.
        /// </summary>
        private static readonly AimoFX.Color Blue = new AimoFX.Color(0f, 0f, 1f, 1f);

        [Fact]
        public void ClickColoursNearItsLedAndShrinksAwayOnceClicksStop()
        {
            var effect = NewEffect(12440);
            var click = Field<ClickImpulseEventBouncy>(effect, "clickImpulseEvent");
            // GetLedPoint gives the position of LED 100 on 12440's frame, and the colour check is
            // made two units to its right.
            var led = Engine.GetLedPoint(100, 12440);
            // Clicks sent in a row keep the animation going, so Tick returns false after each one.
            for (int i = 0; i < 10; i++)
            {
                effect.SendEvent(6, 100, 0, 12440, 0, 0, 0);
                Assert.False(click.Tick());
            }

            // The seed red turns into its complement, cyan, over the blue base.
            var near = click.GetColorAtPoint(new Point(led.X + 2, led.Y), Blue, new AimoFX.Color(1f, 0f, 0f, 1f));
            Assert.True(near.G > 0.3f);

            // After 450 ms without clicks, up to 100 ticks must bring the animation to its end.
            Thread.Sleep(450);
            bool done = false;
            for (int i = 0; i < 100 && !done; i++)
                done = click.Tick();
            Assert.True(done);

            // The workaround for 12410 counts its LEDs from one.
            var workaround = NewEffect(12410);
            // Value 5 on this device puts its ring at the point of LED index 4.
            workaround.SendEvent(6, 5, 0, 12410, 0, 0, 0);
            var rings = Field<RingList>(Field<ClickImpulseEventBouncy>(workaround, "clickImpulseEvent"), "rings");
            Assert.True(rings.ContainsByPosition(Engine.GetLedPoint(4, 12410)));
        }

        [Fact]
        public void DpiUpRingGrowsFromTheMiddleAndDownRingShrinksFromTheLargest()
        {
            // The keyboard's frame is (2, 8) to (44, 18): middle (23, 13), largest ring 42.
            var effect = NewEffect(12440);
            var dpi = Field<DpiEvent>(effect, "dpiEvent");
            // Event type 1 with value 1 grows a ring, and the last three arguments give its
            // colour, here green (0, 255, 0).
            effect.SendEvent(1, 1, 0, 0, 0, 255, 0);
            // Outside every ring the base colour stays, even in the far corner.
            Assert.Equal(0f, dpi.GetColorAtPoint(new Point(47, 26), Blue).G);
            for (int i = 0; i < 6; i++)
                dpi.Tick();

            // A ring of size 13 is at full colour 6 inside its edge, and not yet at 13 from the middle.
            var inside = dpi.GetColorAtPoint(new Point(30, 13), Blue);
            // (30, 13) is 30 − 23 = 7 from the middle, and (36, 13) is 36 − 23 = 13, right at the
            // ring's edge.
            Assert.Equal(new[] { 0f, 1f, 0f }, new[] { inside.R, inside.G, inside.B });
            Assert.True(dpi.GetColorAtPoint(new Point(36, 13), Blue).G < 0.1f);
            // Three more ticks push the ring past 13 from the middle, so (36, 13) turns almost
            // fully green.
            for (int i = 0; i < 3; i++)
                dpi.Tick();
            Assert.True(dpi.GetColorAtPoint(new Point(36, 13), Blue).G > 0.9f);

            bool done = false;
            for (int i = 0; i < 30 && !done; i++)
                done = dpi.Tick();
            Assert.True(done);

            // Value 0 with red (255, 0, 0) starts at the largest ring, 42, so (59, 13), 36 right
            // of the middle, is already full red.
            effect.SendEvent(1, 0, 0, 0, 255, 0, 0);
            Assert.Equal(1f, dpi.GetColorAtPoint(new Point(59, 13), Blue).R);
            done = false;
            for (int i = 0; i < 30 && !done; i++)
                done = dpi.Tick();
            Assert.True(done);
        }

        [Fact]
        public void EasyShiftGrowsACircleAtTheLedAndShrinksItAtSpeedZero()
        {
            var effect = NewEffect(12440);
            var shift = Field<EasyShiftEventBouncy>(effect, "easyShiftEvent");
            var led = Engine.GetLedPoint(100, 12440);
            var black = new AimoFX.Color(0, 0, 0, 255);

            // Event type 8 with third argument 1 starts the circle at LED 100, and with third
            // argument 0 ends it.
            effect.SendEvent(8, 100, 1, 12440, 0, 0, 0);
            shift.Tick();
            // Right after the first tick the LED shows no green. Only after 600 ms does it pass
            // half, so the circle grows over time.
            Assert.Equal(0f, shift.GetColorAtPoint(led, black).G);
            Thread.Sleep(600);
            Assert.False(shift.Tick());
            Assert.True(shift.GetColorAtPoint(led, black).G > 0.5f);

            effect.SendEvent(8, 100, 0, 12440, 0, 0, 0);
            bool done = false;
            // Polls every 50 ms for up to 5 s until the circle has shrunk away.
            for (int i = 0; i < 100 && !done; i++)
            {
                Thread.Sleep(50);
                done = shift.Tick();
            }
            Assert.True(done);

            // The plain easy shift ring retreats 50 ms after its call, however often it ticks.
            var plain = new EasyShiftEvent(new[] { "3098" });
            plain.Call(100, 12440);
            done = false;
            for (int i = 0; i < 100 && !done; i++)
            {
                Thread.Sleep(10);
                done = plain.Tick();
            }
            Assert.True(done);
        }

        [Fact]
        public void ScrollMovesTheLightsByTheRemainderOfTheChange()
        {
            var effect = NewEffect(12580);
            var light = Field<Light[]>(Field<LightContainer>(effect, "light"), "lights")[0];
            var position = typeof(Light).GetField("currentPosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // The position is set by reflection so each move can be checked from the known point
            // (10, 10).
            position.SetValue(light, new Point(10, 10));

            // Each move starts where the last one ended: 4 shifts the light one down to (10, 11),
            // then −5 shifts it one left to (9, 11).
            effect.SendEvent(9, 4, 0, 12580, 0, 0, 0);
            Assert.Equal(new Point(10, 11), position.GetValue(light));
            effect.SendEvent(9, -5, 0, 12580, 0, 0, 0);
            Assert.Equal(new Point(9, 11), position.GetValue(light));

            // 15 degrees about (34, 8), the pivot taken from the LEDs of 12410.
            effect.SendEvent(9, 3, 0, 12580, 0, 0, 0);
            var rotated = (Point)position.GetValue(light);
            // Compared to three decimals, since a rotation by 15 degrees gives non-integer
            // coordinates.
            Assert.Equal(9.075, rotated.X, 3);
            Assert.Equal(4.427, rotated.Y, 3);

            // Odd changes move the scroll offset vertically, in the change's direction.
            var scroll = new ScrollEvent(new Size(48, 27));
            scroll.SendScroll(-1);
            // From (0, 0) the offset moves to (0, −1), one up for the negative change.
            Assert.Equal(new Point(0, -1), scroll.GetNewPoint(new Point(0, 0)));
        }

        [Fact]
        public void TimerCountsAcrossTheWrapAndRestartsOnItsFirstCall()
        {
            // Without a wrap the difference is plain subtraction: 15 − 10 = 5.
            Assert.Equal(5, Helper.Timer.SafeDifference(15, 10));
            // Across the wrap, from int.MaxValue − 5 to int.MinValue + 3, there are 5 steps up to
            // int.MaxValue, 1 to wrap and 3 more, 9 in all.
            Assert.Equal(9, Helper.Timer.SafeDifference(int.MinValue + 3, int.MaxValue - 5));

            var timer = new Helper.Timer();
            Thread.Sleep(300);
            // The first Delta reads 0 even after 300 ms because it restarts the timer, and the
            // next one sees only the time since that call.
            Assert.Equal(0, timer.Delta);
            Assert.True(timer.Delta < 300);
        }
    }
}
