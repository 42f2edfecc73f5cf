/*
 * Finds and loads the 32-bit or 64-bit native monitor library, creates the native object and ties
 * its callbacks and option values to this control. Loading tries the default DLL search, then the
 * install path from settings, then the one in the registry. InitWork and InitCamMonitorNative run
 * in the constructor, and InitCamMonitorNativeFuncs runs on Load or reload. Teardown is the
 * reverse: ResetCallbacks unregisters while _handle is still valid, then Detach destroys the
 * object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CommonTools;

namespace CamMonitorNativeLibrary
{
    public partial class CamMonitorControl : UserControl
    {
        /// <summary>
        /// Flags for LoadLibraryEx: search the loaded DLL's own directory and the default
        /// directories when resolving its dependencies.
        /// </summary>
        private const int LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR = 0x00000100;
        private const int LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;
        /// <summary>
        /// Registry value name read as the fallback install path.
        /// </summary>
        private const string REG_ENTRY_MODULE_PATH = "InstallPath";

        /// <summary>
        /// These fields keep the delegates handed to native code referenced, so the garbage
        /// collector does not collect them while native code may still call them.
        /// </summary>
        private CamMonitor_callback_func_ReadyStateChange _ReadyStateChange;
        private CamMonitor_callback_func_OnMsgReceive _OnMsgReceive;
        private CamMonitor_callback_func_OnCamListChange _OnCamListChange;
        private CamMonitor_callback_func_OnConnectStateChanged _OnConnectStateChanged;
        private CamMonitor_callback_func_DblClick _DblClick;
        private CamMonitor_callback_func_MouseDown _MouseDown;
        private CamMonitor_callback_func_OnVideoFrame _OnVideoFrame;
        private CamMonitor_callback_func_MouseUp _MouseUp;
        private CamMonitor_callback_func_MouseMove _MouseMove;
        private CamMonitor_callback_func_MonitorEvent _MonitorEvent;
        private CamMonitor_callback_func_OnVideoFrameEx _OnVideoFrameEx;
        private CamMonitor_callback_func_OnUserTimeEnter _OnUserTimeEnter;
        private CamMonitor_callback_func_OnCameraSetup _OnCameraSetup;
        private CamMonitor_callback_func_OnLayoutSwitched _OnLayoutSwitched;
        private CamMonitor_callback_func_OnGotCamInfo _OnGotCamInfo;
        private CamMonitor_callback_func_OnGotCamInfo _OnChangeCamInfo;
        private CamMonitor_callback_func_SaveSettings _OnSaveSettings;
        private CamMonitor_callback_func_LoadSettings _OnLoadSettings;

        /// <summary>
        /// Id of the native object; 0 means none exists.
        /// </summary>
        private long _handle;
        private long _formClosingHoldHandle;
        /// <summary>
        /// Set by a size change that happened before the native object existed.
        /// </summary>
        private bool _needResize;
        private INativeCamMonitor _nativeCamMonitor;
        /// <summary>
        /// True only while callbacks are registered, so ResetCallbacks does nothing twice.
        /// </summary>
        private bool _needResetCallbacks;
        /// <summary>
        /// Kept so ReloadCamMonitorNative can rebuild the native object with the same token and
        /// settings flag.
        /// </summary>
        private string _accessTokenCashed;
        private bool _enableSettingsModalCashed;
        private IContainer components;

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibraryEx(String fileName, IntPtr hFile, int flags);

        public class CamMonitorLibNotFoundException : Exception
        {
            public CamMonitorLibNotFoundException() : base() { }

            public CamMonitorLibNotFoundException(String message) : base(message) { }

            public CamMonitorLibNotFoundException(String message, Exception innerException) : base(message, innerException) { }
        }

        private static string GetModulesPath(string solutionDir)
        {
            // IntPtr.Size of 4 means a 32-bit process. With a root of D\ a 64-bit process gets
            // D\Modules64\. The root must end with a separator, and an empty root gives an empty
            // path.
            if (IntPtr.Size == 4)
            {
                if (!string.IsNullOrEmpty(solutionDir))
                    return solutionDir + @"Modules\";
            }
            else
            {
                if (!string.IsNullOrEmpty(solutionDir))
                    return solutionDir + @"Modules64\";
            }
            return string.Empty;
        }

        private static IntPtr LoadDLL(string modulesPath)
        {
            string dllFileName = IntPtr.Size == 4 ? "CamMonitorNative_x86.dll" : "CamMonitorNative_x64.dll";
            // First tries the plain file name through the default DLL search order.
            IntPtr handle = LoadLibraryEx(dllFileName, IntPtr.Zero, 0);
            if (handle == IntPtr.Zero && Directory.Exists(modulesPath))
            {
                // Then loads the full path, letting the DLL's dependencies resolve from its own
                // directory.
                handle = LoadLibraryEx(Path.Combine(modulesPath, dllFileName), IntPtr.Zero,
                    LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR | LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);
            }
            if (handle == IntPtr.Zero)
                throw new CamMonitorLibNotFoundException("Couldn't find a CamMonitor DLL file to load.");
            return handle;
        }

        private static INativeCamMonitor LoadNativeLib(string path)
        {
            return NativeCamMonitorVersionedLoader.GetSDK(LoadDLL(path));
        }

        private static INativeCamMonitor LoadNativeLibByRegPath()
        {
            try
            {
                // Any failure, including a missing registry value or DLL, gives null instead of an
                // exception.
                return LoadNativeLib(GetModulesPath(SmallRegistry.GetValue(REG_ENTRY_MODULE_PATH, string.Empty)));
            }
            catch
            {
                return null;
            }
        }

        internal static INativeCamMonitor TryLoadNativeLib()
        {
            try
            {
                // The install path from settings is preferred; the registry is used when it is
                // empty or when this step throws.
                string path = GetModulesPath(ModulePathFinder.RootSettings.InstallPath);
                if (!string.IsNullOrEmpty(path))
                    return LoadNativeLib(path);
                return LoadNativeLibByRegPath();
            }
            catch
            {
                return LoadNativeLibByRegPath();
            }
        }

        #region Design-Support & Utils

        public void InitWork()
        {
            // At design time no native library is loaded and the existing object is kept. When no
            // library loads, a design object stands in: the existing one, or a new one after Detach.
            if (!LicenseManager.UsageMode.Equals(LicenseUsageMode.Designtime))
            {
                _nativeCamMonitor = TryLoadNativeLib() ?? _nativeCamMonitor ?? new NativeCamMonitorDesign();
            }
        }

        public void PreDispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // ResetCallbacks must come before Detach, since unregistering needs _handle and
            // _nativeCamMonitor, which Detach clears.
            ResetCallbacks();
            Detach();
            BackColor = Color.FromKnownColor(KnownColor.LightSteelBlue);
        }

        public void ReloadCamMonitorNative()
        {
            // Relink proc pointers
            InitWork();
            InitCamMonitorNative();
            // ResetCallbacks nulls all the delegates together, so one null field shows they all
            // need recreating; a plain handle recreation leaves them set.
            if (_OnConnectStateChanged == null)
                InitCallbackDelegates();
            InitCamMonitorNativeFuncs(true);
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        private void InitCamMonitorNativeFuncs(bool needSetCashedValue)
        {
            // Marks callbacks as registered so teardown unregisters them.
            _needResetCallbacks = true;

            #region Designer Mode property-set routine [init property getters and properties in process]

            // The design object gets no native getters and setters, so its values stay cached.
            if (!_nativeCamMonitor.IsDesignerMode)
            {
                _OverlayModeGs.InitGetSetInProcs(_handle,
                    _nativeCamMonitor.Call_CamMonitor_get_OverlayMode,
                    _nativeCamMonitor.Call_CamMonitor_set_OverlayMode);
                _CamMenuOptionsGs.InitGetSetInProcs(_handle,
                    _nativeCamMonitor.Call_CamMonitor_get_CamMenuOptions,
                    _nativeCamMonitor.Call_CamMonitor_set_CamMenuOptions);
                _CamButtonsOptionsGs.InitGetSetInProcs(_handle,
                    _nativeCamMonitor.Call_CamMonitor_get_CamButtonsOptions,
                    _nativeCamMonitor.Call_CamMonitor_set_CamButtonsOptions);
                _MainPanelOptionsGs.InitGetSetInProcs(_handle,
                    _nativeCamMonitor.Call_CamMonitor_get_MainPanelOptions,
                    _nativeCamMonitor.Call_CamMonitor_set_MainPanelOptions);
                _CamMenuProcessingOptionsGs.InitGetSetInProcs(_handle,
                    _nativeCamMonitor.Call_CamMonitor_get_CamMenuProcessingOptions,
                    _nativeCamMonitor.Call_CamMonitor_set_CamMenuProcessingOptions);
                _RestoreModeTimeoutGs.InitGetSetInProcs(_handle,
                    _nativeCamMonitor.Call_CamMonitor_get_RestoreModeTimeout,
                    _nativeCamMonitor.Call_CamMonitor_set_RestoreModeTimeout);
                _KeysOptionsGs.InitGetSetInProcs(_handle,
                    _nativeCamMonitor.Call_CamMonitor_get_KeysOptions,
                    _nativeCamMonitor.Call_CamMonitor_set_KeysOptions);
                _ContextMenuModeGs.InitGetSetInProcs(_handle,
                    _nativeCamMonitor.Call_CamMonitor_get_ContextMenuMode,
                    _nativeCamMonitor.Call_CamMonitor_set_ContextMenuMode);
            }

            #endregion

            // Register all callback functions
            _nativeCamMonitor.Call_CamMonitor_RegisterReadyStateChangeHandler(_handle, _ReadyStateChange);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnMsgReceiveHandlerSafe(_handle, _OnMsgReceive);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnCamListChangeHandler(_handle, _OnCamListChange);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnConnectStateChangedHandler(_handle, _OnConnectStateChanged);
            _nativeCamMonitor.Call_CamMonitor_RegisterDblClickHandler(_handle, _DblClick);
            _nativeCamMonitor.Call_CamMonitor_RegisterMouseDownHandler(_handle, _MouseDown);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnVideoFrameHandler(_handle, _OnVideoFrame);
            _nativeCamMonitor.Call_CamMonitor_RegisterMouseUpHandler(_handle, _MouseUp);
            _nativeCamMonitor.Call_CamMonitor_RegisterMouseMoveHandler(_handle, _MouseMove);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnMonitorEventHandler(_handle, _MonitorEvent);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnVideoFrameExHandler(_handle, _OnVideoFrameEx);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnUserTimeEnterHandler(_handle, _OnUserTimeEnter);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnCameraSetupHandler(_handle, _OnCameraSetup);
            // Handle forces the window handle to exist and gives it to the native object.
            _nativeCamMonitor.Call_CamMonitor_set_OnLoad(_handle, Handle);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnLayoutSwitchedSafe(_handle, _OnLayoutSwitched);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnGotCamInfo(_handle, _OnGotCamInfo);
            _nativeCamMonitor.Call_CamMonitor_RegisterOnChangeCamInfo(_handle, _OnChangeCamInfo);
            if (_needResize)
            {
                _needResize = false;
                // Applies a size change that arrived while _handle was 0.
                _nativeCamMonitor.Call_CamMonitor_OnSize(_handle, Size.Width, Size.Height);
            }

            // Sets the lazy initialized field values into the native object
            _OverlayModeGs.SetCashedValue();
            _CamMenuOptionsGs.SetCashedValue();
            _CamButtonsOptionsGs.SetCashedValue();
            _MainPanelOptionsGs.SetCashedValue();
            _CamMenuProcessingOptionsGs.SetCashedValue();
            _RestoreModeTimeoutGs.SetCashedValue();
            _KeysOptionsGs.SetCashedValue();
            _ContextMenuModeGs.SetCashedValue();
        }

        private void InitCamMonitorNative()
        {
            // The native side may return a color to use instead of the current BackColor.
            Color? color = _nativeCamMonitor.ChangeColor(BackColor);
            if (color.HasValue) BackColor = color.Value;
            var settings = new NativeCamMonitorSettings()
            {
                m_enableSettingsModal = _enableSettingsModalCashed
            };

            // The new id replaces _handle; every later native call uses it.
            _handle = _nativeCamMonitor.Call_CamMonitor_ctor(_accessTokenCashed, settings);
        }

        private void ResetCallbacks()
        {
            if (!_needResetCallbacks)
                return;
            if (_nativeCamMonitor != null)
            {
                // Unregister callback functions
                _nativeCamMonitor.Call_CamMonitor_RegisterReadyStateChangeHandler(_handle, null);
                // Passing null unregisters each callback before the delegate fields are cleared,
                // so native code no longer holds them.
                _nativeCamMonitor.Call_CamMonitor_RegisterOnMsgReceiveHandlerSafe(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterOnCamListChangeHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterOnConnectStateChangedHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterDblClickHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterMouseDownHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterOnVideoFrameHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterMouseUpHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterMouseMoveHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterOnMonitorEventHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterOnVideoFrameExHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterOnUserTimeEnterHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterOnCameraSetupHandler(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterOnLayoutSwitchedSafe(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterOnGotCamInfo(_handle, null);
                _nativeCamMonitor.Call_CamMonitor_RegisterOnChangeCamInfo(_handle, null);
            }

            // Nulling references
            _ReadyStateChange = null;
            _OnMsgReceive = null;
            _OnCamListChange = null;
            _OnConnectStateChanged = null;
            _DblClick = null;
            _MouseDown = null;
            _OnVideoFrame = null;
            _MouseUp = null;
            _MouseMove = null;
            _MonitorEvent = null;
            _OnVideoFrameEx = null;
            _OnUserTimeEnter = null;
            _OnCameraSetup = null;
            _OnLayoutSwitched = null;
            _OnGotCamInfo = null;
            _OnChangeCamInfo = null;

            // Resetting lazily initialized field values
            _OverlayModeGs.Reset();
            _CamMenuOptionsGs.Reset();
            _CamButtonsOptionsGs.Reset();
            _MainPanelOptionsGs.Reset();
            _CamMenuProcessingOptionsGs.Reset();
            _RestoreModeTimeoutGs.Reset();
            _KeysOptionsGs.Reset();
            _ContextMenuModeGs.Reset();

            _needResetCallbacks = false;
        }

        public DestroyMonitorHandler CreateDestroyMonitorHandler()
        {
            // The returned handler wraps the current native monitor and has Load called on it
            // before it is returned.
            var res = new DestroyMonitorHandler(_nativeCamMonitor);
            res.Load();
            return res;
        }

        protected override void Dispose(bool disposing)
        {
            // Native teardown runs before the base control is disposed.
            PreDispose(disposing);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the Load and SizeChanged handlers that drive callback registration and resizing.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CamMonitorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CamMonitorControl";
            this.Load += new System.EventHandler(this.CamMonitorControl_Load);
            this.SizeChanged += new System.EventHandler(this.CamMonitorControl_SizeChanged);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
