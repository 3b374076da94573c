/*
 * Fans out video frames from one capture session per camera to that camera's list of observer
 * callbacks. addStreamObserver creates the session and registers ReceiveStreamFrame for a camera's
 * first observer, and later observers join its list. removeStreamObserver stops and disposes the
 * session when the list empties. Each frame first passes through processKeystone, which sends a
 * tilted camera's frames to a per-camera keystone engine whose corrected output returns through
 * ReceiveKeystoneFrame to the same observers. A "DeviceDetached" notification stops the camera's
 * session and drops its entry and engine.
 */
using com.dormetro.tools;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CameraKit.DI;
using com.dormetro.windows.ToolKit;
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Timers;

namespace com.dormetro.windows.CameraKit
{
    public class ICCameraStreamProxy
    {
        private static ICCameraStreamProxy _proxy;
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);
        /// <summary>
        /// The constructor is private, so this is the only way to get the proxy; it is created on
        /// first access and reused afterwards.
        /// </summary>
        public static ICCameraStreamProxy sharedProxy
        {
            get
            {
                if (_proxy == null)
                {
                    _proxy = new ICCameraStreamProxy();
                }
                return _proxy;
            }
        }

        /// <summary>
        /// frameWidth and frameHeight default to 0, which processKeystone treats as an unknown
        /// size, passing the frame through uncorrected.
        /// </summary>
        public delegate void StreamObserver(ICCamera camera, IntPtr pBitmap, int size, int frameWidth = 0, int frameHeight = 0);

        private enum StreamStatus
        {
            Work,
            Without
        }

        private Dictionary<ICCamera, Dictionary<StreamStatus, int>> _checkCameraStream = new Dictionary<ICCamera, Dictionary<StreamStatus, int>>();
        private readonly Dictionary<ICCamera, Dictionary<Dictionary<ICCamera.FormatKey, object>, int>> _faileStreamFormats = new Dictionary<ICCamera, Dictionary<Dictionary<ICCamera.FormatKey, object>, int>>();
        private Dictionary<Dictionary<ICCamera.FormatKey, object>, int> _faileStreamData = new Dictionary<Dictionary<ICCamera.FormatKey, object>, int>();
        /// <summary>
        /// Keys of each camera's entry in _observerDictionary: Observer holds a
        /// List&lt;StreamObserver&gt;, and CaptureSession holds that camera's ICCaptureSession.
        /// </summary>
        private enum ObserverInfoKey
        {
            Observer,
            CaptureSession
        }
        /// <summary>
        /// One entry per camera with a session. Frames reach observers only while the camera's
        /// entry is present, so frames arriving after its removal are ignored.
        /// </summary>
        private Dictionary<ICCamera, Dictionary<ObserverInfoKey, object>> _observerDictionary = new Dictionary<ICCamera, Dictionary<ObserverInfoKey, object>>();


        /// <summary>
        /// Serialises addStreamObserver and removeStreamObserver.
        /// </summary>
        private object lockObj2 = new object();
        private IntPtr filter_frame_Ptr = IntPtr.Zero;
        /// <summary>
        /// Replaced each time a session is created. Every instance wraps ReceiveStreamFrame on this
        /// proxy, and removeStreamObserver passes whichever one is current to RemoveFrameReceiver.
        /// </summary>
        private ICCaptureSession.StreamReceiver streamReceiver;
        
        /// <summary>
        /// Makes a nested restartStream call on the same thread, which the reentrant lock would let
        /// in, return at once instead of restarting again.
        /// </summary>
        private volatile bool isRestarting = false;

        /// <summary>
        /// Makes the keystone engine for a camera whose tilt is set (the program supplies it).
        /// </summary>
        public Func<IKeystoneEngine> m_NewKeystoneEngineCallback;
        /// <summary>
        /// One engine per tilted camera, created in processKeystone and stopped in
        /// stopKeystoneEngine; all access locks this dictionary.
        /// </summary>
        private readonly Dictionary<ICCamera, IKeystoneEngine> _keystoneEngines = new Dictionary<ICCamera, IKeystoneEngine>();

        /// <summary>
        /// The notification's userInfo is expected to be the detached ICCamera, and DeviceDetached
        /// looks the camera up by that value.
        /// </summary>
        private ICCameraStreamProxy()
        {
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", this.DeviceDetached);
        }
                
        ~ICCameraStreamProxy()
        {
        }

        /// <summary>
        /// Collects, as plain objects, the capture sessions of WebRTC wireless cameras from the
        /// current observer entries.
        /// </summary>
        public List<object> get_webRTC_Session()
        {
            List<object> sessions = new List<object>();
            foreach (KeyValuePair<ICCamera, Dictionary<ObserverInfoKey, object>> entry in _observerDictionary)
            {
                ICCaptureSession session = (ICCaptureSession)entry.Value[ObserverInfoKey.CaptureSession];
                if (session.ActionCamera is ICCameraWirelessIDocCamWebRTC)
                {
                    sessions.Add(session);
                }
            }
            return sessions;
        }

