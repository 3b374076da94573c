using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MF_VideoRecording;
using Xunit;

namespace Visualizer.Tests
{
    // MF_VideoRecording.VideoGenerator driven as MainWindow drives it (record_init / slowMotion_record_init,
    // merge_images_record_addImage, recordPauseBtn_Click, merge_images_record_stop); the file is read back with
    // Debian's ffprobe / ffmpeg.
    public class VideoRecordingTests : IDisposable
    {
        /// <summary>
        /// Durations are in 100 ns units. FRAME_30 is 10,000,000 / 30 = 333,333, truncated.
        /// </summary>
        private const long HNS_PER_SECOND = 10000000L;
        private const long FRAME_30 = HNS_PER_SECOND / 30;

        /// <summary>
        /// These are in R, G, B order; picture writes them as B, G, R.
        /// </summary>
        private static readonly byte[] Red = { 220, 30, 40 };
        private static readonly byte[] Blue = { 30, 60, 220 };
        private static readonly byte[] Green = { 40, 200, 50 };
        private static readonly byte[] Yellow = { 230, 220, 40 };

        private readonly string folder = Path.Combine(Path.GetTempPath(), "VideoRecordingTests-" + Guid.NewGuid().ToString("N"));

        public VideoRecordingTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RecordingWritesAVideoFfprobeReadsWithTheFramesGiven()
        {
            string path = Path.Combine(folder, "record.mp4");
            VideoGenerator generator = startRecording(640, 480, 30, path);
            // top half red, bottom half blue; MainWindow flips the picture, so rows go bottom-up
            byte[] frame = picture(640, 480, Red, Blue);
            for (int i = 0; i < 15; i++)
            {
                // Fifteen frames of 1/30 s make 0.5 s of video.
                writeFrame(generator, frame, FRAME_30, false);
            }
            generator.FinalizeSinkWriter();
            // MainWindow hands the file on as soon as the stop returns: it must be complete by then
            string copy = Path.Combine(folder, "handedOn.avi");
            // The copy is taken straight after the stop, so an unfinished file shows up here.
            // ffprobe goes by content, not the .avi name.
            File.Copy(path, copy);

            // size, frames in the header, frames decoded
            Assert.Equal("640,480,15,15", run("ffprobe", "-v error -count_frames -select_streams v:0 -show_entries stream=width,height,nb_frames,nb_read_frames -of csv=p=0 \"" + copy + "\"").Trim());
            byte[] first = decodeFrames(copy, 640, 480)[0];
            // Decoded frames are top-down, so red at y=100 and blue at y=380 prove the bottom-up
            // input was read the right way up.
            assertColour(Red, first, 640, 320, 100);
            assertColour(Blue, first, 640, 320, 380);
        }

        [Fact]
        public void PausedTimeIsTakenOutOfTheTimeline()
        {
            string path = Path.Combine(folder, "paused.mp4");
            VideoGenerator generator = startRecording(32, 16, 30, path);
            long totalPauseTime = 0;
            for (int i = 0; i < 10; i++)
            {
                writeFrame(generator, picture(32, 16, Red, Red), FRAME_30, false);
            }

            // first pause, 5 s: a frame given meanwhile is not written; the next frame's duration
            // (measured from the last frame before the pause) loses the paused time
            generator.setPause(true, totalPauseTime);
            writeFrame(generator, picture(32, 16, Yellow, Yellow), FRAME_30, true);
            totalPauseTime += 5 * HNS_PER_SECOND;
            generator.setPause(false, totalPauseTime);
            // The duration is 5 s + 1/30 s = 50,333,333 units; only the 1/30 s should remain in
            // the timeline.
            writeFrame(generator, picture(32, 16, Blue, Blue), 5 * HNS_PER_SECOND + FRAME_30, false);
            for (int i = 0; i < 4; i++)
            {
                writeFrame(generator, picture(32, 16, Blue, Blue), FRAME_30, false);
            }

            // second pause, 2 s: only this pause is taken out, not the total paused time
            generator.setPause(true, totalPauseTime);
            totalPauseTime += 2 * HNS_PER_SECOND;
            generator.setPause(false, totalPauseTime);
            // totalPauseTime is now 7 s, but the duration passed is 2 s + 1/30 s.
            writeFrame(generator, picture(32, 16, Green, Green), 2 * HNS_PER_SECOND + FRAME_30, false);
            for (int i = 0; i < 4; i++)
            {
                writeFrame(generator, picture(32, 16, Green, Green), FRAME_30, false);
            }
            generator.FinalizeSinkWriter();

            List<byte[]> frames = decodeFrames(path, 32, 16);
            // The expected count is 10 red + 5 blue + 5 green. The yellow frame given during the
            // pause must be absent.
            Assert.Equal(20, frames.Count);
            for (int i = 0; i < frames.Count; i++)
            {
                // Each frame is sampled at its centre, (16, 8).
                assertColour(i < 10 ? Red : i < 15 ? Blue : Green, frames[i], 32, 16, 8);
            }
        }

