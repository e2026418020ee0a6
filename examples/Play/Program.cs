/*
 * checks for exactly one argument, then plays that file once under the alias "alarm" at volume
 * 500, pauses it, toggles the pause off again, raises the volume and polls until playback ends on
 * its own before closing the device.
 */
using System;
using System.Threading;

namespace tomatoTimer
{
    /// <summary>
    /// play a sound file once through Media, printing each step
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: dotnet run --project examples/Play -- <sound file>");
                return;
            }

            Media media = new Media("alarm");
            media.Play(args[0], 500, false);
            bool playing = media.IsPlaying();
            Console.WriteLine("playing at volume 500: " + playing);
            if (!playing)
            {
                Console.WriteLine("could not play " + args[0]);
                return;
            }

            media.Pause();
            Console.WriteLine("paused: " + media.IsPaused());
            //a second Pause continues playing
            media.Pause();
            Console.WriteLine("volume set to 800: " + media.SetVolume(800));

            // Play returns while the sound is still going, so this loop waits, checking every 100
            // ms, until the single play reaches the end.
            while (media.IsPlaying())
                Thread.Sleep(100);
            Console.WriteLine("stopped at the end: " + media.IsStopped());
            media.Stop();
        }
    }
}
