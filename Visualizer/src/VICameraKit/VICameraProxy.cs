/*
 * Wraps calls into the shared ICCameraProxy and reaches its non-public methods through reflection.
 * It also adds per-model rules for zoom range and button locks. Each reflective call looks the
 * method up by name on ICCameraProxy.SharedProxy, packs the arguments into an object array and
 * invokes it. Out-parameters are then read back from that same array. VICameraProxy holds no state
 * beyond its own singleton.
 */
using com.dormetro.windows.CameraKit;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ICNetCameraVZX = com.dormetro.windows.CameraKit.ICCameraWirelessVZX;

namespace com.dormetro.windows.Visualizer.VICameraKit
{
    public class VICameraProxy
    {
        /// <summary>
        /// Backing field for the singleton, created on the first read of SharedProxy and returned
        /// unchanged on every later read.
        /// </summary>
        private static VICameraProxy cameraProxy = null;
        public static VICameraProxy SharedProxy
        {
            get
            {
                if (cameraProxy == null)
                {
                    cameraProxy = new VICameraProxy();
                }
                return cameraProxy;
            }
        }
        /// <summary>
        /// Forwards the three flags, in this order, to the non-public StartMonitor of the shared
        /// ICCameraProxy.
        /// </summary>
        public void StartMonitor(bool isSupportLog = false, bool isSupportPolling = true, bool isSupportedUPNP = true)
        {
            System.Reflection.MethodInfo m = ICCameraProxy.SharedProxy.GetType().GetMethod("StartMonitor", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            object[] param = { isSupportLog,isSupportPolling,isSupportedUPNP };
            m.Invoke(ICCameraProxy.SharedProxy, param);
        }

        /// <summary>
        /// A null camera, or one without kZoom, gets 0, 0 and 0. Otherwise the range is 1 to 6,
        /// widened to 12 for ICIPEVOCamera models other than the five listed. For example, an
        /// ICCameraP2V gives 1 to 6, while any other ICIPEVOCamera gives 1 to 12.
        /// </summary>
        public void ZoomRatio(ICCamera camera, MainCenterControl.WindowType type, out double miniRatio, out double maxRatio, out double delta)
        {
            miniRatio = 0.0;
            maxRatio = 0.0;
            delta = 0.0;
            if (camera != null && camera.hasCapability(ICCamera.Capability.kZoom))
            {
                miniRatio = 1.0;
                maxRatio = 6.0;
                // Picture-in-picture windows step zoom by 0.1, all other window types by 1.
                delta = type == MainCenterControl.WindowType.windowType_PIP ? 0.1 : 1;
                if (camera is ICIPEVOCamera)
                {
                    maxRatio = 12.0;
                    if (camera is ICCameraP2V ||
                        camera is ICCameraP2VR ||
                        camera is ICCameraVZ1 ||
                        camera is ICCameraZiggi ||
                        camera is ICCameraZiggiHD)
                    {
                        maxRatio = 6.0;
                    }
                }
            }
        }

        /// <summary>
        /// The reflected method's third parameter is an out int array, and Invoke writes it back
        /// into param[2]. Width is read from index 0 and height from index 1. Both stay 0 when that
        /// array is empty.
        /// </summary>
        public void GetDefaultFormat(ICCamera camera,out int width,out int height)
        {
            width = 0;
            height = 0;
            System.Reflection.MethodInfo m = ICCameraProxy.SharedProxy.GetType().GetMethod("GetDefaultFormat", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            object[] param = { camera, camera.supportedFormats(false), null };
            m.Invoke(ICCameraProxy.SharedProxy, param);
            if (param.Length >0)
            {
                int[] size = (int[])param[2];
                if (size.Length > 0)
                {
                    width = size[0];
                    height = size[1];
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as GetDefaultFormat, calling the non-public GetMinimumFormat
        /// with the camera's supportedFormats(false).
        /// </summary>
        public void GetMinimumFormat(ICCamera camera, out int width, out int height)
        {
            width = 0;
            height = 0;
            System.Reflection.MethodInfo m = ICCameraProxy.SharedProxy.GetType().GetMethod("GetMinimumFormat", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            object[] param = { camera, camera.supportedFormats(false), null };
            m.Invoke(ICCameraProxy.SharedProxy, param);
            if (param.Length > 0)
            {
                int[] size = (int[])param[2];
                if (size.Length > 0)
                {
                    width = size[0];
                    height = size[1];
                }
            }
        }

        /// <summary>
        /// The list is the reflected method's second, out parameter read back through param[1], so
        /// filters is exactly the object that method assigned.
        /// </summary>
        public void GetSupportedFilters(ICCamera camera, out List<ICCamera.FilterType> filters)
        {
            System.Reflection.MethodInfo m = ICCameraProxy.SharedProxy.GetType().GetMethod("GetSupportedFilters", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            object[] param = { camera, null };
            m.Invoke(ICCameraProxy.SharedProxy, param);
            if (param.Length > 0)
            {
                filters = (List<ICCamera.FilterType>)param[1];
            }
            else
            {
                filters = new List<ICCamera.FilterType>();
            }
        }

        /// <summary>
        /// Does nothing for a null camera or one lacking kCustomLockDeviceCmd. Otherwise it builds
        /// a Hashtable of five named booleans and passes it, with the camera, to the non-public
        /// SetCustomLockDeviceButton.
        /// </summary>
        public void SetDeviceButtonLock(ICCamera camera)
        {
            if (camera != null && camera.hasCapability(ICCamera.Capability.kCustomLockDeviceCmd))
            {
                bool lockFilter = false;
                bool lockZoom = false;
                bool lockRotate = false;
                bool lockFocus = false;
                bool lockAI_Framing = false;
                // ICNetCameraVZX is the alias for ICCameraWirelessVZX, so wired and wireless VZX
                // both lock filter, zoom and rotate. A DoCam locks only rotate, and every other
                // model sends all five as false.
                if (camera is ICCameraVZR ||
                    camera is ICCameraVZX ||
                    camera is ICNetCameraVZX ||
                    camera is ICCameraTotem120)
                {
                    lockFilter = true;
                    lockZoom = true;
                    lockRotate = true;
                }
                else
                {
                    if (camera is ICCameraDoCam)
                    {
                        lockRotate = true;
                    }
                }

                if(camera is ICCameraTotem120)
                {
                    lockAI_Framing = false;
                }

                System.Reflection.MethodInfo m = ICCameraProxy.SharedProxy.GetType().GetMethod("SetCustomLockDeviceButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // Hashtable.Add throws on a duplicate key, so each of the five names may appear
                // only once.
                Hashtable lockSettings = new Hashtable();
                lockSettings.Add("LockFilter", lockFilter);
                lockSettings.Add("LockZoom", lockZoom);
                lockSettings.Add("LockRotate", lockRotate);
                lockSettings.Add("LockFocus", lockFocus);
                lockSettings.Add("LockAI_Framing", lockAI_Framing);
                object[] param = { camera, lockSettings };
                m.Invoke(ICCameraProxy.SharedProxy, param);
            }
        }
    }
}