        /// <summary>
        /// True while the camera has a session entry, even if its only observer is null.
        /// </summary>
        public bool isCameraInStreamObserver(ICCamera camera)
        {
            Dictionary<ObserverInfoKey, object> baseDictionary;
            if (_observerDictionary.TryGetValue(camera, out baseDictionary))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A wireless IDocCam whose account password fails verification is silently not registered.
        /// For a camera already present, the observer is appended, null and duplicates included,
        /// and capture is not started again. For a new camera, capture starts only when observer is
        /// not null and startVideo is true. Passing null therefore creates the session and entry
        /// without starting video.
        /// </summary>
        public void addStreamObserver(ICCamera camera, StreamObserver observer = null, bool startVideo = true)
        {
            lock (lockObj2)
            {
                if (camera is ICCameraWirelessIDocCam)
                {
                    var wirelessCamera = camera as ICCameraWirelessIDocCam;
                    if(!wirelessCamera.tryVerifyAccountPassword())
                    {
                        return;
                    }
                }

                if (camera != null)
                {
                    Dictionary<ObserverInfoKey, object> baseDictionary;
                    if (_observerDictionary.TryGetValue(camera, out baseDictionary))
                    {
                        List<StreamObserver> streamObservers = (List<StreamObserver>)baseDictionary[ObserverInfoKey.Observer];
                        streamObservers.Add(observer);
                    }
                    else
                    {
                        baseDictionary = new Dictionary<ObserverInfoKey, object>();
                        ICCaptureSession captureSession = new ICCaptureSession(camera);
                        List<StreamObserver> streamObservers = new List<StreamObserver>();
                        streamObservers.Add(observer);
                        baseDictionary[ObserverInfoKey.Observer] = streamObservers;
                        baseDictionary[ObserverInfoKey.CaptureSession] = captureSession;

                        streamReceiver = new ICCaptureSession.StreamReceiver(ReceiveStreamFrame);
                        captureSession.AddFrameReceiver(streamReceiver);
                        _observerDictionary[camera] = baseDictionary;
                          
                        if (observer != null)
                        {

                            if (startVideo)
                            {
                                captureSession.StartCapture(false);
                            }
                        }

                    }
                }
                return;
            }
        }

        /// <summary>
        /// List.Remove drops only the first matching delegate, so an observer added twice must be
        /// removed twice. When the list empties, the entry is removed before the session stops, so
        /// late frames find no entry. The keystone engine, receiver and session are then released
        /// in turn. CameraFrames is reset for any non-null camera, even one that still has
        /// observers.
        /// </summary>
        public void removeStreamObserver(ICCamera camera, StreamObserver observer)
        {
            lock (lockObj2)
            {
                if (camera != null)
                {
                    Dictionary<ObserverInfoKey, object> baseDictionary;
                    if (_observerDictionary.TryGetValue(camera, out baseDictionary))
                    {
                        List<StreamObserver> streamObservers = baseDictionary[ObserverInfoKey.Observer] as List<StreamObserver>;
                        streamObservers.Remove(observer);
                        if (streamObservers.Count == 0)
                        {
                            _observerDictionary.Remove(camera);
                            stopKeystoneEngine(camera);
                            ICCaptureSession captureSession = (ICCaptureSession)baseDictionary[ObserverInfoKey.CaptureSession];
                            if (streamReceiver != null)
                            {
                                captureSession.RemoveFrameReceiver(streamReceiver);
                            }
                            captureSession.StopCapture();
                            captureSession.dispose();
                        }
                    }
                    ((ICCamera)camera).CameraFrames = 0;
                }
                return;
            }
        }

        /// <summary>
        /// Stops capture and removes the entry and keystone engine, so a later removeStreamObserver
        /// for this camera finds nothing to release.
        /// </summary>
        private void DeviceDetached(string notificationName, object sender, object userInfo)
        {
            Dictionary<ObserverInfoKey, object> observerDictionary;
            if (_observerDictionary.TryGetValue((userInfo as ICCamera), out observerDictionary))
            {
                List<StreamObserver> streamObservers = observerDictionary[ObserverInfoKey.Observer] as List<StreamObserver>;
                ((ICCaptureSession)observerDictionary[ObserverInfoKey.CaptureSession]).StopCapture();
                _observerDictionary.Remove(userInfo as ICCamera);
                stopKeystoneEngine(userInfo as ICCamera);
            }
        }

        public void startStreamObserver(ICCamera camera, bool isAuto = false)
        {
        }


        public void stopStreamObserver(ICCamera camera, bool isAuto = false)
        {
        }


        /// <summary>
        /// Clears the frame count and sets restartStreaming on the session before StopCapture, so
        /// the flag is already true while the session stops. Cameras without an entry are ignored.
        /// </summary>
        public void restartStream(ICCamera camera)
        {
            lock (this)
            {
                if (isRestarting)
                {
                    return;
                }
                isRestarting = true;
                Dictionary<ObserverInfoKey, object> observerDictionary;
                if (camera != null && _observerDictionary.TryGetValue(camera, out observerDictionary))
                {
                    ((ICCamera)camera).CameraFrames = 0;
                    ((ICCaptureSession)observerDictionary[ObserverInfoKey.CaptureSession]).restartStreaming = true;
                    ((ICCaptureSession)observerDictionary[ObserverInfoKey.CaptureSession]).StopCapture();
                }
                isRestarting = false;
            }
        }

        /// <summary>
        /// Counts each frame on the camera, then offers it to processKeystone. When the engine
        /// takes the frame, observers get the corrected version later through ReceiveKeystoneFrame.
        /// Otherwise each observer is invoked in order, and an exception from one is caught so the
        /// rest still get the frame.
        /// </summary>
        private void ReceiveStreamFrame(ICCaptureSession captureSession, IntPtr pBitmap, int bufferLength, IMediaSample mediaSample, int frameWidth = 0, int frameHeight = 0)
        {

            try
            {
                ICCamera camera = captureSession.ActionCamera;
                Dictionary<ObserverInfoKey, object> observerDictionary;
                if (_observerDictionary.TryGetValue(camera, out observerDictionary))
                {
                    ((ICCamera)camera).CameraFrames++;
                    if (processKeystone(camera, pBitmap, frameWidth, frameHeight))
                    {
                        return;
                    }
                    List<StreamObserver> streamObservers = observerDictionary[ObserverInfoKey.Observer] as List<StreamObserver>;

                    for (int i = 0; i < streamObservers.Count; i++)
                    {
                        try
                        {
                            if (streamObservers[i] != null)
                                streamObservers[i].Invoke(camera, pBitmap, bufferLength, frameWidth, frameHeight);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// A camera with a vertical or horizontal tilt sends its frames through its keystone engine, which hands the
        /// corrected frames to the observers; with no tilt the engine is stopped and the frames go straight on.
        /// </summary>
        private bool processKeystone(ICCamera camera, IntPtr pBitmap, int frameWidth, int frameHeight)
        {
            // Tilts of 0 and 0 stop any engine and pass the frame through, while vertical 0 and
            // horizontal 3 on a 1920 by 1080 frame send it to the engine. A missing factory, or a
            // width or height of 0 or less, also passes the frame through. Tilts are read on every
            // frame, so setting both back to 0 stops the engine on the next frame.
            int verticalTilt = camera.getVerticalTilt();
            int horizontalTilt = camera.getHorizontalTilt();
            if ((verticalTilt == 0 && horizontalTilt == 0) || m_NewKeystoneEngineCallback == null || frameWidth <= 0 || frameHeight <= 0)
            {
                stopKeystoneEngine(camera);
                return false;
            }
            IKeystoneEngine engine;
            lock (_keystoneEngines)
            {
                if (!_keystoneEngines.TryGetValue(camera, out engine))
                {
                    // The engine is created once per camera. If the factory returns null, this
                    // frame passes through and creation is tried again on the next frame.
                    engine = m_NewKeystoneEngineCallback();
                    if (engine == null)
                    {
                        return false;
                    }
                    // The callback captures camera, so corrected frames reach that camera's
                    // observers; it is set before Start.
                    engine.SetProcessCallback((pKeystoneBitmap, size, width, height) => ReceiveKeystoneFrame(camera, pKeystoneBitmap, size, width, height));
                    engine.Start();
                    _keystoneEngines[camera] = engine;
                }
                // Process runs under the dictionary lock, so stopKeystoneEngine cannot stop this
                // engine while a frame is being handed to it.
                engine.Process(pBitmap, frameWidth, frameHeight, verticalTilt, horizontalTilt);
            }
            return true;
        }

        private void stopKeystoneEngine(ICCamera camera)
        {
            IKeystoneEngine engine;
            lock (_keystoneEngines)
            {
                // A null camera, or one with no engine, is ignored. Otherwise the entry is removed
                // and the engine stopped, both under the dictionary lock, so the next tilted frame
                // creates a fresh engine.
                if (camera == null || !_keystoneEngines.TryGetValue(camera, out engine))
                {
                    return;
                }
                _keystoneEngines.Remove(camera);
                engine.Stop();
            }
        }

        /// <summary>
        /// Corrected frames are dropped if the camera's entry is already gone, for example after
        /// its last observer was removed. As in ReceiveStreamFrame, an exception from one observer
        /// is caught so the others still get the frame.
        /// </summary>
        private void ReceiveKeystoneFrame(ICCamera camera, IntPtr pBitmap, int bufferLength, int frameWidth, int frameHeight)
        {
            Dictionary<ObserverInfoKey, object> observerDictionary;
            if (_observerDictionary.TryGetValue(camera, out observerDictionary))
            {
                List<StreamObserver> streamObservers = observerDictionary[ObserverInfoKey.Observer] as List<StreamObserver>;
                for (int i = 0; i < streamObservers.Count; i++)
                {
                    try
                    {
                        if (streamObservers[i] != null)
                            streamObservers[i].Invoke(camera, pBitmap, bufferLength, frameWidth, frameHeight);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void ReleaseStreamProxy()
        {
                                   
        }

    }
}
