using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MediaFoundation;
using MediaFoundation.Misc;
using MediaFoundation.ReadWrite;

namespace MF_VideoRecording
{
    /// <summary>
    /// Writes the frames MainWindow gives it into a video file through a Media Foundation sink writer.
    /// Frames: width x height RGB32, rows bottom-up; each with its duration in 100-ns units.
    /// </summary>
    public class VideoGenerator
    {
        public enum image2videoSourceType
        {
            Camera
        }

        private const int MF_VERSION = 0x00020070;
        private const long MAX_PENDING_BYTES = 256L * 1024 * 1024;
        /// <summary>
        /// One frame period is HNS_PER_SECOND / fps, for example 333,333 at 30 fps.
        /// </summary>
        private const long HNS_PER_SECOND = 10000000L;

        public bool isLive = false;
        public Dictionary<image2videoSourceType, int> recordMsgDictionary = new Dictionary<image2videoSourceType, int>();

        private readonly int videoWidth;
        private readonly int videoHeight;
        private readonly int videoFps;
        private readonly int videoBitrate;
        private bool audioWork = true;

        /// <summary>
        /// Guards the queue's adding side, the timing fields and the pause state. WriteFrame,
        /// setPause and the CompleteAdding call all take it.
        /// </summary>
        private readonly object frameLock = new object();
        private BlockingCollection<IMFSample> frameQueue;
        private Thread sinkWriterThread;
        /// <summary>
        /// Set on the writer thread and read by WriteFrame on the caller's thread.
        /// </summary>
        private volatile bool sinkWriterFailed;
        /// <summary>
        /// Start time of the next queued sample, equal to the sum of the durations queued so far.
        /// </summary>
        private long sampleTime;
        /// <summary>
        /// Durations of frames left out while the writer is behind, added to the next frame that is
        /// queued so the total length is kept.
        /// </summary>
        private long carriedDuration;
        private bool isPause;
        private bool isResumed;
        private long lastTotalPauseTime;
        /// <summary>
        /// Paused time not yet subtracted from a frame.
        /// </summary>
        private long pauseToSkip;

        /// <param name="bitrate">kbit/s</param>
        public VideoGenerator(int width, int height, int fps, int bitrate)
        {
            videoWidth = width;
            videoHeight = height;
            videoFps = fps;
            videoBitrate = bitrate;
        }

        /// <summary>
        /// The microphones to choose from; the first entry is "no microphone".
        /// </summary>
        public static List<AudioDevice> GetUpdatedAudioList()
        {
            List<AudioDevice> audioList = new List<AudioDevice>();
            // Entry 0 is always the "None" choice, even when enumeration fails.
            audioList.Add(new AudioDevice("None", "None"));

            IMFAttributes attributes = null;
            IMFActivate[] devices = null;
            int count = 0;
            // This call has its own MFShutdown in finally, so the list can be read whether or not
            // a recording is running.
            MFExtern.MFStartup(MF_VERSION, MFStartup.Lite);
            try
            {
                HResult hr = MFExtern.MFCreateAttributes(out attributes, 1);
                if (COMBase.Succeeded(hr))
                {
                    hr = attributes.SetGUID(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE, MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_AUDCAP_GUID);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = MFExtern.MFEnumDeviceSources(attributes, out devices, out count);
                }
                // Only an enumeration failure stops the loop. A device whose name or endpoint id
                // can't be read is skipped.
                for (int i = 0; COMBase.Succeeded(hr) && i < count; i++)
                {
                    string name, id;
                    int length;
                    if (COMBase.Succeeded(devices[i].GetAllocatedString(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_FRIENDLY_NAME, out name, out length))
                        && COMBase.Succeeded(devices[i].GetAllocatedString(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_AUDCAP_ENDPOINT_ID, out id, out length)))
                    {
                        audioList.Add(new AudioDevice(name, id));
                    }
                }
            }
            finally
            {
                // devices stays null when enumeration failed.
                for (int i = 0; devices != null && i < devices.Length; i++)
                {
                    COMBase.SafeRelease(devices[i]);
                }
                COMBase.SafeRelease(attributes);
                MFExtern.MFShutdown();
            }
            return audioList;
        }

