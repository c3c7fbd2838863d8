// Stand-in for WPF's PresentationFramework (System.Windows.SystemParameters and
// Microsoft.Win32.SaveFileDialog): the screen size and the save dialog, through Windows Forms.
using System.Reflection;
using System.Windows.Forms;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public static class SystemParameters
    {
        public static double PrimaryScreenWidth
        {
            get { return Screen.PrimaryScreen.Bounds.Width; }
        }

        public static double PrimaryScreenHeight
        {
            get { return Screen.PrimaryScreen.Bounds.Height; }
        }
    }
}

namespace Microsoft.Win32
{
    /// <summary>A dialog shown modally: true when the user confirmed it.</summary>
    public abstract class CommonDialog
    {
        public bool? ShowDialog()
        {
            return RunDialog();
        }

        protected abstract bool? RunDialog();
    }

    public abstract class FileDialog : CommonDialog
    {
        public string FileName { get; set; }
        public string DefaultExt { get; set; }
        public string Filter { get; set; }
    }

    /// <summary>Asks where to save a file.</summary>
    public sealed class SaveFileDialog : FileDialog
    {
        protected override bool? RunDialog()
        {
            using (var dialog = new System.Windows.Forms.SaveFileDialog())
            {
                dialog.FileName = FileName;
                // WPF takes the extension with its dot, Windows Forms without.
                dialog.DefaultExt = DefaultExt == null ? null : DefaultExt.TrimStart('.');
                dialog.Filter = Filter;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                FileName = dialog.FileName;
                return true;
            }
        }
    }
}
