// Replacement for the maker's application service: asks the user through the function the host hands it and remembers option and tray requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace CalroVex.MercuryCommonApplicationService
{
    public class ApplicationService : IApplicationService
    {
        private readonly Func<string, string, MessageBoxButtons, MessageBoxIcon, DialogResult> _ask;

        public ApplicationService(Func<string, string, MessageBoxButtons, MessageBoxIcon, DialogResult> ask)
        {
            _ask = ask ?? throw new ArgumentNullException(nameof(ask));
        }

        public string DefaultSavePath { get; set; } = Path.Combine(Path.GetTempPath(), "CalroVex");

        public int UserLevel { get; set; } = 1;

        public VariablesHandler VariablesHandler { get; set; } = new VariablesHandler();

        public List<string> RequestedOptions { get; } = new List<string>();

        public int TrayConfigRequests { get; private set; }

        public DialogResult PostTAMessageBox(string caption, string message, MessageBoxButtons buttons,
            MessageBoxIcon icon, string helpTopic = "")
        {
            return _ask(caption, message, buttons, icon);
        }

        public bool PostTAYesNOMessageBox(string caption, string message)
        {
            return _ask(caption, message, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public void RequestOptions(string optionsPage)
        {
            RequestedOptions.Add(optionsPage);
        }

        public void DisplayTrayConfig()
        {
            TrayConfigRequests++;
        }
    }
}
