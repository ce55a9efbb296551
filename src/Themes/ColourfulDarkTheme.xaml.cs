/*
 * Handles the window buttons of a custom window style. Each click handler finds the window that
 * holds the clicked element, then closes it, toggles it between maximized and normal, or minimizes
 * it. Any exception along that path is swallowed, so a failed click does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace MISQuickSearch.Themes;

public partial class ColourfulDarkTheme
{
    #region window system buttons

    //window buttons



    /// <summary>
    /// Create CloseWindow_Event button click for all windows to close
    /// the window to which this control is assigned to.
    /// </summary>
    private void CloseWindow_Event(object sender, RoutedEventArgs e)
    {
        // A null source, or a source that is not a FrameworkElement, leaves the window untouched.
        if (e.Source == null) return;

        try
        {
            if (e.Source is FrameworkElement fe) CloseWind(Window.GetWindow(fe!));
        }
        catch
        {
            // ignored
        }
    }


    private void AutoMinimize_Event(object sender, RoutedEventArgs e)
    {
        if (e.Source == null) return;

        try
        {
            if (e.Source is FrameworkElement fe) MaximizeRestore(Window.GetWindow(fe!));
        }
        catch
        {
            // ignored
        }
    }

    private void Minimize_Event(object sender, RoutedEventArgs e)
    {
        if (e.Source == null) return;
        try
        {
            if (e.Source is FrameworkElement fe) MinimizeWind(Window.GetWindow(fe!));
        }
        catch
        {
            // ignored
        }
    }

    private void CloseWind(Window window)
    {
        window.Close();
    }

    private void MaximizeRestore(Window window)
    {
        // Only Maximized and Normal swap; a minimized window keeps its state.
        window.WindowState = window.WindowState switch
        {
            WindowState.Maximized => WindowState.Normal,
            WindowState.Normal => WindowState.Maximized,
            _ => window.WindowState
        };
    }

    private void MinimizeWind(Window window)
    {
        window.WindowState = WindowState.Minimized;
    }

    #endregion
}
