using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using SkiaSharp;
using Xunit;

namespace Tests
{
    /// <summary>What a test does as the person holding the phone: waits, reads the console, makes a photo.</summary>
    static class Device
    {
        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds) Thread.Sleep(20);
            Assert.True(condition());
        }

        /// <summary>Runs the action and returns what it printed, after the UI thread has done its queued work.</summary>
        public static string Output(Action action)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
                var done = new ManualResetEventSlim();
                Deployment.Current.Dispatcher.BeginInvoke(() => done.Set());
                done.Wait();
            }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        public static byte[] Png(int width, int height)
        {
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(SKColors.Teal);
                return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }
        }
    }
}
