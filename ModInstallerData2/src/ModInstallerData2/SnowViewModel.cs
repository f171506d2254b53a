/*
 * Animates snow into Bitmap, a WriteableBitmap fixed at the window's size when constructed. The
 * constructor scatters the flakes, makes the Image visible and starts a 40 ms DispatcherTimer. On
 * each tick, Step clears a private pixel buffer, moves and wraps the flakes, and paints them as
 * 2×2 white squares. It then paints each Line through Fill and copies the whole buffer into
 * Bitmap. The Image's Source is not set here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ModInstallerData2
{
    /// <summary>
    /// Falling snow over the window: flakes drawn on a bitmap the size of the window, moved by a timer,
    /// with Lines (at fractions of the window, W×H pixels) drawn on top.
    /// </summary>
    public class SnowViewModel
    {
        public class Line
        {
            public double X { get; set; }
            public double Y { get; set; }
            public int W { get; set; }
            public int H { get; set; }
            public Color Color { get; set; }
        }

        private class Flake
        {
            public double X;
            public double Y;
            public double Speed;
            public double Drift;
        }

        private readonly Random random = new Random();
        private readonly List<Flake> flakes = new List<Flake>();
        private readonly int width;
        private readonly int height;
        private readonly int[] pixels;

        public WriteableBitmap Bitmap { get; }

        public List<Line> Lines { get; } = new List<Line>();

        public SnowViewModel(Window window, Image image, int count)
        {
            // The size is read once, so a later resize is not followed. A window not yet laid out
            // (ActualWidth 0) still gets a 1×1 buffer.
            width = Math.Max(1, (int)window.ActualWidth);
            height = Math.Max(1, (int)window.ActualHeight);
            pixels = new int[width * height];
            Bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            for (int i = 0; i < count; i++)
            {
                // Speed falls between 0.5 and 2 pixels a tick and Drift between -0.5 and 0.5, so
                // flakes fall at different rates and lean either way.
                flakes.Add(new Flake { X = random.NextDouble() * width, Y = random.NextDouble() * height, Speed = 0.5 + random.NextDouble() * 1.5, Drift = random.NextDouble() - 0.5 });
            }
            image.Visibility = Visibility.Visible;

            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(40) };
            timer.Tick += (s, e) => Step();
            timer.Start();
        }

        private void Step()
        {
            Array.Clear(pixels);
            foreach (Flake flake in flakes)
            {
                flake.Y += flake.Speed;
                flake.X += flake.Drift;
                // Only the bottom edge wraps. A flake drifting off a side stays out of view,
                // clipped by Fill, until it reaches the bottom and gets a fresh X.
                if (flake.Y >= height)
                {
                    flake.Y = 0;
                    flake.X = random.NextDouble() * width;
                }
                Fill((int)flake.X, (int)flake.Y, 2, 2, Colors.White);
            }
            foreach (Line line in Lines)
            {
                // Line positions are fractions of the buffer: X 0.25 on an 800-pixel-wide buffer
                // starts the rectangle at column 200.
                Fill((int)(line.X * width), (int)(line.Y * height), line.W, line.H, line.Color);
            }
            Bitmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);
        }

        private void Fill(int x, int y, int w, int h, Color color)
        {
            // Packs the channels as A, R, G, B from high bits to low. Stored as a little-endian
            // int, this gives the B, G, R, A byte order that Bgra32 expects.
            int argb = (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
            // The loop bounds clip the rectangle to the buffer, so a flake at x = width-1 fills
            // one column, not two.
            for (int row = Math.Max(0, y); row < Math.Min(height, y + h); row++)
            {
                for (int col = Math.Max(0, x); col < Math.Min(width, x + w); col++)
                {
                    pixels[row * width + col] = argb;
                }
            }
        }
    }
}
