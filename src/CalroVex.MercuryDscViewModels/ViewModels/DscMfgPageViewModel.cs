/*
 * Keeps an editable clone of the instrument's DSC settings and writes it back on demand. Edits to
 * the clone enable the Apply command. Apply copies the clone into the model and saves it. The
 * command's state is re-evaluated when the instrument's connection changes. Any change to the
 * instrument's own settings replaces the clone.
 */
using System.ComponentModel;
using System.Windows.Input;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels
{
	public class DscMfgPageViewModel : ViewModel<IMercuryInstrument>, IDscMfgPageViewModel
	{

		private INotificationService _notificationService;
		private IApplicationService _applicationService;

		private bool enableButton;

		public DscMfgPageViewModel()
		{
			_notificationService = Resolve<INotificationService>();
			_applicationService = Resolve<IApplicationService>();
			VariablesManager.Instance.FindVariable(VariableConstants.TempRateCperMin);
			ApplyCommand = new StrongDelegateCommand<object>(OnApply, CanApply);

			// Edits go to a clone, so the instrument's settings stay as they are until Apply
			// copies them back.
			Settings = (DSCInstrumentSettings)(Model.Settings as DSCInstrumentSettings).Clone();

			Model.PropertyChanged += (sender, args) =>
			{
				switch (args.PropertyName)
				{
					case "IsConnected":
						AssertCanExecuteChanges();
						break;
				}
			};

			//update our user settings copy if the instrument's settings change 
			//under whatever scenario that may be...
			Model.Settings.PropertyChanged += (sender, args) =>
			{
				// A change on the instrument side replaces the user's copy and drops any edits not
				// yet applied.
				Settings = (DSCInstrumentSettings)(Model.Settings as DSCInstrumentSettings).Clone();
			};
		}

		private void AssertCanExecuteChanges()
		{
			StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(ApplyCommand, Dispatcher);
		}

		/// <summary>
		/// Apply is enabled only after an edit and while the instrument is connected.
		/// </summary>
		private bool CanApply(object arg)
		{
			if (!enableButton)
				return false;

			if (!Model.IsConnected)
				return false;

			return true;
		}

		private void OnApply(object obj)
		{
			// Clearing the flag first means a second Apply needs a new edit.
			enableButton = false;
			AssertCanExecuteChanges();

			Model.Settings = (DSCInstrumentSettings)Settings.Clone();
			// When WriteSettingsFile reports failure, LoadSettingsFile runs.
			if (!Model.WriteSettingsFile())
				Model.LoadSettingsFile();
		}

		public DSCInstrumentSettings Settings
		{
			get { return _settings; }
			set
			{
				_settings = value;
				RaisePropertyChanged(nameof(Settings));
				// Each new copy is hooked, so edits to the current copy turn Apply on.
				_settings.PropertyChanged += OnSettingsPropertyChanged;
			}
		}

		private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Only the first edit after an Apply re-evaluates the command.
			if (!enableButton)
			{
				enableButton = true;
				AssertCanExecuteChanges();
			}
		}

		private DSCInstrumentSettings _settings;
		public ICommand ApplyCommand { get; private set; }
	}
}
