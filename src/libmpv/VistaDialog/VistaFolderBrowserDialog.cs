using System;
using System.Windows;
using System.Windows.Interop;

namespace libmpv.VistaDialog {
  /// <summary>
  /// A folder picker over the Windows Forms folder dialog, shown modal to a WPF window.
  /// </summary>
  public sealed class VistaFolderBrowserDialog {
    public string Description { get; set; }

    /// <summary>
    /// The framework's folder dialog has no title of its own to set; it always shows the
    /// description above the folder tree, so the description is visible either way.
    /// </summary>
    public bool UseDescriptionForTitle { get; set; }

    /// <summary>
    /// The folder the dialog opens at, and after a confirmed choice the folder picked.
    /// </summary>
    public string SelectedPath { get; set; }

    /// <summary>
    /// True when the person confirmed a folder, which SelectedPath then holds; false when the
    /// dialog was cancelled, leaving SelectedPath as it was.
    /// </summary>
    public bool? ShowDialog( Window owner ) {
      using( var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Description, SelectedPath = SelectedPath, ShowNewFolderButton = true } ) {
        if( dialog.ShowDialog( new OwnerWindow( new WindowInteropHelper( owner ).Handle ) ) != System.Windows.Forms.DialogResult.OK ) return false;

        SelectedPath = dialog.SelectedPath;
        return true;
      }
    }

    /// <summary>
    /// Hands the WPF window's handle to Windows Forms as the dialog's owner.
    /// </summary>
    private sealed class OwnerWindow : System.Windows.Forms.IWin32Window {
      public OwnerWindow( IntPtr handle ) {
        Handle = handle;
      }

      public IntPtr Handle { get; }
    }
  }
}
