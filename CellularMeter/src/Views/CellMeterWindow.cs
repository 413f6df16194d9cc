/*
 * Base window for borderless windows that adds minimize, restore, drag-moving and grip resizing on
 * its own. Once loaded, a hook on the window's message loop handles the system minimize and
 * restore commands. It gives the window a single border while minimized and removes it again on
 * restore, and OnActivated also resets the style to None at idle priority. InitWindow must be
 * called with the resize grip before ChangeWindowState is used, since both depend on that grip.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace CellularMeter.Views
{
    public class CellMeterWindow : Window
    {
        /// <summary>
        /// These are the standard Win32 system-command message and its minimize and restore codes,
        /// which WindowProc compares against wParam.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_RESTORE = 0xF120;

        public CellMeterWindow()
            : base()
        {
            this.Loaded += CellMeterWindow_Loaded;
        }

        void CellMeterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists only once the window is shown, so it is taken in Loaded and
            // not in the constructor.
            this.m_hWnd = new WindowInteropHelper(this).Handle;

            HwndSource.FromHwnd(this.m_hWnd).AddHook(
                new HwndSourceHook(this.WindowProc));
        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
                if (wParam.ToInt32() == SC_MINIMIZE)
                {
                    try
                    {
                        // Any failure while changing the style is swallowed, so the window is
                        // minimized anyway.
                        this.WindowStyle = WindowStyle.SingleBorderWindow;
                    }
                    catch
                    {
                    }

                    // The window remembers whether it was normal or maximized so restore can
                    // return to that state.
                    this.stateBeforeMinimize = this.WindowState;
                    this.WindowState = WindowState.Minimized;

                    // используем для перехвата сообщения в базовый класс: 
                    handled = true;
                }
                else if (wParam.ToInt32() == SC_RESTORE)
                {
                    // The state is restored first, then the border removed again. A window minimised
                    // from maximised comes back maximised.
                    this.WindowState = this.WindowState == WindowState.Minimized ? this.stateBeforeMinimize : WindowState.Normal;
                    
                    try
                    {
                        // As with minimizing, a failed style change does not stop the restore.
                        this.WindowStyle = WindowStyle.None;
                    }
                    catch
                    {

                    }

                    // используем для перехвата сообщения в базовый класс: 
                    handled = true;
                }
            }

            // Zero is returned either way. The handled flag alone decides whether WPF processes
            // the message further.
            return IntPtr.Zero;
        }

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam); 

        public void Minimize()
        {
            // This goes through the same system-command path, so the hook's minimize handling
            // applies. m_hWnd is set only after Loaded has run.
            SendMessage(this.m_hWnd, WM_SYSCOMMAND, new IntPtr(SC_MINIMIZE), IntPtr.Zero);
        }

        private IntPtr m_hWnd;

        private WindowState stateBeforeMinimize = WindowState.Normal;

        /// <summary>
        /// This is turned off while the grip is pressed. The window's bubbling MouseLeftButtonDown
        /// then skips DragMove during a resize.
        /// </summary>
        private bool isMovingEnabled = true;

        /// <summary>
        /// This is the press point in the grip's own coordinates, kept for the whole resize.
        /// </summary>
        private Point? startPt = null;

        private ResizeGrip rgSize;

        private bool isResizing = false;

        public void InitWindow(ResizeGrip grip)
        {
            this.rgSize = grip;

            this.MouseLeftButtonDown += (s, e) =>
            {
                if (isMovingEnabled)
                {
                    try
                    {
                        // DragMove throws when the left button is no longer down, and that
                        // exception is swallowed here.
                        this.DragMove();
                    }
                    catch
                    {
                    }
                }
            };

            this.rgSize.MouseLeftButtonDown += (s, e) =>
            {
                this.isMovingEnabled = false;
                // Capturing the mouse keeps MouseMove events coming to the grip even when the
                // pointer leaves it.
                Mouse.Capture(this.rgSize);
                startPt = e.GetPosition(this.rgSize);
                isResizing = true;
            };

            this.rgSize.MouseMove += (s, e) =>
            {
                if (isResizing && startPt.HasValue)
                {
                    Point current = e.GetPosition(this.rgSize);
                    // Pressed at (5,5) with the pointer now at (15,8), both relative to the grip,
                    // the width grows by 10 and the height by 3.
                    double newWidth = this.Width + (current.X - startPt.Value.X);
                    double newHeight = this.Height + (current.Y - startPt.Value.Y);

                    // Each dimension is checked on its own, so one can still change while the
                    // other is at its minimum. A size below the minimum is ignored rather than
                    // clamped: with MinWidth 300 and Width 310, a change of -20 leaves 310.
                    if (newWidth >= this.MinWidth)
                    {
                        this.Width = newWidth;
                    }

                    if (newHeight >= this.MinHeight)
                    {
                        this.Height = newHeight;
                    }
                }
            };

            this.rgSize.MouseLeftButtonUp += (s, e) =>
            {
                if (isResizing)
                {
                    // Ending the resize releases the capture and enables moving again, in that
                    // order after the flag is cleared.
                    isResizing = false;
                    this.rgSize.ReleaseMouseCapture();
                    this.isMovingEnabled = true;
                }
            };

            this.rgSize.MouseEnter += (s, e) =>
            {
                // OverrideCursor applies across the whole application, not only to the grip.
                Mouse.OverrideCursor = Cursors.SizeNWSE;
            };

            this.rgSize.MouseLeave += (s, e) =>
            {
                // null hands every control its own cursor back.
                Mouse.OverrideCursor = null;
            };
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Fixing the real windowstyle http://stackoverflow.com/questions/642237/how-to-recapture-minimize-maximize-events-in-wpf-window-with-windowstyle-none
            if (this.WindowStyle != WindowStyle.None)
            {
                // The reset runs once the dispatcher is idle, after any pending work from
                // activation.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Windows.Threading.DispatcherOperationCallback(
                    delegate
                    {
                        WindowStyle = WindowStyle.None;
                        return null;
                    }), null);
            }
        }

        /// <summary>
        /// Toggles between normal and maximized, and hides the grip while maximized. A minimized
        /// window is left as it is, and InitWindow must have run first.
        /// </summary>
        protected void ChangeWindowState()
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
                this.rgSize.Visibility = Visibility.Collapsed;
            }
            else if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                this.rgSize.Visibility = Visibility.Visible;
            }
        }
    }
}
