// Replacement for the parts of Prism (not served by NuGet) that the module uses, and a stand-in region manager.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}

namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source);
    }

    /// <summary>
    /// Stand-in for the host's region manager: remembers which view each region shows.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public Dictionary<string, string> Views { get; } = new Dictionary<string, string>();

        public void RequestNavigate(string regionName, string source)
        {
            lock (Views)
            {
                Views[regionName] = source;
            }
        }
    }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogParameters
    {
    }

    public interface IDialogResult
    {
    }

    public interface IDialogAware
    {
        string Title { get; }
        event Action<IDialogResult> RequestClose;
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
    }
}
