/*
 * Runs the effect from a console for manual testing: it initializes the effect for a device set,
 * paints projectors from a file, switches the device set, waits two seconds and starts it. The
 * loop then polls keys: Escape stops the effect, the left arrow sends one event and U switches to
 * a single device.
 */
using System;
using AimoEffect;
using AimoFX;

namespace AimoEffect
{
    class Program
    {
        static void Main(string[] args)
        {
            var pids = new[] { 12440, 14800, 11815 };
            var effect = new AimoEffect();
            effect.Init(pids, true);
            AimoFX.Engine.PaintProjectors(@"D:/projector_with_headset.txt");
            
            effect.UpdatePIDs(new int[] { 12580, 12440 });
            System.Threading.Thread.Sleep(2000);
            effect.Start();
            while (true)
            {
                if (Console.KeyAvailable)
                {
                    var key = Console.ReadKey();
                    if (key.Key == ConsoleKey.Escape)
                    {
                        break;
                    }
                    else if (key.Key == ConsoleKey.LeftArrow)
                    {
                        effect.SendEvent(6, 100, 0, 12570, 0, 0, 0);
                    }
                    else if (key.Key == ConsoleKey.U)
                    {
                        effect.UpdatePIDs(new int[] { 12580 });
                    }
                }
                // The 1 ms sleep keeps the polling loop from spinning a core.
                System.Threading.Thread.Sleep(1);
            }
            Console.WriteLine("stopped");
            effect.Stop();
        }
    }
}
