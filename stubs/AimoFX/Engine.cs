// Stand-in for the device engine library AimoFX, which can't be had here. It drives no device: it
// knows a small table of devices with their LED grids on the canvas, and renders each frame into
// an RGB byte buffer per current device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace AimoFX
{
    public enum DeviceType
    {
        Keyboard,
        Mouse,
        Headset
    }

    public static class Engine
    {
        /// <summary>
        /// LED n of a device sits at (Left + (n % Columns)·Spacing, Top + (n / Columns)·Spacing).
        /// </summary>
        private class Layout
        {
            public DeviceType Type;
            public int Left, Top, Columns, Rows, Spacing;

            public int Count { get { return Columns * Rows; } }
        }

        private static readonly Dictionary<int, Layout> table = new Dictionary<int, Layout>
        {
            { 0x307A, Keyboard() },
            { 0x3098, Keyboard() },
            { 0x311A, Keyboard() },
            { 0x3124, Keyboard() },
            { 0x2CF2, Keyboard() },
            { 0x2E27, new Layout { Type = DeviceType.Mouse, Left = 46, Top = 14, Columns = 1, Rows = 3, Spacing = 2 } },
            { 0x39D0, new Layout { Type = DeviceType.Headset, Left = 20, Top = 2, Columns = 2, Rows = 1, Spacing = 8 } },
        };

        private static readonly object renderLock = new object();
        private static Dictionary<int, byte[]> devices = new Dictionary<int, byte[]>();
        private static Size canvas;
        private static bool useOutput;

        public static void InitEngine(Size canvas, bool useOutput)
        {
            Engine.canvas = canvas;
            Engine.useOutput = useOutput;
        }

        public static void InitDevices(int[] pids, int unused, bool unusedFlag)
        {
            UpdateDevices(pids, unused, unusedFlag);
        }

        /// <summary>
        /// The listed ids that the table knows become the current devices, each with a cleared
        /// buffer of three bytes per LED.
        /// </summary>
        public static void UpdateDevices(int[] pids, int unused, bool unusedFlag)
        {
            lock (renderLock)
            {
                devices = pids.Where(table.ContainsKey).Distinct().ToDictionary(pid => pid, pid => new byte[table[pid].Count * 3]);
            }
        }

        /// <summary>
        /// (-1, -1) for an unknown device or an LED it doesn't have.
        /// </summary>
        public static Point GetLedPoint(int led, int pid)
        {
            Layout layout;
            if (!table.TryGetValue(pid, out layout) || led < 0 || led >= layout.Count)
                return new Point(-1, -1);
            return new Point(layout.Left + (led % layout.Columns) * layout.Spacing, layout.Top + (led / layout.Columns) * layout.Spacing);
        }

        /// <summary>
        /// The bounding rectangle of all LEDs of the listed devices; Rect(0, 0, 0, 0) when none is known.
        /// </summary>
        public static Rect GetRectOfActualFrame(string[] pids)
        {
            var corners = pids.Select(ToId).Where(table.ContainsKey)
                .SelectMany(pid => new[] { GetLedPoint(0, pid), GetLedPoint(table[pid].Count - 1, pid) }).ToList();
            if (corners.Count == 0)
                return new Rect(0, 0, 0, 0);
            return new Rect(new Point(corners.Min(p => p.X), corners.Min(p => p.Y)), new Point(corners.Max(p => p.X), corners.Max(p => p.Y)));
        }

        public static Size GetSizeOfActualFrame(string[] pids)
        {
            return GetRectOfActualFrame(pids).Size;
        }

        public static List<DeviceType> GetDeviceTypes(string[] pids)
        {
            return pids.Select(ToId).Where(table.ContainsKey).Select(pid => table[pid].Type).ToList();
        }

        /// <summary>
        /// Writes the colour under each LED of every current device, premultiplied by its alpha.
        /// </summary>
        public static void Render(Color[,] frame, bool unused)
        {
            lock (renderLock)
            {
                foreach (var device in devices)
                {
                    for (int led = 0; led < table[device.Key].Count; led++)
                    {
                        var pt = GetLedPoint(led, device.Key);
                        var c = frame[Within(pt.X, frame.GetLength(0)), Within(pt.Y, frame.GetLength(1))];
                        device.Value[led * 3] = (byte)Math.Round(c.R * c.A * 255);
                        device.Value[led * 3 + 1] = (byte)Math.Round(c.G * c.A * 255);
                        device.Value[led * 3 + 2] = (byte)Math.Round(c.B * c.A * 255);
                    }
                }
            }
        }

        public static byte[] GetLedData(string pid)
        {
            lock (renderLock)
            {
                byte[] data;
                if (!devices.TryGetValue(ToId(pid), out data))
                    throw new ArgumentException(string.Format("Device {0} is not initialised", pid));
                return data;
            }
        }

        /// <summary>
        /// Writes a text picture of the canvas: a letter per current device where its LEDs sit, '.'
        /// elsewhere, and a legend line per device.
        /// </summary>
        public static void PaintProjectors(string path)
        {
            var rows = Enumerable.Range(0, (int)canvas.Height).Select(y => Enumerable.Repeat('.', (int)canvas.Width).ToArray()).ToArray();
            var legend = new StringBuilder();
            char letter = 'A';
            lock (renderLock)
            {
                foreach (var pid in devices.Keys)
                {
                    for (int led = 0; led < table[pid].Count; led++)
                    {
                        var pt = GetLedPoint(led, pid);
                        rows[(int)pt.Y][(int)pt.X] = letter;
                    }
                    legend.AppendFormat("{0} {1:X4} {2}", letter++, pid, table[pid].Type).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, string.Join(Environment.NewLine, rows.Select(row => new string(row))) + Environment.NewLine + legend);
        }

        private static Layout Keyboard()
        {
            return new Layout { Type = DeviceType.Keyboard, Left = 2, Top = 8, Columns = 22, Rows = 6, Spacing = 2 };
        }

        private static int ToId(string pid)
        {
            return int.Parse(pid, NumberStyles.HexNumber);
        }

        private static int Within(double value, int length)
        {
            return Math.Max(0, Math.Min(length - 1, (int)Math.Round(value)));
        }
    }
}
