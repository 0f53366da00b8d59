// Replacement for the maker's common view-model library (MercuryCommonViewModels): the bases the DSC view models derive from.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryCommonViewModels.ViewModel
{
    public interface ISignalViewModel : IViewModel<IMercuryInstrument>
    {
    }

    public interface IStatusViewModel : IViewModel<IMercuryInstrument>
    {
    }

    public interface IFormViewModel : IViewModel<IMercuryInstrument>
    {
    }

    public interface IQueuedViewModel : IViewModel<IMercuryInstrument>
    {
    }

    public class StatusViewModel : ViewModel<IMercuryInstrument>, IStatusViewModel
    {
    }

    public class FormViewModel : ViewModel<IMercuryInstrument>, IFormViewModel
    {
    }

    public class QueuedViewModel : ViewModel<IMercuryInstrument>, IQueuedViewModel
    {
    }

    /// <summary>
    /// The instrument's real-time signals the user can pick from, and the user's saved choice among them.
    /// </summary>
    public abstract class SignalViewModel : ViewModel<IMercuryInstrument>, ISignalViewModel
    {
        protected readonly object _instrumentSignalsLock = new object();
        protected readonly List<MercuryRealTimeSignal> _instSignalList = new List<MercuryRealTimeSignal>();
        protected readonly IApplicationService _applicationService;
        protected readonly ISignalsService _signalsService;

        protected SignalViewModel()
        {
            _applicationService = Resolve<IApplicationService>();
            _signalsService = Resolve<ISignalsService>();
            GetInstrumentList();
        }

        public List<MercuryRealTimeSignal> Signals
        {
            get
            {
                lock (_instrumentSignalsLock)
                {
                    return new List<MercuryRealTimeSignal>(_instSignalList);
                }
            }
        }

        public List<MercuryRealTimeSignal> SavedSignals { get; set; } = new List<MercuryRealTimeSignal>();

        public List<MercuryRealTimeSignal> SelectedSignals { get; private set; } = new List<MercuryRealTimeSignal>();

        protected abstract void GetInstrumentList();

        protected void LoadUserSavedList()
        {
            var signals = Signals;
            SelectedSignals = SavedSignals.Where(signals.Contains).ToList();
            RaisePropertyChanged(nameof(Signals));
            RaisePropertyChanged(nameof(SelectedSignals));
        }
    }
}

namespace CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels
{
    public abstract class AutoCalibrationBase<T> : ViewModel<T>
    {
        protected IMercuryInstrument _instrumentService;

        protected AutoCalibrationBase(IMercuryInstrument instrumentService, ITestService testService, IUnitsService unitsService)
        {
            _instrumentService = instrumentService;
            TestService = testService;
            UnitsService = unitsService;
            if (Model is INotifyPropertyChanged model)
            {
                model.PropertyChanged += Model_OnPropertyChanged;
            }
        }

        public IMercuryInstrument InstrumentService => _instrumentService;

        public ITestService TestService { get; }

        public IUnitsService UnitsService { get; }

        protected virtual void Model_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}

namespace CalroVex.MercuryCommonViewModels.ViewModel
{
    using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;

    /// <summary>
    /// The calibrations tab: lists of the calibrations available, the ones selected, and setting one on the instrument.
    /// </summary>
    public abstract class BaseCalibrationDataTabViewModel : ViewModel<ICalibrationService>
    {
        private CalibrationSet _selectedCalSet;

        protected BaseCalibrationDataTabViewModel()
        {
            InstrumentService = Resolve<IMercuryInstrument>();
            NotificationService = Resolve<INotificationService>();
            SetCalibrationCommand = new StrongDelegateCommand<object>(OnSetCalibration);
            Model.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(Model.AllCalibrations))
                {
                    Refresh();
                }
            };
            Refresh();
        }

        public IMercuryInstrument InstrumentService { get; }

        public INotificationService NotificationService { get; }

        public ICommand SetCalibrationCommand { get; }

        /// <summary>
        /// The calibration the user last chose to set while the instrument could not take it.
        /// </summary>
        public ICalibrationSummaryBase LastUnsetCal { get; private set; }

        public CalibrationSet SelectedCalSet
        {
            get => _selectedCalSet;
            set
            {
                _selectedCalSet = value;
                RaisePropertyChanged(nameof(SelectedCalSet));
                UpdateSelectedCalSets();
            }
        }

        protected bool ValidateLastUnsetCal(CalibrationTypes calibrationType)
        {
            return LastUnsetCal?.InstrumentResponse != null &&
                   LastUnsetCal.InstrumentResponse.CalibrationType == calibrationType &&
                   Model.AllCalibrations.Contains(LastUnsetCal);
        }

        protected abstract void UpdateSelectedCalibrations();

        protected abstract void UpdateLists();

        protected abstract void InitializeSelected();

        protected abstract void UpdateSelectedCalSets();

        /// <summary>
        /// Applies the chosen calibration to the instrument, or keeps it as the last unset one when the instrument is offline.
        /// </summary>
        protected virtual void OnSetCalibration(object arg)
        {
            if (!(arg is ICalibrationSummaryBase calibration) || calibration.InstrumentResponse == null)
            {
                return;
            }

            if (!InstrumentService.Cortex.IsOnline)
            {
                LastUnsetCal = calibration;
                return;
            }

            InstrumentService.Cortex.Calibrations[calibration.InstrumentResponse.CalibrationType] = calibration.InstrumentResponse;
            LastUnsetCal = null;
            Refresh();
        }

        private void Refresh()
        {
            InitializeSelected();
            UpdateLists();
        }
    }
}
