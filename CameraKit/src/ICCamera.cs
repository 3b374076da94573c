/*
 * Defines the abstract camera model that concrete camera classes extend. It holds a capability
 * table, shared enums for commands, value queries, filters, formats and modes, and many virtual
 * get/set methods that each return a CommandReturnValue. Subclasses override only what their
 * device supports. The remaining defaults either report Unsupported or report success without
 * storing anything. PrepareToWork and PrepareToDetach are forwarded by reflection to non-public
 * methods on the shared ICCameraProxy instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Derives from DependencyObject, a WPF DispatcherObject, so dependency property access on an
    /// instance is tied to the thread that created it.
    /// </summary>
    public abstract class ICCamera : DependencyObject
    {
        /// <summary>
        /// Each instance gets a fresh Guid for UniqueID. Zoom, Mirror and Rotate are marked
        /// supported before any subclass constructor body runs, so a subclass starts with these
        /// three set to true and can overwrite them or add entries.
        /// </summary>
        public ICCamera()
        {
            guid = Guid.NewGuid();
            SupportCapability[Capability.Zoom] = true;
            SupportCapability[Capability.Mirror] = true;
            SupportCapability[Capability.Rotate] = true;
        }

        /// <summary>
        /// Kinds of commands and focus or exposure reports; None is 0, the default value of the
        /// type.
        /// </summary>
        public enum CommandType
        {
            /// <summary>
            /// reset state.
            /// </summary>
            None,

            /// <summary>
            /// send snapshot frame to listener that set by CameraListenerExtra.
            /// </summary>
            Snapshot,

            /// <summary>
            /// focus manual by press a button in device. You may see blure or clear in your preview.
            /// </summary>
            FocusButtonPress,

            /// <summary>
            /// report focus is still trying.
            /// </summary>
            FocusBegin,
            /// <summary>
            /// report focus is end.
            /// </summary>
            FocusEnd,
            /// <summary>
            /// report focus is failed.
            /// </summary>
            FocusFailed,
            /// <summary>
            /// report focus is begin again.
            /// </summary>
            FocusAgain,

            /// <summary>
            /// report the device is focus and continuous changed to manual.
            /// </summary>
            SetToSingleFocus,
            /// <summary>
            /// report the device is focus and manual changed to continuous
            /// </summary>
            SetToContinuousFocus,

            /// <summary>
            /// report exposure value
            /// </summary>
            ReportExposureValue,
            /// <summary>
            /// report auto exposure value
            /// </summary>
            ReportAutoExposureValue,
        }

        /// <summary>
        /// Selects which value a get method reports, for example getBrightness(out v,
        /// PropertyValueType.Maximum). The names after UserSet are aliases with their target's
        /// numeric value, so Min and Minimum are both 1 and compare equal. A switch cannot list an
        /// alias and its target as separate case labels.
        /// </summary>
        public enum PropertyValueType
        {
            Maximum,
            Minimum,
            Delta,
            Default,
            Current,
            UserSet,
            Min = Minimum,
            Max = Maximum,
            Step = Delta,
            Resolution = Delta,
            DefaultValue = Default,
            // Visualizer's spellings
            MIN = Minimum,
            MAX = Maximum,
            DEF = Delta,
            CUR = Current
        }

        /// <summary>
        /// Result of every device command. SUCCESS has the same value as Successed (1), so checks
        /// against either name agree; Unsupported is 0, the type's default.
        /// </summary>
        public enum CommandReturnValue
        {
            Unsupported,
            Successed,
            Failed,
            SUCCESS = Successed
        }

        public enum FilterController
        {
            DirectShow,
            DeviceControl,
            EmguCV
        }

        /// <summary>
        /// None is 0 and Sepia is 9, and supportedCustomFilters loops over that numeric range. A
        /// new filter declared after Sepia gets value 10 and is left out of that list unless the
        /// loop bound changes.
        /// </summary>
        public enum FilterType
        {
            None,
            BlackWhite,
            InvertedBlackWhite,
            RedOnBlack,
            YellowOnBlack,
            YellowOnBlue,
            WhiteOnBlue,
            Invert,
            Grayscale,
            Sepia,
            // Visualizer's spellings
            NORMAL = None,
            BLACK_WHITE = BlackWhite, BW = BlackWhite, FilterType_blackWhite = BlackWhite,
            INVERTED_BLACK_WHITE = InvertedBlackWhite, INVERTED_BW = InvertedBlackWhite, FilterType_invertBlackWhite = InvertedBlackWhite,
            RED_ON_BLACK = RedOnBlack, FilterType_redOnBlack = RedOnBlack,
            YELLOW_ON_BLACK = YellowOnBlack, YELLOW_OVER_BLACK = YellowOnBlack, FilterType_yellowOnBlack = YellowOnBlack,
            YELLOW_ON_BLUE = YellowOnBlue, YELLOW_OVER_BLUE = YellowOnBlue, FilterType_yellowOnBlue = YellowOnBlue,
            WHITE_ON_BLUE = WhiteOnBlue, WHITE_OVER_BLUE = WhiteOnBlue, FilterType_whiteOnBlue = WhiteOnBlue,
            INVERT = Invert, INVERTED_COLOR = Invert, FilterType_invert = Invert,
            GRAYSCALE = Grayscale, GRAY_SCALE = Grayscale, FilterType_grayShades = Grayscale,
            SEPIA = Sepia, FilterType_sepia = Sepia
        }

        /// <summary>
        /// None (0) is the value getFrequency reports when a subclass does not override it.
        /// </summary>
        public enum PowerlineFrequency
        {
            None,
            _50Hz,
            _60Hz,
            PowerlineFrequency_Hz50 = _50Hz,
            PowerlineFrequency_Hz60 = _60Hz
        }

        /// <summary>
        /// Keys of the SupportCapability table. Aliases share their target's value, so
        /// hasCapability(Capability.HAS_ZOOM_CONTROL) reads the same entry as Capability.Zoom.
        /// </summary>
        public enum Capability
        {
            Zoom,
            Mirror,
            Rotate,
            Filter,
            Resolution,
            Exposure,
            AutoExposure,
            WhiteBalance,
            Focus,
            ManualFocus,
            ManualAutoFocusMode,
            WhiteBalanceMode,
            DeviceFilter,
            PowerlineFrequency,
            Light,
            Audio,
            DeviceCustomFilter,
            DeviceRotation,
            DeviceZoomLevel,
            LockDeviceButton,
            LightIntensity,
            HardwareZoom,
            HighResolution,
            SwitchCamera,
            ProAdvanceSettings,
            kEnableSBSHDR,
            kEnableDocCamHDR,
            // Visualizer's spellings
            ZOOM = Zoom, kZoom = Zoom, HAS_ZOOM_CONTROL = Zoom,
            MIRROR = Mirror, HAS_FLIP_CONTROL = Mirror,
            ROTATE = Rotate, HAS_ROTATE_CONTROL = Rotate,
            RESOLUTION = Resolution, Size = Resolution, HAS_FORMAT_CONTROL = Resolution,
            EXPOSURE = Exposure, Bright = Exposure, Brightness = Exposure, HAS_EXPO_CONTROL = Exposure,
            WHITE_BALANCE = WhiteBalance, Whitebalance = WhiteBalance, HAS_WHITE_BALANCE = WhiteBalance,
            AutoWhitebalance = WhiteBalanceMode,
            FOCUS = Focus, HAS_AF_FORCE_ON = Focus,
            HAS_FOCUS_CONTROL = ManualFocus,
            AutoFocus = ManualAutoFocusMode, HAS_FOCUS_MODE_CONTROL = ManualAutoFocusMode,
            HAS_FILTER_CONTROL = Filter, BRIGHTNESS = Filter,
            CUSTOM_FILTER = DeviceCustomFilter,
            HAS_LIGHT_CONTROL = Light, LampToggle = Light, HardwareStream = Light,
            HAS_LED_LEVEL_CONTROL = LightIntensity, SupportLedOnOff = LightIntensity,
            aladdinHDCamera = HighResolution,
            kCustomLockDeviceCmd = LockDeviceButton
        }

        public enum Property
        {
            Brightness,
            Contrast,
            Gamma,
            Hue,
            Saturation,
            Sharpness,
            AutoExposure,
            Exposure,
            AutoFocus,
            Focus,
            Resolution,
            Frequency,
            AutoWhiteBalance
        }

        public enum MediaType
        {
            MJPEG,
            YUY2,
            NV12,
            H264,
            RGB24
        }

        /// <summary>
        /// Keys of the format dictionaries used by setFormat, getFormat and supportedFormats.
        /// Values are stored as object, so readers must cast to whatever type the subclass stored.
        /// </summary>
        public enum FormatKey
        {
            Width,
            Height,
            MediaType,
            MediaTypeGuid,
            FPS,
            Resolution,
            FormatInfo,
            // Visualizer's spellings
            WIDTH = Width,
            HEIGHT = Height,
            PixelFormat = MediaType,
            MODEL = Resolution, ResolutionStr = Resolution, Size = Resolution
        }

        /// <summary>
        /// Unknown is -1, outside the real modes Single (0) and Continuous (1); getAutoFocusMode
        /// reports it when not overridden.
        /// </summary>
        public enum AutoFocusMode
        {
            Unknown = -1,
            Single,
            Continuous,
            SINGLE = Single,
            CONTINUOUS = Continuous
        }

        public enum WirelessDeviceMode
        {
            None,
            WS01,
            IPCamera,
            VZX,
            IDOC_DEVICE_WEBRTC
        }

        /// <summary>
        /// getViewMode reports Object (0) by default.
        /// </summary>
        public enum ViewMode
        {
            Object,
            Document,
            // Visualizer's spellings
            ViewModeObject = Object, ViewMode_ProjectObject = Object,
            ViewModeDocument = Document, ViewMode_ParLightPage = Document
        }

        /// <summary>
        /// Assigned once in the constructor and returned by the base UniqueID. It differs for every
        /// instance, even for two objects created for the same physical device.
        /// </summary>
        private Guid guid;

        /// <summary>
        /// Capability flags that subclasses fill in. An absent key counts as unsupported, and
        /// setting an entry to false hides a capability the base constructor enabled.
        /// </summary>
        protected Dictionary<Capability, bool> SupportCapability = new Dictionary<Capability, bool>();
        
        /// <summary>
        /// Settable and null by default; separate from UniqueID, which the base fills from the
        /// constructor's Guid.
        /// </summary>
        public virtual string UUID { get; set; } = null;

        public virtual Guid UniqueID { get { return guid; } }
        
        /// <summary>
        /// True only when the capability has an entry whose value is true. With only the
        /// constructor defaults, Zoom gives true and Focus gives false because it has no entry.
        /// </summary>
        public virtual bool hasCapability(Capability capability)
        {
            return SupportCapability.ContainsKey(capability) && SupportCapability[capability];
        }

        /// <summary>
        /// Model, ShortModel, DevicePath and PID are get-only with null defaults, so only a
        /// subclass override can give them values.
        /// </summary>
        public virtual string Model { get; } = null;

        public virtual string ShortModel { get; } = null;

        public virtual string CameraInstanceName { get; set; } = null;

        /// <summary>
        /// Returns Model, so a camera whose subclass does not override Model shows as null or empty
        /// text in lists and string formatting.
        /// </summary>
        public override string ToString()
        {
            return Model;
        }

        public virtual string DevicePath { get; } = null;

        public virtual string PID { get; } = null;

        /// <summary>
        /// Free slot for caller data; nothing in this class reads or writes it.
        /// </summary>
        public object UserInfo { get; set; } = null;

        /// <summary>
        /// Looks up a non-public instance method named PrepareToWork on the runtime type of the
        /// shared proxy, then invokes it with this camera as the only argument. The lookup is by
        /// name alone, so renaming or overloading that proxy method breaks this call at run time,
        /// not at compile time. Exceptions thrown inside the proxy method arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        public virtual void PrepareToWork()
        {
            MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("PrepareToWork", BindingFlags.NonPublic | BindingFlags.Instance);
            method.Invoke(ICCameraProxy.SharedProxy, new object[] { this });
        }

        /// <summary>
        /// Same reflective forward as PrepareToWork, aimed at the proxy's non-public
        /// PrepareToDetach.
        /// </summary>
        public virtual void PrepareToDetach()
        {
            MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("PrepareToDetach", BindingFlags.NonPublic | BindingFlags.Instance);
            method.Invoke(ICCameraProxy.SharedProxy, new object[] { this });
        }

        /// <summary>
        /// Both refresh hooks are empty in the base class; subclasses decide what each one updates.
        /// </summary>
        public virtual void UpdateSelfInfoSlow() { }

        public virtual void UpdateSelfInfoFast() { }

        /// <summary>
        /// Returns null rather than an empty list and ignores the flag, so callers must check for
        /// null before iterating.
        /// </summary>
        public virtual List<Dictionary<FormatKey, object>> supportedFormats(bool isSupportFullFormats = false) { return null; }
        public virtual CommandReturnValue setFormat(Dictionary<FormatKey, object> format) { return CommandReturnValue.Unsupported; }
        /// <summary>
        /// Hands back a new empty dictionary, never null, together with Unsupported.
        /// </summary>
        public virtual CommandReturnValue getFormat(out Dictionary<FormatKey, object> format) { format = new Dictionary<FormatKey, object>(); return CommandReturnValue.Unsupported; }

        /// <summary>
        /// Each set/get pair below defaults to Unsupported. Every getter first writes 0 to its out
        /// value, so callers see 0 when a device does not implement the property. The
        /// PropertyValueType argument is ignored at this level.
        /// </summary>
        public virtual CommandReturnValue setBrightness(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getBrightness(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setContrast(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getContrast(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setGamma(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getGamma(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setHue(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getHue(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setSaturation(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getSaturation(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setSharpness(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getSharpness(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setBacklightCompensation(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getBacklightCompensation(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setColorEnable(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getColorEnable(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setGain(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getGain(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setWhiteBalance(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getWhiteBalance(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setAutoWhiteBalance(bool value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getAutoWhiteBalance(out bool value) { value = false; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setFocus(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getFocus(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setAutoFocus(bool value) { return CommandReturnValue.Unsupported; }
        /// <summary>
        /// Unlike the neighbouring getters, the default out value here is true even though the
        /// result is Unsupported, so callers should check the return value before trusting it.
        /// </summary>
        public virtual CommandReturnValue getAutoFocus(out bool value) { value = true; return CommandReturnValue.Unsupported; }

        /// <summary>
        /// Reports Successed without storing anything, while getAutoFocusMode still answers Unknown
        /// with Unsupported. In the base class a set followed by a get does not round-trip.
        /// </summary>
        public virtual CommandReturnValue setAutoFocusMode(AutoFocusMode value) { return CommandReturnValue.Successed; }
        public virtual CommandReturnValue getAutoFocusMode(out AutoFocusMode value) { value = AutoFocusMode.Unknown; return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue startFocus() { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue setAutoExposure(bool value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getAutoExposure(out bool value) { value = false; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setExposure(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getExposure(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setIris(short value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getIris(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setFrequency(PowerlineFrequency value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getFrequency(out PowerlineFrequency value, PropertyValueType type) { value = PowerlineFrequency.None; return CommandReturnValue.Unsupported; }

        /// <summary>
        /// The out value is an empty string, not null, when firmware version reading is not
        /// overridden.
        /// </summary>
        public virtual CommandReturnValue getFirmwareVersion(out string version) { version = string.Empty; return CommandReturnValue.Unsupported; }

        public virtual CommandReturnValue setViewMode(ViewMode value) { return CommandReturnValue.Unsupported; }
        public virtual CommandReturnValue getViewMode(out ViewMode value) { value = ViewMode.Object; return CommandReturnValue.Unsupported; }

        /// <summary>
        /// A new empty list on each read; subclasses list the filters their hardware applies
        /// itself.
        /// </summary>
        public virtual List<FilterType> supportedDeviceFilters { get { return new List<FilterType>(); } }
        /// <summary>
        /// Builds a new list on each read by casting 1 through (int)Sepia. That skips None (0) and
        /// yields BlackWhite through Sepia, nine filters in declaration order.
        /// </summary>
        public virtual List<FilterType> supportedCustomFilters { 
            get {
                List<FilterType> listFilterType = new List<FilterType>();
                for (int i = 0; i <= (int)FilterType.Sepia; i++)
                {
                    if (i == 0) continue;
                    listFilterType.Add((FilterType)i);
                }
                return listFilterType;
            } 
       }
        /// <summary>
        /// From here on, several defaults return Successed instead of Unsupported although nothing
        /// is applied. getFilter reports None whatever was set.
        /// </summary>
        public virtual CommandReturnValue setFilter(FilterType value) { return CommandReturnValue.Successed; }
        public virtual CommandReturnValue getFilter(out FilterType value) { value = FilterType.None; return CommandReturnValue.Successed; }
        public virtual CommandReturnValue setCustomDeviceFilter(List<FilterType> filters) { return CommandReturnValue.Successed; }


        private double _cameraFrames;

        /// <summary>
        /// Plain stored value; the setter does no validation and raises no change notification.
        /// </summary>
        public virtual double CameraFrames
        {
            get
            {                
                return _cameraFrames;
            }
            set
            {
                _cameraFrames = value;
            }
        }

        /// <summary>
        /// The light, audio and rotate defaults accept any value and report Successed, but their
        /// getters return false regardless of what was set.
        /// </summary>
        public virtual CommandReturnValue setLight(bool value) { return CommandReturnValue.Successed; }
        public virtual CommandReturnValue getLight(out bool value) { value = false; return CommandReturnValue.Successed; }

        public virtual CommandReturnValue setAudio(bool value) { return CommandReturnValue.Successed; }
        public virtual CommandReturnValue getAudio(out bool value) { value = false; return CommandReturnValue.Successed; }
        
        public virtual CommandReturnValue setRotate(bool value) { return CommandReturnValue.Successed; }
        public virtual CommandReturnValue getRotate(out bool value) { value = false; return CommandReturnValue.Successed; }

        /// <summary>
        /// Accepts any level and reports Successed without storing it.
        /// </summary>
        public virtual CommandReturnValue setZoomLevel(short value) { return CommandReturnValue.Successed; }

        /// <summary>
        /// Reports 0 with Successed for every PropertyValueType, Maximum and Minimum included.
        /// </summary>
        public virtual CommandReturnValue getZoomLevel(out short value, PropertyValueType type) { value = 0; return CommandReturnValue.Successed; }
        
        /// <summary>
        /// Backs the one command pair in this class that round-trips: setDeviceButtonLock stores
        /// the flag and getDeviceButtonLock returns it, starting at false.
        /// </summary>
        private bool _isDeviceLockButton;
        public virtual CommandReturnValue setDeviceButtonLock(bool isLockButton) { _isDeviceLockButton = isLockButton; return CommandReturnValue.Successed; }
        public virtual CommandReturnValue getDeviceButtonLock(out bool isLockButton) { isLockButton = _isDeviceLockButton; return CommandReturnValue.Successed; }
        /// <summary>
        /// Tilt values are stored exactly as given, with no range checks, and start at 0. These
        /// methods are not virtual, so subclasses cannot intercept them.
        /// </summary>
        private int m_verticalTilt;
        public void setVerticalTilt(int verticalTiltValue)
        {
            this.m_verticalTilt = verticalTiltValue;
        }
        public int getVerticalTilt()
        {
            return this.m_verticalTilt;
        }

        /// <summary>
        /// Same plain storage as the vertical tilt, kept in its own field.
        /// </summary>
        private int m_horizontalTilt;
        public void setHorizontalTilt(int horizontalTiltValue)
        {
            this.m_horizontalTilt = horizontalTiltValue;
        }
        public int getHorizontalTilt()
        {
            return this.m_horizontalTilt;
        }
    }
}