        public void setAudioWork(bool isWork)
        {
            audioWork = isWork;
        }

        /// <summary>
        /// Pauses or resumes; totalPauseTime is the paused time so far (ticks), taken out of the first frame after the pause.
        /// </summary>
        public void setPause(bool pause, long totalPauseTime)
        {
            lock (frameLock)
            {
                // Only a pause-to-resume transition adds to pauseToSkip. For example, a total of
                // 20,000,000 at pause and 50,000,000 at resume adds 30,000,000, the 3 s of this
                // pause.
                if (isPause && !pause)
                {
                    pauseToSkip += totalPauseTime - lastTotalPauseTime;
                    isResumed = true;
                }
                lastTotalPauseTime = totalPauseTime;
                isPause = pause;
            }
        }

        /// <summary>
        /// Starts the thread that opens the file and writes the frames WriteFrame queues.
        /// </summary>
        public void InitializSinkWriter_thread(string videoPath)
        {
            // A second start while a thread exists is ignored; FinalizeSinkWriter must run first.
            if (sinkWriterThread != null)
            {
                return;
            }
            // Balanced by the MFShutdown in FinalizeSinkWriter, after the thread has ended.
            MFExtern.MFStartup(MF_VERSION, MFStartup.Lite);
            frameQueue = new BlockingCollection<IMFSample>();
            // The file is opened on this thread. A failure there shows only as sinkWriterFailed,
            // and after that WriteFrame queues nothing.
            sinkWriterThread = new Thread(() => sinkWriterWork(videoPath));
            // A background thread does not keep the process alive, so the file is finished only if
            // FinalizeSinkWriter runs.
            sinkWriterThread.IsBackground = true;
            sinkWriterThread.Name = "VideoGenerator";
            sinkWriterThread.Start();
        }

