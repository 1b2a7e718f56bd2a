/*
 * Extends the Windows DWM glass frame into a WPF window's client area by the given margin and lets
 * the user drag the window by the top glass strip. The constructor either starts at once or waits
 * for the window's SourceInitialized event, because both the message hook and the DWM call need a
 * native window handle. StartGlass installs WndProc, which answers hit tests on the glass and
 * reacts when composition is switched on or off. GlassEnabled and Margin pass their changes
 * through UpdateGlass, which does nothing while glass is unavailable or the handle is missing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using CALBETOR.Utilities.Extensions;

namespace CALBETOR.Utilities.MVVM
{
    [Obsolete("Windows 8 does not have the glass effect any more.  Think about using a High Rez banner in place of Glass.")]
    public class AeroGlass
    {
        public const int HTCLIENT = 0x1;
        public const int HTCAPTION = 0x2;
        public const int WM_NCHITTEST = 0x0084;
        public const int WM_DWMCOMPOSITIONCHANGED = 0x031E;
        
        /// <summary>
        /// PreserveSig = false turns a failing HRESULT from these DWM calls into an exception. For
        /// DwmIsCompositionEnabled, the native out value becomes the bool return value.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(
                        IntPtr hwnd,
                        ref MARGINS margins);

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();

        public event EventHandler<GlassAvailabilityEventArgs> GlassAvailabilityChangedEvent;

        /// <summary>
        /// True if the OS version is v6 or greater (=Vista or Windows 7) and if Aero/DWM is enabled.
        /// </summary>
        public static bool IsGlassAvailable
        {
            // The OS version is checked first, so dwmapi.dll is only called on major version 6 or
            // later.
            get
            {
                // For Windows Vista or Windows 7
                if (Environment.OSVersion.Version.Major < 6)
                    return false;

                // Check if Aero/DWM is enabled
                if (!DwmIsCompositionEnabled())
                    return false;

                return true;
            }
        }
        
        public bool IsGlassActive
        {
            get
            {
                return this.GlassEnabled && AeroGlass.IsGlassAvailable;
            }
        }

        public bool IsGlassDragable
        {
            get;
            set;
        }

        private readonly Window m_Window;

        private Thickness m_Margin = new Thickness();

        public Thickness Margin
        {
            get
            {
                return m_Margin;
            }
            set
            {
                m_Margin = value;
                // While glass is disabled the margin is only stored; EnableGlass applies it.
                if (m_GlassEnabled)
                    UpdateGlass(m_Margin);
            }
        }

        private bool m_GlassEnabled = false;

        public bool GlassEnabled
        {
            get { return m_GlassEnabled; }
            set
            {
                // Only a real change has any effect. Enabling applies the stored Margin and
                // disabling shrinks the glass to zero. Before the window has a handle, this only
                // stores the flag, and StartGlass applies it later.
                if (m_GlassEnabled != value)
                {
                    m_GlassEnabled = value;
                    if (m_GlassEnabled)
                    {
                        EnableGlass();
                    }
                    else
                    {
                        DisableGlass();
                    }
                }
            }
        }
        
        public Predicate<Point> AllowPointToBeDragable { get; set; }

        public AeroGlass(Window window) : this(window, new Thickness(0))
        { }

        public AeroGlass(Window window, Thickness margin = new Thickness())
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            AllowPointToBeDragable = null;

            m_Window = window;
            m_Margin = margin;

            var windowHelper = new WindowInteropHelper(window);
            var hwndSource = windowHelper.Handle;

            // A zero handle means the window has no native source yet, so startup is put off until
            // SourceInitialized.
            if (hwndSource == IntPtr.Zero)
            {
                // window is not initialized

                m_Window.SourceInitialized += this.OnWindowSourceInitialized;
                GlassAvailabilityChangedEvent.SafeInvoke(this, new GlassAvailabilityEventArgs(false));
            }
            else
            {
                // window is already initialized

                this.StartGlass();
            }
        }

        private void StartGlass()
        {
            var windowHelper = new WindowInteropHelper(m_Window);
            var hwndSource = windowHelper.Handle;

            // The hook lets WndProc see hit-test and composition messages. The transparent
            // background is needed for the extended frame to show through the client area.
            HwndSource.FromHwnd(hwndSource).AddHook(this.WndProc);
            HwndSource.FromHwnd(hwndSource).CompositionTarget.BackgroundColor = Colors.Transparent;

            // This sets IsGlassDragable back to true even if a caller set it to false before the
            // window was initialized.
            IsGlassDragable = true;
            
            GlassAvailabilityChangedEvent.SafeInvoke(this, new GlassAvailabilityEventArgs(AeroGlass.IsGlassAvailable));
            if (AeroGlass.IsGlassAvailable && this.GlassEnabled)
            {
                this.EnableGlass();
            }
        }

        private void OnWindowSourceInitialized(object sender, EventArgs e)
        {
            this.StartGlass();
        }
        
        private void EnableGlass()
        {
            this.UpdateGlass(m_Margin);
        }

        private void DisableGlass()
        {
            this.UpdateGlass(new Thickness(0));
        }

        private void UpdateGlass(Thickness margin)
        {
            if (AeroGlass.IsGlassAvailable)
            {
                var windowHelper = new WindowInteropHelper(m_Window);
                var hwnd = windowHelper.Handle;

                if (hwnd == IntPtr.Zero)
                    return;

                var dwmMargins = new MARGINS(margin);
                DwmExtendFrameIntoClientArea(hwnd, ref dwmMargins);
            }
        }

        // http://help.tibcospotfire.com/index.jsp?topic=com.tibco.sfire.spotfire.portal.administrator.doc%2Fdxp%2Fhooking_into_the_windows_messaging_system.htm
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_NCHITTEST:
                    // Reporting HTCAPTION makes Windows treat the point as the title bar, so the
                    // user can drag the window by the glass strip.
                    // The packed point is the low 32 bits of lParam, which a 64-bit process may hold
                    // as a value that ToInt32 would reject.
                    if (this.IsGlassActive && this.IsGlassDragable && this.IsOnGlass(unchecked((int)lParam.ToInt64())))
                    {
                        // AllowPointToBeDragable receives the point in window coordinates. When it
                        // is null, every point on the glass strip drags; a false result leaves the
                        // point to normal hit testing.
                        if (this.AllowPointToBeDragable == null || this.AllowPointToBeDragable(this.GetPointOnWindow(unchecked((int)lParam.ToInt64()))) == true)
                        {
                            handled = true;
                            return new IntPtr(HTCAPTION);
                        }
                    }

                    // Returning zero without setting handled lets the window's default hit testing
                    // run.
                    return IntPtr.Zero;
                case WM_DWMCOMPOSITIONCHANGED:

                    // Composition can be switched while the application runs, so availability is
                    // read again and reported, and then the glass is reapplied or cleared.
                    bool compositionEnabled = AeroGlass.IsGlassAvailable;
                    this.GlassAvailabilityChangedEvent.SafeInvoke(this, new GlassAvailabilityEventArgs(compositionEnabled));

                    if (compositionEnabled && this.GlassEnabled)
                    {
                        this.EnableGlass();
                    }
                    else
                    {
                        this.DisableGlass();
                    }

                    return IntPtr.Zero;
                default:
                    return IntPtr.Zero;
            }
        }

        /// <summary>
        /// The low and high 16-bit words hold signed screen coordinates; the short cast and the
        /// arithmetic shift keep negative values. For example, 0x00C80064 gives screen point (100,
        /// 200), which PointFromScreen converts to window-relative units.
        /// </summary>
        private Point GetPointOnWindow(int lParam)
        {
            var xPos = (short)(lParam & 0xffff);
            var yPos = (lParam >> 16);
            var point = new Point(xPos, yPos);
            return m_Window.PointFromScreen(point);
        }

        private bool IsOnGlass(int lParam)
        {
            var point = this.GetPointOnWindow(lParam);
            // A point counts as glass only below the top resize border and above the margin's top
            // edge, so the resize border keeps working. With Top 40 and a 4-unit border, y = 20
            // drags and y = 2 is left to default handling.
            return point.Y < m_Margin.Top && point.Y > SystemParameters.ResizeFrameHorizontalBorderHeight;
        }

        /// <summary>
        /// Follows the native MARGINS layout (left, right, top, bottom as ints). The Thickness
        /// values are truncated, so 10.7 becomes 10.
        /// </summary>
        private struct MARGINS
        {
            public MARGINS(Thickness t)
            {
                this.Left = (int)t.Left;
                this.Right = (int)t.Right;
                this.Top = (int)t.Top;
                this.Bottom = (int)t.Bottom;
            }

            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }
    }
}
