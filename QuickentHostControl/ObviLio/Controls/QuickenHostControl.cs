namespace ObviLio.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;

    using Intuit.Dalvevik.Map.Messages;
    using Intuit.Dalvevik.Quicken.Interface.Commanding;

    using InsideQuicken;

    using Panel = System.Windows.Forms.Panel;
    using Message = System.Windows.Forms.Message;
    using QuickenInteropNS;
    using ObviLio.Helpers;
    using KeyEventArgs = System.Windows.Input.KeyEventArgs;

    /// <summary>
    /// WPF interface to Quicken.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    [TemplatePart(Name = "PART_OuterGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_WinFormsHost", Type = typeof(System.Windows.Forms.Integration.WindowsFormsHost))]
    public class QuickenHostControl : Control
    {
        #region Variables

        /// <summary>
        /// Path to QW DLL.
        /// </summary>
        private const string QWMAIN_DLL_NAME = "QWMain.dll";

        /// <summary>
        ///  Path to QW Utilities DLL.
        /// </summary>
        private const string QWUTIL_DLL_NAME = "QWUtil.dll";

        /// <summary>
        ///	Name of host part.
        /// </summary>
        private const string PART_WINFORMS_HOST_NAME = "PART_WinFormsHost";

        /// <summary>
        /// Error messages.
        /// </summary>
        private const string INCORRECT_TEMPLATE_MESSAGE = "Template part {0} is not the correct type.";

        /// <summary>
        ///	Name of border part.
        /// </summary>
        private const string PART_BORDER_NAME = "PART_Border";

        /// <summary>
        ///	Name of outer grid part.
        /// </summary>
        private const string PART_OUTER_GRID = "PART_OuterGrid";

        /// <summary>
        ///	Name of the Quicken handle dependency property.
        /// </summary>
        private const string QUICKEN_HOST_HANDLE_PROPERTY_NAME = "QuickenHostHandle";

        /// <summary>
        ///	Name of the host control offset dependency property.
        /// </summary>
        private const string HOST_CONTROL_OFFSET_PROPERTY_NAME = "HostControlOffset";

        /// <summary>
        ///	Specify window placement x position.
        /// </summary>
        private const Int32 XPlacementPosition = 0;

        /// <summary>
        ///	Specify window placement y position.
        /// </summary>
        private const Int32 YPlacementPosition = 0;

        /// <summary>
        ///	Name of the debug mode dependency property.
        /// </summary>
        private const string DEBUG_MODE_PROPERTY_NAME = "DebugMode";

        /// <summary>
        /// The main toolbar class name.
        /// </summary>
        private const string MAIN_TOOLBAR_CLASS_NAME = "QW_MAIN_TOOLBAR";

        /// <summary>
        /// The property name used for input bindings.
        /// </summary>
        private const string INPUT_BINDINGS_PROPERTY_NAME = "InputBindingElement";

        /// <summary>
        /// Zero handle exit code.
        /// </summary>
        private const int ZERO_HANDLE_EXIT_CODE = 0;

        /// <summary>
        ///	Name of the managed handle dependency property.
        /// </summary>
        private const string QUICKEN_MANAGED_HANDLE_NAME = "QuickenManagedHandle";

        /// <summary>
        /// Sleep time in milliseconds for the idle thread. It checks if the main thread is idle and send idle message
        /// to the main window.
        /// </summary>
        private const int IDLE_THREAD_SLEEP_MILLISECONDS = 1000;

        /// <summary>
        /// Sleep time in milliseconds for the idle thread when the dispatcher is busy.
        /// </summary>
        private const int WAIT_THREAD_SLEEP_MILLISECONDS = 4000;

        /// <summary>
        /// Name of accessibilty property.
        /// </summary>
        private const string EnableAccessibilityPropertyName = "EnableAccessibility";

        /// <summary>
        /// Dependency property for the unmanaged handle.
        /// </summary>
        public static readonly DependencyProperty QuickenHostHandleProperty;

        /// <summary>
        /// Dependency property for the host control offset.
        /// </summary>
        public static readonly DependencyProperty HostControlOffsetProperty;

        /// <summary>
        /// Dependency property for the debug mode.
        /// </summary>
        public static readonly DependencyProperty DebugModeProperty;

        /// <summary>
        /// Dependency property for the input bindings.
        /// </summary>
        public static readonly DependencyProperty InputBindingElementProperty;
 
        /// <summary>
        /// Dependency property for the managed handle.
        /// </summary>
        public static readonly DependencyProperty QuickenManagedHandleProperty;

        /// <summary>
        /// Dependency property for the accessibility mode.
        /// </summary>
        public static readonly DependencyProperty EnableAccessibilityProperty;
       
	    /// <summary>
	    /// Delegate used for keyboard events.
	    /// </summary>
	    private static readonly NativeMethodsHelper.MessageDelegate KeyboardDelegate;

	    /// <summary>
	    /// Id of the hook.
	    /// </summary>
	    private static readonly IntPtr HookID = IntPtr.Zero;

	    /// <summary>
	    /// QW Hosted Control.
	    /// </summary>
	    private static QuickenHost _host;

	    /// <summary>
	    /// Handle of the main window.
	    /// </summary>	
	    private static IntPtr _mainWindowHandle;

	    /// <summary>
	    /// Hosted Control Offset Size.
	    /// </summary>
	    private static int hostControlOffset;

	    /// <summary>
	    /// Shortcut keys with UI elements to bind with.
	    /// </summary>
	    private static UIElement _inputBindingElement;

	    /// <summary>
	    /// Quicken toolbar menu items.
	    /// </summary>
	    private static readonly QMenu QMenu;

	    /// <summary>
	    /// Maximum toolbar height.
	    /// </summary>
	    private int _maxToolbarHeight;

	    /// <summary>
	    /// Outer grid of the template.
	    /// </summary>
	    private Grid _outerGrid;

	    /// <summary>
	    /// Panel instance that hosts this control in WPF.
	    /// </summary>
	    private Panel _panel;

	    /// <summary>
	    /// Command line arguments.
	    /// </summary>
	    private string _arguments;

        /// <summary>
        /// Indicates if break should be placed into the CEF Message Loop.
        /// </summary>
        public static bool StopRunningCefMessageLoop;
        #endregion

        #region External Functions

        /// <summary>
        /// Allows us to override the QW main windows procedure and provide control to us
        /// so we can handle messages in a .NET application.
        /// </summary>
        /// <param name="hWnd">Handle of window to process with custom window proc</param>
        /// <param name="message">Message that arrived at the window</param>
        /// <param name="wParam">First parameter</param>
        /// <param name="lParam">Second parameter</param>
        /// <returns></returns>
        [DllImport(QWMAIN_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int DummyMainWndProc(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Set accessibility property of CWinWindow on the QW plus
        /// </summary>
        /// <param name="accessibilityMode">accessibility mode true|false</param>       
        [DllImport(QWUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetAccessibilityProperty(bool accessibilityMode);

        /// <summary>
        /// Set accessibility property of CWinWindow on the QW plus
        /// </summary>
        /// <param name="inIAMAccessibilityMode">inIAMAccessibilityMode true|false</param>       
        [DllImport(QWUTIL_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetInIAMAccessibilityMode(bool inIAMAccessibilityMode);
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="QuickenHostControl"/> class.
        /// </summary>
        static QuickenHostControl()
        {
            QuickenHostHandleProperty = DependencyProperty.Register(QUICKEN_HOST_HANDLE_PROPERTY_NAME, typeof(IntPtr), typeof(QuickenHostControl), new PropertyMetadata(default(IntPtr)));
            HostControlOffsetProperty = DependencyProperty.Register(HOST_CONTROL_OFFSET_PROPERTY_NAME, typeof(double), typeof(QuickenHostControl), new PropertyMetadata(0.0, OnHostControlOffsetPropertyChanged));
            DebugModeProperty = DependencyProperty.Register(DEBUG_MODE_PROPERTY_NAME, typeof(bool), typeof(QuickenHostControl), new PropertyMetadata(false, OnDebugModePropertyChanged));
            InputBindingElementProperty = DependencyProperty.Register(INPUT_BINDINGS_PROPERTY_NAME, typeof(UIElement), typeof(QuickenHostControl), new UIPropertyMetadata(null, OnInputBindingElementPropertyChanged));
            QuickenManagedHandleProperty = DependencyProperty.Register(QUICKEN_MANAGED_HANDLE_NAME, typeof(IntPtr), typeof(QuickenHostControl), new UIPropertyMetadata(IntPtr.Zero));
            EnableAccessibilityProperty = DependencyProperty.Register(EnableAccessibilityPropertyName, typeof(bool), typeof(QuickenHostControl), new PropertyMetadata(false, OnEnableAccessibilityPropertyChanged));
            // Keeping the hook callback in a static field keeps the delegate reachable for as long
            // as native code may call it; a delegate held only by the marshaled pointer could be
            // collected.
            KeyboardDelegate = OnKeyboardMessageReceivedCallback;
            StopRunningCefMessageLoop = false;
            // The default template is looked up by this type and must supply the three named
            // parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QuickenHostControl), new FrameworkPropertyMetadata(typeof(QuickenHostControl)));
            // One QMenu is shared by all instances; it supplies toolbar gestures and the country
            // check in the message filter.
            QMenu = new QMenu();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickenHostControl"/> class.
        /// </summary>
        public QuickenHostControl()
        {
            // Splitting on spaces and joining with single spaces rebuilds the command line
            // exactly, executable path included. So _arguments equals Environment.CommandLine
            // whenever it contains a space, and is empty otherwise.
            var arguments = Environment.CommandLine.Split(' ');
            _arguments = arguments.Length > 1 ? arguments.Aggregate((x, y) => x + " " + y) : string.Empty;
        }

		#endregion

		#region Public Properties

        /// <summary>
        /// Stored on the application's main window, not on this control, so the static hook and
        /// ForceResizeOfHost share one value; MainWindow must exist when this is used.
        /// </summary>
        public static bool InAccessibilityMode
        {
            get
            {
                return (bool)Application.Current.MainWindow.GetValue(EnableAccessibilityProperty);
            }

            set
            {
                Application.Current.MainWindow.SetValue(EnableAccessibilityProperty, value);
                // The WPF value is set before the native flag.
                SetAccessibilityProperty(value);
            }
        }

        /// <summary>
        /// Also kept on the main window, separate from the instance DebugMode that
        /// ForceResizeOfHost reads.
        /// </summary>
        public static bool InDebugMode
        {
            get
            {
                return (bool)Application.Current.MainWindow.GetValue(DebugModeProperty);
            }

            set
            {
                Application.Current.MainWindow.SetValue(DebugModeProperty, value);
            }
        }

        /// <summary>
        /// Write-only; the value goes straight to native code and is not kept here.
        /// </summary>
        public static bool InIAMAccessibilityMode
        {
            set
            {
                SetInIAMAccessibilityMode(value);
            }
        }

        public IntPtr QuickenHostHandle
		{
			get
			{
				return (IntPtr)GetValue(QuickenHostHandleProperty);
			}

			set
			{
				SetValue(QuickenHostHandleProperty, value);
			}
		}

        /// <summary>
        /// Holds the main window's handle, while QuickenHostHandle holds the native host window's;
        /// both are set only when the window is embedded.
        /// </summary>
        public IntPtr QuickenManagedHandle
		{
			get
			{
				return (IntPtr)GetValue(QuickenManagedHandleProperty);
			}

			set
			{
				SetValue(QuickenManagedHandleProperty, value);
			}
		}

        public bool DebugMode
        {
            get
            {
                return (bool)GetValue(DebugModeProperty);
            }

            set
            {
                SetValue(DebugModeProperty, value);
            }
        }

        public double HostControlOffset
        {
            get
            {
                return (double)GetValue(HostControlOffsetProperty);
            }

            set
            {
                SetValue(HostControlOffsetProperty, value);
            }
        }

        public UIElement InputBindingElement
        {
            get
            {
                return (UIElement)GetValue(InputBindingElementProperty);
            }

            set
            {
                SetValue(InputBindingElementProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the input modifier key to match for performing the bind actions.
        /// </summary>
        /// <value>The input modifier key.</value>
        public string InputModifierKeyPropertyName { get; set; }

        /// <summary>
        /// Gets or sets the input key to match for performing the bind actions.
        /// </summary>
        /// <value>The input key.</value>
        public string InputKeyPropertyName { get; set; }

        /// <summary>
        /// Gets or sets the menu item input command property name of the trigger command of the menu item bind to the unmanaged TBItem class.
        /// </summary>
        /// <value>The input command property name of the menu item.</value>
        public string MenuItemInputCommandPropertyName { get; set; }

        /// <summary>
        /// Read once when the template is applied; later changes do not reach the existing host.
        /// </summary>
        public StartupType HostStartupType { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Emulates Windows Start up arguments.
        /// </summary>
        /// <param name="args">List of command line arguments</param>
        public void SendArguments(IList<string> args)
        {
            // An empty list sends nothing, and with no host yet the arguments are dropped.
            if (args.Count < 1)
            {
                return;
            }

            if (_host != null)
            {
                // Options starting with "-" are passed bare and everything else is wrapped in
                // quotes, each followed by a space; ["-o", "a b"] becomes "-o \"a b\" ".
                var argumentsBuilder = string.Empty;

                foreach (var text in args)
                {
                    if (text.StartsWith("-"))
                    {
                        argumentsBuilder += text;
                        argumentsBuilder += " ";
                    }
                    else
                    {
                        argumentsBuilder += "\"" + text;
                        argumentsBuilder += "\"";
                        argumentsBuilder += " ";
                    }
                }

                _host.SendCommandLineArguments(argumentsBuilder);
            }
        }
        #endregion

        #region Private Methods
    
        /// <summary>Poll the OS while app is starting up to determine when it's appropriate to 
        /// send idle messages.</summary>
        private static void DoDispatcherIdleWork(object state)
        {
            // Runs on the thread pool and requeues itself on every path, so polling goes on for
            // the life of the process unless a call throws. Each pass waits 1 s; until the managed
            // idle pump reports ready it waits 4 s more and sends nothing.
            Thread.Sleep(IDLE_THREAD_SLEEP_MILLISECONDS);
            if (!CQWAppManager.Instance().GetManagedIdlePumpState())
            {
                Thread.Sleep(WAIT_THREAD_SLEEP_MILLISECONDS);
                ThreadPool.QueueUserWorkItem(DoDispatcherIdleWork);
                return;
            }

            if (_host.Handle != IntPtr.Zero)
            {
                // SendMessage blocks this pool thread until the window's own thread handles the
                // message, so a busy UI thread stalls the poller rather than queuing messages.
                // Each pass sends two idle messages, first with wParam 2, then 0.
                NativeMethodsHelper.SendMessage(_host.Handle, NativeMethodsHelper.WM_ENTERIDLE, (IntPtr) 2,	 (IntPtr) 0);
                NativeMethodsHelper.SendMessage(_host.Handle, NativeMethodsHelper.WM_ENTERIDLE, (IntPtr) 0, (IntPtr) 0);
            }
            ThreadPool.QueueUserWorkItem(DoDispatcherIdleWork);
       }
        #endregion

        #region Event Handlers

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Created the Host control instance first
            _host = new QuickenHost(_arguments, Convert.ToInt32(HostStartupType));
            // _host is static: each template application replaces it for every instance and for
            // the static message filter, keyboard hook and idle poller.
            _host.MessageHook += OnHostMessageHook;
            
            // WindowInteropHelper gives a zero handle if the main window has no HWND yet; while it
            // stays zero the hook never routes keys to main-window bindings.
            _mainWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;

            // Get template parts.    
            var hostPart = GetTemplateChild(PART_WINFORMS_HOST_NAME) as System.Windows.Forms.Integration.WindowsFormsHost;
            var border = GetTemplateChild(PART_BORDER_NAME) as Border;                    
            _outerGrid = GetTemplateChild(PART_OUTER_GRID) as Grid;

            // The template parts are validated only after the host has been created and its
            // message hook attached.
            if (hostPart == null)
            {
                throw new InvalidOperationException(string.Format(INCORRECT_TEMPLATE_MESSAGE, PART_WINFORMS_HOST_NAME));
            }

            if (border == null)
            {
                throw new InvalidOperationException(string.Format(INCORRECT_TEMPLATE_MESSAGE, PART_BORDER_NAME));
            }

            if (_outerGrid == null)
            {                
                throw new InvalidOperationException(string.Format(INCORRECT_TEMPLATE_MESSAGE, PART_OUTER_GRID));
            }

            // Hook up the host policy.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // This runs later on the dispatcher. If the WinForms host has no child, or its
                // child is not a Panel, nothing is embedded and no error is raised.
                if (hostPart.Child == null)
                {
                  return;  
                }
          
                _panel = hostPart.Child as Panel;
                if (_panel == null)
                {
                    return;
                }

                // Everything that embeds the native window runs only when assigning the host to
                // the border throws: reparenting, frame removal, message filter, keyboard hook,
                // showing, StartupUI, idle polling and the handle properties. If the assignment
                // succeeds, none of it happens.
                try
                {

                    // Attempt to assign the host control to the border's child. After we do this we know we have the tab order for free.
                    border.Child = _host;
                }
                catch (Exception)
                {
                    // In and error has been thrown attempting to parent the host control, time to quit from Quicken.  
                    if (_host.Handle == IntPtr.Zero && Application.Current != null)
                    {
                         // A zero handle means the native window was never created, so the
                         // application is asked to shut down with exit code 0.
                         Application.Current.Shutdown(ZERO_HANDLE_EXIT_CODE);
                    }

                    // Remove the border from the grid.
                    _outerGrid.Children.Remove(border);

                    // Layout stays suspended until ResumeLayout(true) in the queued callback
                    // below, so the panel does not lay out the reparented window before
                    // ForceResizeOfHost has placed it.
                    _panel.SuspendLayout();


                    // Host the control each Window
                    NativeMethodsHelper.SetParent(_host.Handle, _panel.Handle);

                    // This removes the window's title bar and frame styles.
                    int lStyle = NativeMethodsHelper.GetWindowLong(_host.Handle, NativeMethodsHelper.GWL_STYLE);
                    // Only the caption, thick-frame and the three other listed bits are cleared;
                    // every other style bit is kept, so the window sits borderless inside the
                    // panel.
                    lStyle = lStyle &
                             (~NativeMethodsHelper.WS_CAPTION) &
                             (~NativeMethodsHelper.WS_THICKFRAME) &
                             (~0x00080000) &
                             (~0x02000000) &
                             (~0x04000000);

                    NativeMethodsHelper.SetWindowLong(_host.Handle, NativeMethodsHelper.GWL_STYLE, lStyle);

                                        // Important: do those things after the window has shown, otherwise, QW may not display                                  
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // Add a message filter so we can add ourselves to the managed message callback.
                        System.Windows.Forms.Application.AddMessageFilter(new MessageFilter { Callback = OnMessageReceived });

                        // Hook into the keyboard events
                        NativeMethodsHelper.SetWindowsHookEx(13, KeyboardDelegate, Marshal.GetHINSTANCE(System.Reflection.Assembly.GetEntryAssembly().GetModules()[0]), 0);
                       
                        // Sizing before ShowWindow means the window first appears already
                        // positioned in the panel.
                        ForceResizeOfHost();
    	                
                        NativeMethodsHelper.ShowWindow(_host.Handle, NativeMethodsHelper.SW_SHOW);

                        _panel.ResumeLayout(true);
                        _host.StartupUI();

                        // The idle poller is queued only after StartupUI has returned.
                        ThreadPool.QueueUserWorkItem(DoDispatcherIdleWork);
                    }));
                                        
                    // These assignments run before the queued callback above, so the handle
                    // properties are set before the message filter and keyboard hook are
                    // installed.
                    QuickenManagedHandle = _mainWindowHandle;
                    QuickenHostHandle = _host.Handle;
                }
            }));
        }

        /// <summary>
        /// Set the unmanaged toolbar's styles.
        /// </summary>
        /// <param name="style">
        /// The style.
        /// </param>
        private void SetUnmanagedToolbarStyle(int style)
        {
            // Collects every child window of the host whose class is the main toolbar class.
            var windowList = (from x in NativeMethodsHelper.GetChildWindows(_host.Handle) select new KeyValuePair<IntPtr, string>(x, NativeMethodsHelper.GetWindowClassName(x))).ToList();
            var toolbarItems = (from x in windowList where x.Value == MAIN_TOOLBAR_CLASS_NAME select x).ToList();

            // Reset so that with no toolbar the height ends at 0; heights are read after
            // restyling, in screen pixels.
            _maxToolbarHeight = 0;
            NativeMethodsHelper.RECT rect;
            foreach (var toolbar in toolbarItems)
            {
                // The style is replaced outright, not combined with the existing bits.
                NativeMethodsHelper.SetWindowLong(toolbar.Key, NativeMethodsHelper.GWL_STYLE, style);

	            NativeMethodsHelper.GetWindowRect(toolbar.Key, out rect);
                var height = rect.Bottom - rect.Top;

                if (_maxToolbarHeight < height)
                {
                    _maxToolbarHeight = height;
                }
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Trigger a size change, meaning we want to force the unmanaged detail to render itself
            // in WPF properly: http://social.msdn.microsoft.com/Forums/en-US/wpf/thread/d8429a1b-2683-4623-96f2-d41249d61940
            ForceResizeOfHost();
        }

	    /// <summary>
	    /// Force the host to resize.
	    /// </summary>
	    private void ForceResizeOfHost()
	    {
		    // Returns quietly until the host exists and has a window, so early size and property
		    // changes do nothing; the resize done while embedding picks up the current values.
		    if (_host == null || _host.Handle == IntPtr.Zero)
		    {
			    return;
		    }

		    var size = ConvertPixel(HostControlOffset, true);
            // DebugMode is this control's value, while InAccessibilityMode reads the main window's
            // value.
            var apartToolbar = DebugMode || InAccessibilityMode;
		    // With offset 10 at 96 DPI and a 30-pixel toolbar, the host is placed at y = -40 and
		    // made 40 pixels taller than the panel's client area, pushing those rows above the
		    // visible area. In debug or accessibility mode it fills the panel exactly.
		    var lTop = -(apartToolbar ? 0 : size + _maxToolbarHeight);
		    // _maxToolbarHeight is zero until SetUnmanagedToolbarStyle has measured the toolbars.
		    var height = _panel.ClientSize.Height + (apartToolbar ? 0 : size + _maxToolbarHeight);

		    // force the resize of position so we don't have the hosted control cut out off the window.
		    NativeMethodsHelper.SetWindowPos(_host.Handle, IntPtr.Zero, XPlacementPosition, lTop, _panel.ClientSize.Width, height, 0x0014);
	    }


        /// <summary>
        /// Scales a value given at 96 DPI to the screen's DPI on the chosen axis and rounds any
        /// fraction up. At 120 DPI, 10 gives 1200 / 96 = 12.5, returned as 13; at 96 DPI, 10 gives
        /// exactly 10.
        /// </summary>
        private int ConvertPixel(double nActualPixels, bool bVertial)
        {
            int nScreenDPI = 96;

            double nReqDPI = nScreenDPI;
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                if (bVertial == true)
                   nReqDPI = graphics.DpiY;
                else
                   nReqDPI = graphics.DpiX;
            }

            double nPixels = (nActualPixels * nReqDPI);
            // The cast truncates nPixels before the integer division, and the remainder test on
            // the unrounded double adds one for any leftover, so 10.5 at 96 DPI yields 11.
            int nResult = (int)nPixels / nScreenDPI;

            // check if we do not completely fit into the
            // given pixels.
            if (nPixels % nScreenDPI != 0)
               nResult += 1;

            // return the value.
            return nResult;
        }

        /// <summary>
	    /// Runs when host placement done.
	    /// </summary>
	    /// <param name="hwnd">Handle to message</param>
	    /// <param name="msg">Message received</param>
	    /// <param name="wParam">First message parameter</param>
	    /// <param name="lParam">First message parameter</param>
	    /// <param name="handled">Handled value</param>
	    /// <returns>New handle of child window</returns>
	    private static IntPtr OnHostMessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
	    {
		    // Every message to the host window goes to the native procedure and is marked handled,
		    // so WinForms' own processing never runs for it; the int result is widened to IntPtr.
		    var ret = DummyMainWndProc(hwnd, msg, wParam, lParam);
		    handled = true;
		    return new IntPtr(ret);
	    }

	    /// <summary>
	    /// This method takes any pending system messages and pumps them into Quicken
	    /// so the message loop in Quicken can handle CEF messages while running the
	    /// WPFified version.
	    /// </summary>
	    /// <param name="m">Message to handle</param>
	    /// <returns>Indicator as to if the message is handled or not</returns>
	    private static bool OnMessageReceived(Message m)
	    {
            // Pumps the embedded browser loop on every message the filter sees, before any other
            // check, while QMenu.Country_US() is true and StopRunningCefMessageLoop is not set.
            if (QMenu.Country_US() && !StopRunningCefMessageLoop)
            {
                CQWAppManager.Instance().DoMessageLoop();
            }

            // Returning false lets WinForms dispatch the message normally; only this message id
            // sent to the main window is consumed.
            if (m.Msg != 0x020A)
		    {
			    return false;
		    }

            if (m.HWnd != _mainWindowHandle)
		    {
			    return false;
		    }

		    var x = NativeMethodsHelper.GetXParam((uint)m.LParam.ToInt32());
		    var y = NativeMethodsHelper.GetYParam((uint)m.LParam.ToInt32());

		    // If the user clicked on the Control, make sure the control receives keyboard messages.
		    var pnt = Application.Current.MainWindow.PointToScreen(new Point(0, 0));
		    // The hit area starts hostControlOffset below the main window's top-left; a window at
		    // (100, 50) sized 800 x 600 with offset 40 gives Rect(100, 90, 800, 560).
		    var window = new Rect(pnt.X, pnt.Y + hostControlOffset, Application.Current.MainWindow.ActualWidth, Application.Current.MainWindow.ActualHeight - hostControlOffset);
		    if (window.Contains(x, y))
		    {
			    NativeMethodsHelper.SetForegroundWindow(_host.Handle);
		    }

            // The message is consumed whether or not the point fell inside the area.
            return true;
	    }

	    /// <summary>
	    /// Called back to any function which handles keyboard events.
	    /// </summary>
	    /// <param name="nCode">Code to check against</param>
	    /// <param name="wParam">First param</param>
	    /// <param name="lParam">Second param</param>
	    /// <returns>Tied into return value of 'NativeMethodsHelper.CallNextHookEx'</returns>
	    private static IntPtr OnKeyboardMessageReceivedCallback(int nCode, IntPtr wParam, IntPtr lParam)
	    {
		    // Negative codes are passed on untouched. Every path except the close-on-Escape one
		    // ends in CallNextHookEx.
		    if (nCode >= 0 && NativeMethodsHelper.WM_KEYDOWN == (int)wParam)
		    {
			    var objKeyInfo = (NativeMethodsHelper.Kbdllhookstruct)Marshal.PtrToStructure(lParam, typeof(NativeMethodsHelper.Kbdllhookstruct));
			    var wForegroundWindow = NativeMethodsHelper.GetForegroundWindow();
			    var ultimateParent = NativeMethodsHelper.GetUltimateParent(wForegroundWindow);

			    // Check to see if the alt key was pressed
			    if (InAccessibilityMode && wForegroundWindow == _mainWindowHandle && Keyboard.Modifiers == ModifierKeys.Alt && _host.hostStartupType == (int)StartupType.Quicken)
			    {
				    NativeMethodsHelper.SetForegroundWindow(_host.Handle);
			    }

                // While a native menu or register edit menu is open, keys go to the next hook
                // without firing any bindings.
                if (CQWAppManager.Instance().GetIsMenuOpened() || CQWAppManager.Instance().GetIsRegEditMenuOpened())
				{
					return NativeMethodsHelper.CallNextHookEx(HookID, nCode, wParam, lParam);
				}

			    // check if this is ours or the dummy wnd proc.
			    if (_mainWindowHandle != IntPtr.Zero && ultimateParent == _mainWindowHandle)
			    {
                    //// Quicken main window is focused, check if any help window opened
                    if (KeyInterop.KeyFromVirtualKey(objKeyInfo.key) == Key.Escape)
                    {
                        var name = NativeMethodsHelper.GetWindowClassName(wForegroundWindow);
                        // A foreground window whose class name contains this marker is closed on
                        // Escape, and the key is not passed to the next hook.
                        if (name.Contains("32770"))
                        {
                            NativeMethodsHelper.SendMessage(wForegroundWindow, NativeMethodsHelper.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                            return NativeMethodsHelper.TrueValue;
                        }
                    }

				    var inputBindings = GetGesturesForInputBinding(objKeyInfo);
				    FireInputBindings(inputBindings);
			    }
		    }
		    else if (nCode >= 0 && 0x0104 == (int)wParam)
		    {
			    // For this message, bindings fire from any foreground window, but only outside
			    // accessibility mode; there the Alt key only moves the foreground between the main
			    // window and the host.
			    var objKeyInfo = (NativeMethodsHelper.Kbdllhookstruct)Marshal.PtrToStructure(lParam, typeof(NativeMethodsHelper.Kbdllhookstruct));
			    var inputBindings = GetGesturesForInputBinding(objKeyInfo).ToList();
			    var wForegroundWindow = NativeMethodsHelper.GetForegroundWindow();

                if(InAccessibilityMode)
                {
                    if (wForegroundWindow == _mainWindowHandle && Keyboard.Modifiers == ModifierKeys.Alt && _host.hostStartupType == (int)StartupType.Quicken)
                    {
                        NativeMethodsHelper.SetForegroundWindow(_host.Handle);
                    }
                }
                else if (inputBindings.Any())
			    {
                    FireInputBindings(inputBindings);
                }
			    else if(Keyboard.Modifiers == ModifierKeys.Alt && _host.hostStartupType == (int)StartupType.Quicken && NativeMethodsHelper.GetForegroundWindow() == _host.Handle)
			    {
				    NativeMethodsHelper.SetForegroundWindow(_mainWindowHandle);
			    }
		    }

		    return NativeMethodsHelper.CallNextHookEx(HookID, nCode, wParam, lParam);
	    }

	    /// <summary>
	    /// Fires the input bindings.
	    /// </summary>
	    /// <param name="inputBindings">The input bindings.</param>
	    private static void FireInputBindings(IEnumerable<InputBinding> inputBindings)
        {
            // CanExecute is checked inside the hook, while Execute is queued on the dispatcher so
            // the command runs after the hook has returned.
            foreach (var localBinding in inputBindings.Where(binding => binding.Command != null && binding.Command.CanExecute(binding.CommandParameter)))
		    {
                // The copy gives each queued lambda its own binding; under C# 4 rules a captured
                // foreach variable is shared, and every lambda would run the last binding.
                var binding = localBinding;
                Application.Current.Dispatcher.BeginInvoke((Action) (() => binding.Command.Execute(binding.CommandParameter)));
		    }
	    } 

        /// <summary>
        /// Gets the gestures for input binding.
        /// </summary>
        /// <param name="objKeyInfo">The obj key info.</param>
        /// <returns>The input bindings matching the pressed key and modifiers.</returns>
        private static IEnumerable<InputBinding> GetGesturesForInputBinding(NativeMethodsHelper.Kbdllhookstruct objKeyInfo)
        {
            // Without an InputBindingElement nothing matches, toolbar gestures included.
            if (_inputBindingElement == null)
            {
                return new List<InputBinding>();
            }

            var downKey = KeyInterop.KeyFromVirtualKey(objKeyInfo.key);

            // Toolbar gestures are rebuilt from QMenu on every key press, and each passes its menu
            // id to HandleMenuEvent.
            var toolbarInputBinding = _host != null
                                          ? from x in QMenu.GetToolbarGestureList()
                                            select
                                                new InputBinding(
                                                new DelegateCommand(
                                                    () => CQWAppManager.Instance().HandleMenuEvent(x.MenuId),
                                                    () => true),
                                                x.InputGestureModifier == ModifierKeys.None
                                                    ? (InputGesture)new KeyGesture(x.InputGestureKey)
                                                    : new KeyGesture(x.InputGestureKey, x.InputGestureModifier))
                                          : new List<InputBinding>();

            // Bind Win Form controls shortcut keys
            var winFormBinding = from x in _inputBindingElement.InputBindings.Cast<InputBinding>().Concat(toolbarInputBinding)
                                 where (x.Gesture as KeyGesture) != null && (x.Gesture as KeyGesture).Key == downKey
                                 && (x.Gesture as KeyGesture).Modifiers == Keyboard.Modifiers select x;

            // Materializing evaluates the query now, while Keyboard.Modifiers still matches this
            // key. A KeyGesture matches only on equal key and full modifier set, so Ctrl+Shift+S
            // does not trigger a Ctrl+S binding. Element bindings come before toolbar ones and are
            // queued first.
            return winFormBinding as InputBinding[] ?? winFormBinding.ToArray();
        }

        private static void OnHostControlOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    var control = d as QuickenHostControl;
		    if (control == null)
		    {
			    return;
		    }

		    // The static copy lets the static message filter read the offset. Convert.ToInt32
		    // rounds halves to even: 40.5 becomes 40, 41.5 becomes 42.
		    hostControlOffset = Convert.ToInt32(e.NewValue);
		    control.ForceResizeOfHost();
	    }

	    private static void OnDebugModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as QuickenHostControl;
            if (control == null)
	    	{
		    	return;
		    }
  
            // Acts only when set on a QuickenHostControl; setting the value on the main window
            // through InDebugMode does not resize the host.
            control.ForceResizeOfHost();
        }

	    private static void OnEnableAccessibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as QuickenHostControl;
            if (control == null)
            {
                return;
            }

            // Likewise, a value set on the main window through InAccessibilityMode does not resize
            // the host.
            control.ForceResizeOfHost();
        }

	    private static void OnInputBindingElementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    var control = d as QuickenHostControl;
		    if (control != null)
		    {
			    // Stored statically for the keyboard hook; the last instance to set it wins, and
			    // null turns off all bindings.
			    _inputBindingElement = e.NewValue as UIElement;
		    }
	    }
        #endregion
          
       /// <summary>
       /// The numeric values are passed to the native host and compared with its hostStartupType,
       /// so they must stay as they are.
       /// </summary>
       public enum StartupType 
       {
            Quicken = 0,
            QuickenConverter = 1,
            QuickenValidator = 2
       }
    }
}
