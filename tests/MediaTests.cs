/*
 * builds one half-second silent wave file shared by every test, then checks Media against it: Play
 * on good and missing files, Pause as a toggle, Resume, Stop closing the device, single against
 * repeated play, volume limits, separate aliases and error text lookup.
 */
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace tomatoTimer
{
    public class MediaTests
    {
        /// <summary>
        /// the static initialiser writes the file once, before the first test reads this path.
        /// </summary>
        private static readonly string wavFile = WriteWave();

        /// <summary>
        /// write half a second of silence (16-bit mono PCM at 8000 samples a second) to a temp file
        /// </summary>
        private static string WriteWave()
        {
            // a fixed name in the temp folder, so File.Create overwrites the file left by an
            // earlier run.
            string path = Path.Combine(Path.GetTempPath(), "MediaTests.wav");
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // the RIFF size counts every byte after this field: 4 for WAVE, 24 for the fmt
                // chunk, 8 for the data header, giving 36, plus the 8000 sample bytes.
                writer.Write(36 + 8000);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);    //PCM
                writer.Write((short)1);    //channels
                writer.Write(8000);        //samples a second
                // 8000 samples × 1 channel × 2 bytes = 16000 bytes a second, so the 8000 data
                // bytes below last half a second.
                writer.Write(16000);       //bytes a second
                writer.Write((short)2);    //bytes a sample
                writer.Write((short)16);   //bits a sample
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(8000);
                // all-zero 16-bit samples are silence.
                writer.Write(new byte[8000]);
            }
            return path;
        }

        [Fact]
        public void PlayStartsPlayingAndAMissingFileDoesNot()
        {
            Media media = new Media("play");
            media.Play(wavFile, 500, false);
            Assert.True(media.IsPlaying());
            Assert.False(media.IsPaused());
            Assert.False(media.IsStopped());
            media.Stop();

            Media missing = new Media("missing");
            // a file that doesn't exist is expected to leave the player not playing, with no
            // exception.
            missing.Play(Path.Combine(Path.GetTempPath(), "MediaTests-missing.wav"), 500, false);
            Assert.False(missing.IsPlaying());
        }

        [Fact]
        public void PauseToggles()
        {
            Media media = new Media("pause");
            // repeat is on so the half-second file keeps playing and cannot reach its end while
            // the modes are checked.
            media.Play(wavFile, 500, true);
            media.Pause();
            Assert.True(media.IsPaused());
            Assert.True(media.Paused);
            media.Pause();
            Assert.True(media.IsPlaying());
            Assert.False(media.Paused);
            // a new Play while paused starts afresh, so the next Pause pauses it
            media.Pause();
            media.Play(wavFile, 500, true);
            media.Pause();
            Assert.True(media.IsPaused());
            media.Stop();

            Media idle = new Media("idle");
            // Pause on a Media that never played is expected to leave Paused false.
            idle.Pause();
            Assert.False(idle.Paused);
        }

        [Fact]
        public void ResumeContinuesAPause()
        {
            Media media = new Media("resume");
            media.Play(wavFile, 500, true);
            media.Pause();
            media.Resume();
            Assert.True(media.IsPlaying());
            media.Pause();
            Assert.True(media.IsPaused());
            media.Stop();
        }

        [Fact]
        public void StopFreesTheDevice()
        {
            Media media = new Media("stop");
            media.Play(wavFile, 500, true);
            media.Pause();
            media.Stop();
            Assert.False(media.IsPlaying());
            Assert.False(media.Paused);
            // a closed device reports no mode at all, not even stopped
            Assert.False(media.IsStopped());
        }

        [Fact]
        public void PlayWithoutRepeatStopsAtTheEnd()
        {
            Media once = new Media("once");
            Media repeat = new Media("repeat");
            once.Play(wavFile, 500, false);
            repeat.Play(wavFile, 500, true);
            // 800 ms is past the half-second length, so the single play has ended while the
            // repeating one is still going.
            Thread.Sleep(800);
            Assert.True(once.IsStopped());
            Assert.True(repeat.IsPlaying());
            once.Stop();
            repeat.Stop();
        }

        [Fact]
        public void SetVolumeTakesZeroToThousandWhileOpen()
        {
            Media media = new Media("volume");
            media.Play(wavFile, 500, true);
            Assert.True(media.SetVolume(1000));
            // 1500 lies above the 0 to 1000 range and is refused; once Stop has run, even a value
            // in range is refused.
            Assert.False(media.SetVolume(1500));
            media.Stop();
            Assert.False(media.SetVolume(500));
        }

        [Fact]
        public void PlayersWithOtherNamesStayApart()
        {
            Media first = new Media("first");
            Media second = new Media("second");
            first.Play(wavFile, 500, true);
            second.Play(wavFile, 500, true);
            first.Stop();
            Assert.True(second.IsPlaying());
            second.Stop();
        }

        [Fact]
        public void ErrorStringGivesText()
        {
            // 263: no device is open under the alias, as for a Media that was never played
            StringBuilder text = new StringBuilder(128);
            // 128 is the capacity handed to the call, matching the builder; a nonzero return means
            // the text was found and written.
            Assert.NotEqual(0, Media.mciGetErrorString(263, text, 128));
            Assert.NotEmpty(text.ToString());
        }
    }
}
