/*
 * Runs a pressure-cell calibration wizard for the instrument's FEP in three steps. Next1 stores a
 * live signal reading as the lower bound, Next2 stores one as the upper bound, and Apply sends the
 * collected values with SetCalibration and shows a success or failure message box; Cancel goes
 * back to the start. The currentState field and the _gotSignals flag decide which command is
 * enabled, and AssertCanExecuteChanges has to run after either one changes so that bound buttons
 * refresh. Live readings come in only between ListenToRealTime and StopListeningToRealTime. A copy
 * of the calibration stored on the instrument is refreshed whenever FEP reports a "PressureCell"
 * change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.PrismUtility;
using System.Windows.Forms;

namespace CalroVex.MercuryDscViewModels.ViewModels
{

    public class DSCPressureCellCalImplementation : INotifyPropertyChanged
    {
        /// <summary>
        /// Marks which step comes next: NotStarted enables Next1, Step2 enables Next2 and
        /// ApplyOrCancel enables Apply; Cancel is enabled in every state.
        /// </summary>
        private enum NextState
        {
            NotStarted,
            Step2,
            ApplyOrCancel
        }

        private NextState currentState;
        /// <summary>
        /// The first non-null list after none sets _gotSignals and re-evaluates the commands, so
        /// Next1 and Next2 can only be enabled once a signal list has arrived. Setting null clears
        /// the flag, so the next non-null list re-evaluates them again.
        /// </summary>
        public List<float> RealTimeSignals
        {
            get => _realTimeSignals;
            set
            {
                _realTimeSignals = value;
                if (value != null)
                {
                    // Commands are re-evaluated only on this transition, because later lists
                    // change neither _gotSignals nor currentState, which are all that CanNext1 and
                    // CanNext2 read.
                    if (!_gotSignals)
                    {
                        _gotSignals = true;
                        AssertCanExecuteChanges();
                    }
                }
                else
                {
                    _gotSignals = false;
                }
                OnPropertyChanged(nameof(RealTimeSignals));
            }
        }

        private bool _gotSignals;
        /// <summary>
        /// Captured on the thread that constructs the object and passed to every command
        /// re-evaluation, because RealTimeSignals is set from a background task.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private List<float> _realTimeSignals;
        private IApplicationService _appService;
        public ICommand Next1 { get; set; }
        public ICommand Next2 { get; set; }
        public ICommand Apply { get; set; }
        public ICommand Cancel { get; set; }
        private IMercuryInstrument _instrumentService;
        public IMercuryInstrument InstrumentService
        {
            get => _instrumentService;
            set
            {
                _instrumentService = value;
                OnPropertyChanged(nameof(InstrumentService));
            }
        }

        /// <summary>
        /// Holds the bounds the wizard is building. The constructor and Cancel replace it with a
        /// new instance; Apply keeps it, so the next run overwrites the bounds in the same object.
        /// </summary>
        private DSCCmdGetFEPressureCalResponse _pressureCellValuesToSend;

        public DSCCmdGetFEPressureCalResponse PressureCellValuesToSend
        {
            get => _pressureCellValuesToSend;
            set
            {
                _pressureCellValuesToSend = value;
                OnPropertyChanged(nameof(PressureCellValuesToSend));
            }
        }
        /// <summary>
        /// A Clone() of the instrument's stored calibration, or null when the instrument had none
        /// at construction.
        /// </summary>
        private DSCCmdGetFEPressureCalResponse _pressureCellValuesOnInstrument;

        public DSCCmdGetFEPressureCalResponse PressureCellValuesOnInstrument
        {
            get => _pressureCellValuesOnInstrument;
            set
            {
                _pressureCellValuesOnInstrument = value;
                OnPropertyChanged(nameof(PressureCellValuesOnInstrument));
            }
        }

        public DSCPressureCellCalImplementation(IMercuryInstrument instrument, IApplicationService appService)
        {
            InstrumentService = instrument;
            _appService = appService;
            // Refreshes the stored-calibration copy only when the change is named "PressureCell";
            // all other FEP property changes are ignored.
            InstrumentService.FEP.PropertyChanged += (sender, args) =>
                                                     {
                                                         if (args.PropertyName == "PressureCell")
                                                         {
                                                             PressureCellValuesOnInstrument =
                                                                 (DSCCmdGetFEPressureCalResponse)InstrumentService
                                                                                                .FEP
                                                                                                .GetCalibration(CalibrationTypes
                                                                                                                    .DSCPressureCell)
                                                                                                .Clone();
                                                         }
                                                     };
            PressureCellValuesToSend = new DSCCmdGetFEPressureCalResponse();
            // Checks for null first so that Clone is only called on an existing calibration.
            if (InstrumentService.FEP.GetCalibration(CalibrationTypes.DSCPressureCell) != null)
            {
                PressureCellValuesOnInstrument =
                    (DSCCmdGetFEPressureCalResponse)InstrumentService.FEP
                                                              .GetCalibration(CalibrationTypes.DSCPressureCell)
                                                              .Clone();
            }
            else
            {
                PressureCellValuesOnInstrument = null;
            }
            Next1 = new StrongDelegateCommand<object>(OnNext1, CanNext1);
            Next2 = new StrongDelegateCommand<object>(OnNext2, CanNext2);
            Apply = new StrongDelegateCommand<object>(OnApply, CanApply);
            Cancel = new StrongDelegateCommand<object>(OnCancel, CanCancel);
            currentState = NextState.NotStarted;
        }

        private bool CanCancel(object arg)
        {
            return true;
        }

        /// <summary>
        /// Returns to the first step and drops any captured bounds. Re-evaluating the commands then
        /// enables Next1 (if signals have arrived) and disables Next2 and Apply.
        /// </summary>
        private void OnCancel(object obj)
        {
            currentState = NextState.NotStarted;
            PressureCellValuesToSend = new DSCCmdGetFEPressureCalResponse();
            AssertCanExecuteChanges();
        }

        private bool CanApply(object arg)
        {
            return currentState == NextState.ApplyOrCancel;
        }

        private void OnApply(object obj)
        {
            // The timestamp is set just before sending, so it records when Apply was pressed.
            PressureCellValuesToSend.TimeApplied = DateTime.Now;
            // The bool returned by SetCalibration picks the message box. Either way the wizard
            // goes back to NotStarted.
            if (InstrumentService.FEP.SetCalibration(PressureCellValuesToSend, null))
            {
                _appService.PostTAMessageBox("Success", "Successfully set the Pressure Cell Calibration", MessageBoxButtons.OK,
                                             MessageBoxIcon.Information, "");
            }
            else
            {
                _appService.PostTAMessageBox("Failed", "Failed to set the Pressure Cell Calibration", MessageBoxButtons.OK,
                                             MessageBoxIcon.Error, "");
            }
            currentState = NextState.NotStarted;
            AssertCanExecuteChanges();
        }

        private bool CanNext2(object arg)
        {
            // Both conditions must hold. For example, in Step2 before any signal list has arrived,
            // Next2 stays disabled.
            return currentState == NextState.Step2 && _gotSignals;
        }

        private void OnNext2(object obj)
        {
            // Takes the element at index 19 of the latest list, the same index Next1 reads. A list
            // with fewer than 20 entries throws here.
            PressureCellValuesToSend.UpperBoundCellmV = RealTimeSignals[19];
            currentState = NextState.ApplyOrCancel;
            AssertCanExecuteChanges();
        }

        private bool CanNext1(object arg)
        {
            return currentState == NextState.NotStarted && _gotSignals;
        }

        private void OnNext1(object obj)
        {
            // The lower bound comes from the same index 19 element that Next2 later reads for the
            // upper bound.
            PressureCellValuesToSend.LowerBoundCellmV = RealTimeSignals[19];
            currentState = NextState.Step2;
            AssertCanExecuteChanges();
        }

        /// <summary>
        /// Must follow every change to currentState or _gotSignals. Without it, bound buttons keep
        /// their old enabled state.
        /// </summary>
        private void AssertCanExecuteChanges()
        {
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(Next1, _dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(Next2, _dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(Apply, _dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(Cancel, _dispatcher);
        }

        private void RealTimeSignalChanged(object sender, EventArgs e)
        {
            // Reads the signal list in a task, so the RealTimeSignals setter and its
            // PropertyChanged run off the event's thread.
            Task.Factory.StartNew(() =>
                                   {
                                       RealTimeSignals = InstrumentService.Cortex.RealTimeSignalsStatus.SignalList;
                                   }
            );
        }

        /// <summary>
        /// Each call adds another subscription, so two calls deliver each event twice.
        /// StopListeningToRealTime removes one subscription.
        /// </summary>
        public void ListenToRealTime()
        {
            InstrumentService.Cortex.RealTimeSignalStatusChanged += RealTimeSignalChanged;
        }
        public void StopListeningToRealTime()
        {
            InstrumentService.Cortex.RealTimeSignalStatusChanged -= RealTimeSignalChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
