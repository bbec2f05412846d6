using IxreVex.Client.WinUI.ViewModels.Bases;
using IxreVex.Client.WinUI.Views;

namespace IxreVex.Client.WinUI.ViewModels
{
    /// <summary>
    /// View model for file conflict window.
    /// </summary>
    public class FileConflictViewModel : PageViewModel
    {
        /// <summary>
        /// Gets or sets relative path of local file.
        /// </summary>
        public string RelativePath { get; set; }

        /// <summary>
        /// Gets or sets virtual file name of local file.
        /// </summary>
        public string VirtalFileName { get; set; }

        /// <summary>
        /// Gets or sets username (email) of file owner.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets file conflict window.
        /// </summary>
        public FileConflictView FileConflictWindow { get; set; }
    }
}