        /// <summary>
        /// Queues one frame (videoWidth x videoHeight x 4 bytes at pFrame). When the writer is behind, a frame
        /// that need not be written is left out and its duration goes to the next one.
        /// </summary>
        public void WriteFrame(IntPtr pFrame, long duration, bool mustWrite)
        {
            lock (frameLock)
            {
                // Frames are dropped silently before start, after stop or failure, while paused,
                // or when the pointer is null.
                if (frameQueue == null || frameQueue.IsAddingCompleted || sinkWriterFailed || isPause || pFrame == IntPtr.Zero)
                {
                    return;
                }
                if (isResumed)
                {
                    // The paused time comes out of the first frame after a resume. The result is
                    // floored at 0 and capped at one frame period. For example, at 30 fps a
                    // 3,100,000 duration after a 3,000,000 pause becomes 100,000, and a 3,500,000
                    // duration becomes 333,333.
                    duration = Math.Min(Math.Max(duration - pauseToSkip, 0), HNS_PER_SECOND / getFrameRate());
                    pauseToSkip = 0;
                    isResumed = false;
                }
                // At least 2 frames may wait; otherwise 256 MiB divided by the frame size. For
                // example, 1920x1080x4 = 8,294,400 bytes gives 32 frames. Frames marked mustWrite
                // are queued regardless.
                if (!mustWrite && frameQueue.Count >= Math.Max(2, MAX_PENDING_BYTES / ((long)videoWidth * videoHeight * 4)))
                {
                    carriedDuration += duration;
                    return;
                }
                duration += carriedDuration;
                carriedDuration = 0;

                IMFSample sample = null;
                IMFMediaBuffer buffer = null;
                try
                {
                    // Rows are copied as given with no flip; pFrame must hold at least cbBuffer
                    // bytes.
                    int stride = videoWidth * 4;
                    int cbBuffer = stride * videoHeight;
                    IntPtr pData;
                    int maxLength, curLength;
                    HResult hr = MFExtern.MFCreateMemoryBuffer(cbBuffer, out buffer);
                    if (COMBase.Succeeded(hr))
                    {
                        hr = buffer.Lock(out pData, out maxLength, out curLength);
                        if (COMBase.Succeeded(hr))
                        {
                            hr = MFExtern.MFCopyImage(pData, stride, pFrame, stride, stride, videoHeight);
                            buffer.Unlock();
                        }
                    }
                    if (COMBase.Succeeded(hr))
                    {
                        hr = buffer.SetCurrentLength(cbBuffer);
                    }
                    if (COMBase.Succeeded(hr))
                    {
                        hr = MFExtern.MFCreateSample(out sample);
                    }
                    if (COMBase.Succeeded(hr))
                    {
                        hr = sample.AddBuffer(buffer);
                    }
                    if (COMBase.Succeeded(hr))
                    {
                        hr = sample.SetSampleTime(sampleTime);
                    }
                    if (COMBase.Succeeded(hr))
                    {
                        hr = sample.SetSampleDuration(duration);
                    }
                    if (COMBase.Succeeded(hr))
                    {
                        // The queue now owns the sample. Nulling it keeps finally from releasing
                        // it, and the writer thread releases it after writing. sampleTime advances
                        // only for queued frames.
                        frameQueue.Add(sample);
                        sample = null;
                        sampleTime += duration;
                    }
                }
                catch (InvalidOperationException)
                {
                    // stopped meanwhile
                }
                finally
                {
                    // The buffer is always released here; once added, the sample keeps its own
                    // reference.
                    COMBase.SafeRelease(sample);
                    COMBase.SafeRelease(buffer);
                }
            }
        }

        /// <summary>
        /// Stops recording: writes the frames still queued, finishes the file and waits until it is complete.
        /// </summary>
        public void FinalizeSinkWriter()
        {
            if (sinkWriterThread == null)
            {
                return;
            }
            lock (frameLock)
            {
                // Done under frameLock so it cannot fall between WriteFrame's checks and its Add.
                frameQueue.CompleteAdding();
            }
            // Blocks until every queued frame is written and the file is finished. MFShutdown must
            // wait for this.
            sinkWriterThread.Join();
            sinkWriterThread = null;
            MFExtern.MFShutdown();
        }

        private int getFrameRate()
        {
            int fps;
            if (recordMsgDictionary != null && recordMsgDictionary.TryGetValue(image2videoSourceType.Camera, out fps) && fps > 0)
            {
                return fps;
            }
            // The rate is at least 1, so HNS_PER_SECOND / fps never divides by zero.
            return Math.Max(videoFps, 1);
        }

        private void sinkWriterWork(string videoPath)
        {
            // Even when setup fails, the queue is still drained so that every sample is released
            // and Join returns.
            HResult hr = InitializeSinkWriter(videoPath, out IMFSinkWriter sinkWriter, out int streamIndex);
            try
            {
                foreach (IMFSample sample in frameQueue.GetConsumingEnumerable())
                {
                    // After the first failure, the remaining samples are only released.
                    if (COMBase.Succeeded(hr))
                    {
                        hr = sinkWriter.WriteSample(streamIndex, sample);
                        if (COMBase.Failed(hr))
                        {
                            sinkWriterFailed = true;
                        }
                    }
                    COMBase.SafeRelease(sample);
                }
                // The file is finalized only if setup and every write succeeded.
                if (COMBase.Succeeded(hr))
                {
                    hr = sinkWriter.Finalize_();
                }
            }
            finally
            {
                COMBase.SafeRelease(sinkWriter);
            }
        }

