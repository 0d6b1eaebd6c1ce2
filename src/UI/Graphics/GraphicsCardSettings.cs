using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Ab3d.DirectX;
using Ab3d.DirectX.Client.Settings;
using Ab3d.DirectX.Controls;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Dialogs;

namespace IXRARIX.UI.Graphics
{
    /// <summary>
    /// How the 3D views are drawn: with the graphics profile that DXEngine tries first, or by WPF
    /// in software for graphics cards that draw them wrongly. The choice is kept in the user's
    /// folder and takes effect when the program starts again.
    /// </summary>
    public static class GraphicsCardSettings
    {
        private const string FileName = "GraphicsSettings.txt";
        private const string SoftwareChoice = "Software rendering";

        private static bool smSoftwareRendering;

        /// <summary>
        /// Reads the saved choice before the window's views are made; the window is drawn in
        /// software when that is the choice.
        /// </summary>
        public static void InitializeSettings(Window window)
        {
            string saved = File.Exists(SettingsPath) ? File.ReadAllText(SettingsPath).Trim() : null;
            smSoftwareRendering = saved == SoftwareChoice;
            if (Enum.TryParse(saved, out GraphicsProfile profile))
                DXEngineSettings.Current.GraphicsProfiles = WithFirst(profile);
            window.SourceInitialized += (sender, e) => ApplyRenderMode(window);
        }

        /// <summary>
        /// A graphics view that is loaded draws in software when that is the choice.
        /// </summary>
        public static void GraphicsView_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Visual view)
                ApplyRenderMode(view);
        }

        /// <summary>
        /// Lets the user choose; null when the user cancels, true when the choice changed (it takes
        /// effect after a restart), false when it stayed the same.
        /// </summary>
        public static bool? ShowGraphicsSettingsDialog(DXViewportView view)
        {
            var choices = Enum.GetValues(typeof(GraphicsProfile)).Cast<GraphicsProfile>().Select(p => p.ToString()).Append(SoftwareChoice).ToArray();
            string current = smSoftwareRendering ? SoftwareChoice : DXEngineSettings.Current.GraphicsProfiles.First().ToString();
            var dialog = new MultipleChoice(Window.GetWindow(view), "Graphics Card Settings",
                $"Choose how the 3D views are drawn (now: {current}).", choices);
            if (dialog.ShowDialog() != true || dialog.Choice < 0)
                return null;

            string chosen = choices[dialog.Choice];
            if (chosen == current)
                return false;

            File.WriteAllText(SettingsPath, chosen);
            return true;
        }

        private static string SettingsPath => Path.Combine(DataFolders.GetUserFolder().FullName, FileName);

        private static GraphicsProfile[] WithFirst(GraphicsProfile first)
        {
            return new[] { first }.Concat(DXEngineSettings.Current.GraphicsProfiles.Where(p => p != first)).ToArray();
        }

        private static void ApplyRenderMode(Visual visual)
        {
            if (smSoftwareRendering && PresentationSource.FromVisual(visual) is HwndSource source)
                source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
        }
    }
}
