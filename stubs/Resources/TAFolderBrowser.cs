// Replacement for the maker's folder browser: WinForms' FolderBrowserDialog, keeping the folder chosen on OK.
using System.Windows.Forms;

namespace CalroVex.UIComponents
{
    public class TAFolderBrowser
    {
        public string SelectedDirectory { get; private set; }

        public DialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                var result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    SelectedDirectory = dialog.SelectedPath;
                }

                return result;
            }
        }
    }
}