        private HResult InitializeSinkWriter(string videoPath, out IMFSinkWriter sinkWriter, out int streamIndex)
        {
            sinkWriter = null;
            streamIndex = 0;
            IMFMediaType mediaTypeOut = null;
            IMFMediaType mediaTypeIn = null;
            int fps = getFrameRate();
            // ".wmv" in any case gives WMV3; every other extension gives H.264.
            Guid encodingFormat = Path.GetExtension(videoPath).ToLower() == ".wmv" ? MFMediaType.WMV3 : MFMediaType.H264;

            HResult hr = MFExtern.MFCreateSinkWriterFromURL(videoPath, null, null, out sinkWriter);
            try
            {
                if (COMBase.Succeeded(hr))
                {
                    hr = MFExtern.MFCreateMediaType(out mediaTypeOut);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = mediaTypeOut.SetGUID(MFAttributesClsid.MF_MT_MAJOR_TYPE, MFMediaType.Video);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = mediaTypeOut.SetGUID(MFAttributesClsid.MF_MT_SUBTYPE, encodingFormat);
                }
                if (COMBase.Succeeded(hr))
                {
                    // kbit/s to bit/s, for example 8000 to 8,000,000.
                    hr = mediaTypeOut.SetUINT32(MFAttributesClsid.MF_MT_AVG_BITRATE, videoBitrate * 1000);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = mediaTypeOut.SetUINT32(MFAttributesClsid.MF_MT_INTERLACE_MODE, (int)MFVideoInterlaceMode.Progressive);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = MFExtern.MFSetAttributeSize(mediaTypeOut, MFAttributesClsid.MF_MT_FRAME_SIZE, videoWidth, videoHeight);
                }
                if (COMBase.Succeeded(hr))
                {
                    // fps is read once here. A later change in recordMsgDictionary still alters
                    // the resume cap in WriteFrame, but not the file's rate.
                    hr = MFExtern.MFSetAttributeRatio(mediaTypeOut, MFAttributesClsid.MF_MT_FRAME_RATE, fps, 1);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = MFExtern.MFSetAttributeRatio(mediaTypeOut, MFAttributesClsid.MF_MT_PIXEL_ASPECT_RATIO, 1, 1);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = sinkWriter.AddStream(mediaTypeOut, out streamIndex);
                }

                if (COMBase.Succeeded(hr))
                {
                    // The input type describes what WriteFrame supplies: RGB32 at the same size
                    // and rate.
                    hr = MFExtern.MFCreateMediaType(out mediaTypeIn);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = mediaTypeIn.SetGUID(MFAttributesClsid.MF_MT_MAJOR_TYPE, MFMediaType.Video);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = mediaTypeIn.SetGUID(MFAttributesClsid.MF_MT_SUBTYPE, MFMediaType.RGB32);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = mediaTypeIn.SetUINT32(MFAttributesClsid.MF_MT_INTERLACE_MODE, (int)MFVideoInterlaceMode.Progressive);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = MFExtern.MFSetAttributeSize(mediaTypeIn, MFAttributesClsid.MF_MT_FRAME_SIZE, videoWidth, videoHeight);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = MFExtern.MFSetAttributeRatio(mediaTypeIn, MFAttributesClsid.MF_MT_FRAME_RATE, fps, 1);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = MFExtern.MFSetAttributeRatio(mediaTypeIn, MFAttributesClsid.MF_MT_PIXEL_ASPECT_RATIO, 1, 1);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = sinkWriter.SetInputMediaType(streamIndex, mediaTypeIn, null);
                }
                if (COMBase.Succeeded(hr))
                {
                    hr = sinkWriter.BeginWriting();
                }
            }
            finally
            {
                COMBase.SafeRelease(mediaTypeOut);
                COMBase.SafeRelease(mediaTypeIn);
            }
            if (COMBase.Failed(hr))
            {
                // Makes WriteFrame stop queuing once setup has failed.
                sinkWriterFailed = true;
            }
            return hr;
        }
    }
}
