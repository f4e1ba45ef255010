/*
 * Main window that hosts ShellPage under a custom title bar and is sized to 1200x800 scaled by the
 * monitor DPI. Pointer and key input on the content frame restarts a 15-second idle timer, and
 * when it fires or the window is minimized a memory trim is queued. Minimizing turns CPU monitor
 * notifications off, and any other presenter change turns them on and restarts the timer. Closing
 * while gaming mode is active or starting cancels the close, stops gaming mode, then destroys the
 * window.
 */
using System;
using System.Runtime.InteropServices;
using App.Accounts;
using App.ObservableModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Bririmex;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Works as a one-shot: Tick stops it, so one trim is queued per idle period until input
    /// restarts it.
    /// </summary>
    private readonly Microsoft.UI.Xaml.DispatcherTimer idleTimer;

    public MainWindow()
    {
        this.InitializeComponent();
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleBarGrid);

        try
        {
            // The icon and sizing are best effort, and any failure keeps the defaults. A dpi of 0
            // counts as 96; dpi 144 gives scale 1.5 and 1800x1200 pixels.
            AppWindow.SetIcon(System.IO.Path.Combine(System.AppContext.BaseDirectory, Defaults.Strings.By(), Defaults.Strings.BZ()));
            var dpi = GetDpiForWindow(Microsoft.UI.Win32Interop.GetWindowFromWindowId(AppWindow.Id));
            var scale = (dpi > 0 ? dpi : 96.0) / 96.0;
            AppWindow.Resize(new Windows.Graphics.SizeInt32((int)(1200 * scale), (int)(800 * scale)));
        }
        catch
        {
        }

        idleTimer = new Microsoft.UI.Xaml.DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
        idleTimer.Tick += IdleTimer_Tick;
        // Passing true for handledEventsToo means input already handled by child controls still
        // counts as activity.
        ContentFrame.AddHandler(UIElement.PointerMovedEvent, new PointerEventHandler(ContentFrame_PointerMoved), true);
        ContentFrame.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler(ContentFrame_PointerPressed), true);
        ContentFrame.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(ContentFrame_KeyDown), true);
        AppWindow.Changed += AppWindow_Changed;
        AppWindow.Closing += AppWindow_Closing;
        ContentFrame.Navigate(typeof(ShellPage));
        ResetIdleTimer();
    }

    /// <summary>
    /// Stop then Start restarts the countdown from the full 15 seconds.
    /// </summary>
    private void ResetIdleTimer() { idleTimer.Stop(); idleTimer.Start(); }

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(IntPtr hwnd);

    private void IdleTimer_Tick(object sender, object e) { idleTimer.Stop(); MemoryTrimmer.QueueTrim(); }
    private void ContentFrame_PointerMoved(object sender, PointerRoutedEventArgs e) => ResetIdleTimer();
    private void ContentFrame_PointerPressed(object sender, PointerRoutedEventArgs e) => ResetIdleTimer();
    private void ContentFrame_KeyDown(object sender, KeyRoutedEventArgs e) => ResetIdleTimer();

    private void AppWindow_Changed(AppWindow sender, AppWindowChangedEventArgs args)
    {
        // Only presenter changes are handled; size, position and other changes return here.
        if (!args.DidPresenterChange) return;
        if (AppWindow.Presenter is OverlappedPresenter presenter && presenter.State == OverlappedPresenterState.Minimized)
        {
            // The ?. skips the call when no CPU monitor is available.
            App.GetCpuMonitor()?.SetNotificationsEnabled(false);
            MemoryTrimmer.QueueTrim();
        }
        else
        {
            App.GetCpuMonitor()?.SetNotificationsEnabled(true);
            ResetIdleTimer();
        }
    }

    private async void AppWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        // When gaming mode is in any other state, the close proceeds untouched.
        if (App.GetGamingMode() != null && (App.GetGamingMode().State == ServiceState.Active || App.GetGamingMode().State == ServiceState.Starting))
        {
            // This must be set before the first await, because the async void handler returns to
            // the event source at that point.
            args.Cancel = true;
            try
            {
                var dispatcher = DispatcherQueue.GetForCurrentThread();
                await App.GetGamingMode().StopAsync(dispatcher);
            }
            catch { }
            finally
            {
                // The window is destroyed whether StopAsync completed or threw, so the requested
                // close still happens.
                AppWindow.Destroy();
            }
        }
    }
}