        private static VideoGenerator startRecording(int width, int height, int frameRate, string path)
        {
            VideoGenerator generator = new VideoGenerator(width, height, frameRate, 2000);
            generator.isLive = false;
            generator.recordMsgDictionary = new Dictionary<VideoGenerator.image2videoSourceType, int>();
            generator.recordMsgDictionary.Add(VideoGenerator.image2videoSourceType.Camera, frameRate);
            generator.setAudioWork(false);
            generator.InitializSinkWriter_thread(path);
            return generator;
        }

        /// <summary>BGRA rows bottom-up, as MainWindow's flipped Pbgra32 recording frame.</summary>
        private static byte[] picture(int width, int height, byte[] top, byte[] bottom)
        {
            byte[] pixels = new byte[width * height * 4];
            for (int row = 0; row < height; row++)
            {
                // Buffer row 0 is the bottom of the picture. For height 16, buffer rows 8 to 15
                // form the top half.
                byte[] rgb = height - 1 - row < height / 2 ? top : bottom;
                for (int x = 0; x < width; x++)
                {
                    int at = (row * width + x) * 4;
                    pixels[at] = rgb[2];
                    pixels[at + 1] = rgb[1];
                    pixels[at + 2] = rgb[0];
                    pixels[at + 3] = 255;
                }
            }
            return pixels;
        }

        private static void writeFrame(VideoGenerator generator, byte[] pixels, long duration, bool mustWrite)
        {
            // The buffer is pinned so its address stays fixed during the native call. It is freed
            // even if WriteFrame throws.
            GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                generator.WriteFrame(handle.AddrOfPinnedObject(), duration, mustWrite);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>Every frame of the video as RGB24, top-down.</summary>
        private static List<byte[]> decodeFrames(string path, int width, int height)
        {
            byte[] raw = runBinary("ffmpeg", "-v error -i \"" + path + "\" -f rawvideo -pix_fmt rgb24 -");
            int size = width * height * 3;
            // Output must be whole frames; for 32x16, that is 1536 bytes each.
            Assert.Equal(0, raw.Length % size);
            List<byte[]> frames = new List<byte[]>();
            for (int at = 0; at < raw.Length; at += size)
            {
                frames.Add(raw.Skip(at).Take(size).ToArray());
            }
            return frames;
        }

        private static void assertColour(byte[] expected, byte[] rgbFrame, int width, int x, int y)
        {
            int at = (y * width + x) * 3;
            for (int c = 0; c < 3; c++)
            {
                // The ±16 margin absorbs colour conversion and compression error.
                Assert.InRange(rgbFrame[at + c], expected[c] - 16, expected[c] + 16);
            }
        }

        private static string run(string program, string arguments)
        {
            return System.Text.Encoding.UTF8.GetString(runBinary(program, arguments));
        }

        private static byte[] runBinary(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                // Stderr and stdout are drained at the same time, so a full pipe cannot block the
                // process before it exits.
                var error = process.StandardError.ReadToEndAsync();
                MemoryStream output = new MemoryStream();
                var copy = process.StandardOutput.BaseStream.CopyToAsync(output);
                Assert.True(process.WaitForExit(30000), program + " did not finish");
                // Exit can come before the last output is copied, so the copy is awaited too.
                copy.Wait(30000);
                Assert.True(process.ExitCode == 0, program + ": " + error.Result);
                return output.ToArray();
            }
        }
    }
}
