/*
 * Tests the Cffmpeg helpers against real ffmpeg and mplayer programs at fixed paths. xUnit makes a
 * new instance for each test, so each test gets its own temp folder, created in the constructor
 * and removed in Dispose. Make has ffmpeg generate each input from a lavfi source, and most file
 * names contain spaces. The tests cover the duration report, thumbnail writing and cleanup, the
 * frame flag, bit rate and the time conversions.
 */
using System;
using System.Diagnostics;
using System.IO;
using Audio_Splitter;
using Xunit;

namespace Audio_Splitter.Tests
{
    public class CffmpegTests : IDisposable
    {
        const string FFMPEGpath = "/usr/bin/ffmpeg";
        const string MPlayerpath = "/usr/bin/mplayer";
        /// <summary>
        /// The "N" format gives 32 hex digits, so concurrent runs get separate folders.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "splitter-" + Guid.NewGuid().ToString("N"));

        public CffmpegTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Deletes recursively, so generated media files go with the folder.
            Directory.Delete(folder, true);
        }

        /// <summary>Makes a file in the temp folder from an ffmpeg lavfi source.</summary>
        string Make(string name, string lavfi, string options)
        {
            string path = Path.Combine(folder, name);
            // Only the output path is quoted, so lavfi and options must not contain spaces, while
            // the file name may; -y overwrites and -v error keeps the output quiet.
            using (var p = Process.Start(new ProcessStartInfo(FFMPEGpath, "-v error -y -f lavfi -i " + lavfi + " " + options + " \"" + path + "\"") { UseShellExecute = false }))
                p.WaitForExit();
            // Fails here if generation failed, so later asserts test Cffmpeg and not the setup.
            Assert.True(File.Exists(path));
            return path;
        }

        [Fact]
        public void VideoInfoReportsDuration()
        {
            string wav = Make("sine a.wav", "sine=duration=5", "");
            Assert.Contains("Duration: 00:00:05.00", Cffmpeg.GetVideoInfoUsingFFMPEG(FFMPEGpath, wav));
        }

        [Fact]
        public void ThumbnailIsWrittenOrStaleOneRemoved()
        {
            string video = Make("clip a.avi", "testsrc=duration=2:size=64x48:rate=10", "");
            string image = Path.Combine(folder, "thumb a.png");
            Assert.True(Cffmpeg.GetVideoThumbnail(FFMPEGpath, video, image, 1));
            Assert.True(new FileInfo(image).Length > 0);

            // A missing input must return false and leave no image, so the thumbnail from the
            // previous call is gone.
            Assert.False(Cffmpeg.GetVideoThumbnail(FFMPEGpath, Path.Combine(folder, "missing.avi"), image, 1));
            Assert.False(File.Exists(image));
        }

        [Fact]
        public void FrameIsWrittenOnFirstRunOnly()
        {
            // A large noisy frame takes the converter well over 200 ms to write as an image.
            string video = Make("noise a.avi", "testsrc=duration=1:size=3000x3000:rate=1,noise=alls=100:allf=t", "");
            string skipped = Path.Combine(folder, "skipped.png");
            // With false, no image may appear here; this is checked after the slow true call below
            // has finished.
            Cffmpeg.GetFrameWithRespectToTime(FFMPEGpath, video, "00:00:00", skipped, false);

            string frame = Path.Combine(folder, "frame a.png");
            Cffmpeg.GetFrameWithRespectToTime(FFMPEGpath, video, "00:00:00", frame, true);
            Assert.True(File.Exists(frame));
            Assert.False(File.Exists(skipped));
        }

        [Fact]
        public void BitRateIsWholeAndEmptyWithoutVideo()
        {
            // 16 x 16 pixels of 8 bits at 25 frames a second: 16 * 16 * 8 * 25 = 51200 bits a second.
            string video = Make("grey a.avi", "color=gray:size=16x16:rate=25", "-t 1 -c:v rawvideo -pix_fmt gray");
            // Raw grey pixels make the rate exact, and the result is the bare number without a
            // unit.
            Assert.Equal("51200", Cffmpeg.GetBitRateInfoUsingMPlayer(MPlayerpath, video));

            string wav = Make("sine.wav", "sine=duration=1", "");
            // A file with no video stream gives an empty string, not zero.
            Assert.Equal("", Cffmpeg.GetBitRateInfoUsingMPlayer(MPlayerpath, wav));
        }

        [Fact]
        public void TimeFormatsCountTenthsOfASecond()
        {
            // 1234 tenths is 123.4 s, that is 2 min 3.4 s.
            Assert.Equal("00:02:03.400", Cffmpeg.GetTimeSpan(1234));
            // 1 min 5.70 s gives 65 whole seconds times ten, so the .70 adds nothing.
            Assert.Equal(650, Cffmpeg.GetValueInMilisec("00:01:05.70"));
        }
    }
}
