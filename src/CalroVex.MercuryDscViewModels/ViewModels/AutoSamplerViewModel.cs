#region Namespace Inclusions.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;


using CalroVex.MercuryCommonApplicationService;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.PrismUtility;
using CalroVex.TAResourcesXAML.SupportClasses;
using CalroVex.TAResourcesXAML.SupportClasses.Validators;
using CalroVex.ThermalResources;
using System.Windows.Forms;

#endregion // Namespace Inclusions.

// This is a bad namespace, may need to be disambiguate per-item, but that seems more verbose.
namespace CalroVex.MercuryDscViewModels.ViewModels
{
    using Properties = CalroVex.ThermalResources.Properties;

    /// <summary>
    /// ViewModel used to relay information between our autosampler view and the actual instrument.
    /// </summary>
    internal class AutoSamplerViewModel
        : ViewModel<IMercuryInstrument>
        , IAutoSamplerViewModel
    {
        #region Fields.

        /// <summary>
        /// Set and cleared only by OnCortexModeChanged from IsExperimentActive. While true,
        /// BaseCanLoadUnloadAutosampler blocks reset, load and unload.
        /// </summary>
        private bool _testInProgress;

        /// <summary>
        /// The four pan-number entries, each limited to 0..54. A value of 0 means no pan: it is
        /// never added to inclusion lists, and it disables unloading.
        /// </summary>
        private IValidatablePropertyInclusions _requestedSampleLocation;
        private IValidatablePropertyInclusions _requestedSampleLocationB;
        private IValidatablePropertyInclusions _requestedSampleLocationC;
        private IValidatablePropertyInclusions _requestedReferenceLocation;

        /// <summary>
        /// The DSC autosampler node.
        /// </summary>
        private readonly DSCASNode _dscAutoSampler;

        /// <summary>
        /// Notification serivce handle.
        /// </summary>
        private readonly INotificationService _notificationService;

        /// <summary>
        /// Field for <see cref="TestService"/> property.
        /// </summary>
        private ITestService _testService;

        /// <summary>
        /// pseudo-FSM to keep user from selecting on button until operation complete.
        /// </summary>
        private bool _unloadingSample = false;

        /// <summary>
        /// pseudo-FSM to keep user from selecting on button until operation complete.
        /// </summary>
        private bool _unloadingReference = false;

        /// <summary>
        /// pseudo-FSM to keep user from selecting on button until operation complete.
        /// </summary>
        private bool _loadingSample = false;

        /// <summary>
        /// pseudo-FSM to keep user from selecting on button until operation complete.
        /// </summary>
        private bool _loadingReference = false;

        #endregion // Fields.

        #region Properties.

        /// <summary>
        /// Gets/sets the requested sample pan in parking space non-multisample ops.
        /// </summary>
        /// <remarks>
        /// Also used in All/A.
        /// </remarks>
        public IValidatablePropertyInclusions LoadSamplePanNumber
        {
            get { return _requestedSampleLocation; }
            set
            {
                // Detach from the old entry before replacing it, so a discarded entry no longer
                // triggers requeries or inclusion updates. A null value leaves nothing attached.
                if (null != _requestedSampleLocation)
                {
                    _requestedSampleLocation.PropertyChanged -= _validation_PropertyChanged;
                }
                _requestedSampleLocation = value;
                if (null != value)
                {
                    _requestedSampleLocation.PropertyChanged += _validation_PropertyChanged;
                }
                RaisePropertyChanged(nameof(LoadSamplePanNumber));
            }
        }

        /// <summary>
        /// Handles changed events for validations.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _validation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An error-state change only requeries the commands. A value change also rebuilds
            // every entry's inclusion list.
            if (string.Compare(e.PropertyName, nameof(IValidatablePropertyInclusions.HasErrors)) == 0)
            {
                AssertCanExecuteChanges();
            }
            if (string.Compare(e.PropertyName, nameof(IValidatablePropertyInclusions.Value)) == 0)
            {
                // If we changed a value on the text-box, ensure that all the AS pans cannot
                // choose that value once validated.
                SetInclusions();
            }
        }

        /// <summary>
        /// Gets/sets the requested sample pan for B
        /// </summary>
        public IValidatablePropertyInclusions LoadSamplePanNumberB
        {
            get { return _requestedSampleLocationB; }
            set
            {
                if (null != _requestedSampleLocationB)
                {
                    _requestedSampleLocationB.PropertyChanged -= _validation_PropertyChanged;
                }
                _requestedSampleLocationB = value;
                if (null != value)
                {
                    _requestedSampleLocationB.PropertyChanged += _validation_PropertyChanged;
                }
                RaisePropertyChanged(nameof(LoadSamplePanNumberB));
            }
        }

        /// <summary>
        /// Gets/sets the requested sample pan for C
        /// </summary>
        public IValidatablePropertyInclusions LoadSamplePanNumberC
        {
            get { return _requestedSampleLocationC; }
            set
            {
                if (null != _requestedSampleLocationC)
                {
                    _requestedSampleLocationC.PropertyChanged -= _validation_PropertyChanged;
                }
                _requestedSampleLocationC = value;
                if (null != value)
                {
                    _requestedSampleLocationC.PropertyChanged += _validation_PropertyChanged;
                }
                RaisePropertyChanged(nameof(LoadSamplePanNumberC));
            }
        }

        /// <summary>
        /// Gets/sets the requested reference pan number.
        /// </summary>
        public IValidatablePropertyInclusions LoadReferencePanNumber
        {
            get { return _requestedReferenceLocation; }
            set
            {
                if (null != _requestedReferenceLocation)
                {
                    _requestedReferenceLocation.PropertyChanged -= _validation_PropertyChanged;
                }
                _requestedReferenceLocation = value;
                if (null != value)
                {
                    _requestedReferenceLocation.PropertyChanged += _validation_PropertyChanged;
                }
                RaisePropertyChanged(nameof(LoadReferencePanNumber));
            }
        }

        /// <summary>
        /// Gets the tooltip for loading or unloading the sample pan.
        /// </summary>
        public string UnloadSampleTooltip
        {
            get
            {
                // Motion outranks everything. The multi-sample node gets a fixed text with no slot
                // number, and the single-sample node names its return slot.
                if (_dscAutoSampler.IsInMotion)
                    return Properties.Resources.AutoSamplerInMotion;

                if (_dscAutoSampler is DSCMultiSampleASNode)
                    return Properties.Resources.UnloadSamplePans;

                // The slot is formatted invariantly and then placed into the current-culture
                // resource text. A slot of 0 still prints as "0".
                var selectedPanSample = _dscAutoSampler.SampleReturnLocation.ToString(CultureInfo.InvariantCulture);

                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.UnloadSamplePan, selectedPanSample);
            }
        }

        /// <summary>
        /// Gets the tooltip for loading or unloading the reference pan.
        /// </summary>
        public string UnloadReferenceTooltip
        {
            get
            {
                if (_dscAutoSampler.IsInMotion)
                    return Properties.Resources.AutoSamplerInMotion;

                var selectedPanReference = _dscAutoSampler.ReferenceReturnLocation.ToString(CultureInfo.InvariantCulture);

                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.UnloadReferencePan, selectedPanReference);
            }
        }

        /// <summary>
        /// Handle to asservices for dispatch.
        /// </summary>
        public IApplicationService ApplicationService { get; set; }

        /// <summary>
        /// Our current test service.
        /// </summary>
        public ITestService TestService
        {
            get => _testService;
            // Goes through the base helper, so change notification is raised by
            // RaisePropertyChanged with the backing field.
            protected set => RaisePropertyChanged(value, ref _testService, () => TestService);
        }

        #endregion Properties.

        #region Constructors.

        /// <summary>
        /// Constructor for instances of type <see cref="AutoSamplerViewModel"/> class.
        /// </summary>
        /// <param name="applicationService">non-null instance of <see cref="IApplicationService"/> implementors.</param>
        /// <param name="notificationService">non-null instance of <see cref="INotificationService"/> implementors.</param>
        /// <param name="testService">non-null instance of <see cref="ITestService"/> implementors.</param>
        public AutoSamplerViewModel(IApplicationService applicationService, INotificationService notificationService, ITestService testService)
        {
            // All three services are required, and a null throws before any command or entry is
            // built.
            ApplicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _testService = testService ?? throw new ArgumentNullException(nameof(testService));

            // Commands must exist before the entries get values: value changes reach
            // AssertCanExecuteChanges, which re-evaluates these commands.
            LidCommand = new StrongDelegateCommand<object>(OnLid, CanLid);
            ResetCommand = new StrongDelegateCommand<object>(OnReset, CanReset);

            SCommand = new StrongDelegateCommand<object>(OnUnloadSample, CanUnloadSample);

            RCommand = new StrongDelegateCommand<object>(OnUnloadReference, CanUnloadReference);

            LoadSamplePanNumberCommand = new StrongDelegateCommand<object>(OnLoadSamplePanNumber, CanLoadSamplePanNumber);

            LoadReferencePanNumberCommand = new StrongDelegateCommand<object>(OnLoadReferencePanNumber, CanLoadReferencePanNumber);

            SettingsCommand = new StrongDelegateCommand<object>(OnSettings, CanSettings);

            TrayConfigCommand = new StrongDelegateCommand<object>(OnTrayConfigCommand);

            // Initialize validated properties
            LoadSamplePanNumber = new ValidatablePropertyInclusions(0d, 54d, new List<double>(), ((IDSCAutoSampler)Model.AutoSampler).SampleReturnLocation);
            // B and C start at 0 unless the autosampler implements IMultiDSCAutoSampler.
            LoadSamplePanNumberB = new ValidatablePropertyInclusions(0d, 54d, new List<double>(), (Model.AutoSampler is IMultiDSCAutoSampler multiSamplerB ? multiSamplerB.SampleBReturnLocation : 0));
            LoadSamplePanNumberC = new ValidatablePropertyInclusions(0d, 54d, new List<double>(), (Model.AutoSampler is IMultiDSCAutoSampler multiSamplerC ? multiSamplerC.SampleCReturnLocation : 0));
            // Both this entry and the sample A entry cast to IDSCAutoSampler, so construction
            // throws InvalidCastException for an autosampler without that interface.
            LoadReferencePanNumber = new ValidatablePropertyInclusions(0d, 54d, new List<double>(), ((IDSCAutoSampler)Model.AutoSampler).ReferenceReturnLocation);
            
            // Using dynamic binds between respective pans.
            SetInclusions();
            // NOTE: For now we only support DSCASNode subclass because converting back and forth 
            //       is a hishmash we don't want Especially with respect to the command wiring changes we've made.
            _dscAutoSampler = Model.AutoSampler as DSCASNode;
            // When the autosampler is not a DSCASNode, no node events are hooked and the entries
            // keep their constructor values.
            if (null != _dscAutoSampler)
            {
                ((MercuryNode)_dscAutoSampler).PropertyChanged += OnAutoSamplerPropertyChanged;

                // Initial population using existing samplereturn location
                LoadSamplePanNumber.Value = _dscAutoSampler.SampleReturnLocation.ToString();

                // Initial population using existing referencereturn location
                LoadReferencePanNumber.Value = _dscAutoSampler.ReferenceReturnLocation.ToString();

                if (_dscAutoSampler is DSCMultiSampleASNode multiSampleAutoSampler)
                {
                    LoadSamplePanNumberB.Value = multiSampleAutoSampler.SampleBReturnLocation.ToString();
                    LoadSamplePanNumberC.Value = multiSampleAutoSampler.SampleCReturnLocation.ToString();
                }
            }

            // Installing test sensitivity monitor from cortex.
            Model.Cortex.PropertyChanged += OnCortexPropertyChanged;
            ((IMercuryNode)Model.Cortex).ModeChanged += OnCortexModeChanged;
        }

        #endregion // Constructor.

        #region Commands.

        /// <summary>
        /// Gets the move the autosampler lid command.
        /// </summary>
        public ICommand LidCommand { get; private set; }

        /// <summary>
        /// Gets the reset the autosampler lid command.
        /// </summary>
        public ICommand ResetCommand { get; private set; }

        /// <summary>
        /// Gets the unload sample pan command.
        /// </summary>
        public ICommand SCommand { get; private set; }

        /// <summary>
        /// Gets the unload reference pan command.
        /// </summary>
        public ICommand RCommand { get; private set; }

        /// <summary>
        /// Gets the Autosampler Settings command.
        /// </summary>
        public ICommand SettingsCommand { get; private set; }

        /// <summary>
        /// Command to launch troubleshooting view
        /// </summary>
        public ICommand TrayConfigCommand { get; private set; }

        /// <summary>
        /// Gets the load sample pan command
        /// </summary>
        public ICommand LoadSamplePanNumberCommand { get; private set; }

        /// <summary>
        /// Gets the load reference pan command
        /// </summary>
        public ICommand LoadReferencePanNumberCommand { get; private set; }
        #endregion // Commands.

        #region Methods.

        /// <summary>
        /// Gets the current lid state.
        /// </summary>
        public string LidState
        {
            get
            {
                // Checked in order: motion, then disabled (only while online), then the lid
                // position. Any other lid state reads Unknown.
                if (_dscAutoSampler.IsInMotion)
                    return Properties.Resources.AutoSamplerInMotion;

                if (_dscAutoSampler.IsOnline && !_dscAutoSampler.IsEnabled)
                    return Properties.Resources.AutoSamplerDisabled;

                switch (_dscAutoSampler.LidStatus)
                {
                    case MercuryMoveLidState.Closed:
                        return Properties.Resources.CloseTheLid;
                    case MercuryMoveLidState.Open:
                        return Properties.Resources.OpenTheLid;
                }

                return Properties.Resources.Unknown;
            }
        }

        /// <summary>
        /// Gets called when the lid state is to be switched.
        /// </summary>
        /// <param name="arg">not used.</param>
        private void OnLid(object arg)
        {
            // Confirmation prompts run only while the lid reads Open. The branches are exclusive
            // and the first match wins: below 15, at or above 400, then a running procedure.
            var autoSampler = Model.AutoSampler as DSCASNode;
            if (autoSampler != null && autoSampler.LidStatus == MercuryMoveLidState.Open)
            {
                // Answering No in any prompt returns before the lid is toggled or the press is
                // logged.
                if (Model.Cortex.CurrentControlTemperature < 15F)
                {
                    if (ApplicationService.PostTAMessageBox(
                                Properties.Resources.String_Open_Lid, Properties.Resources.LidBelowAmbient,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return;
                    }
                    // Re-read after the modal prompt returns, because lid and temperature can
                    // change while it is shown. The warning is logged only if both still hold.
                    if (autoSampler.LidStatus == MercuryMoveLidState.Open && Model.Cortex.CurrentControlTemperature < 15F)
                    {
                        _notificationService.LogWarningMessage((ushort)CriticalFaultID.LidOpenPressedBelowAmbient,
                            string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.LidOpenPressedBelowAmbient));
                    }
                }
                else if (Model.Cortex.CurrentControlTemperature >= 400F)
                {
                    if (ApplicationService.PostTAMessageBox(
                                Properties.Resources.String_Open_Lid, Properties.Resources.LidAbove400C,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return;
                    }
                    // Unlike the low-temperature case, this warning is logged whenever the user
                    // answers Yes.
                    _notificationService.LogWarningMessage((ushort)CriticalFaultID.LidOpenPressedAbove400C,
                        string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.LidOpenPressedAbove400C));
                }
                else if (Model.Cortex.ProcedureRunStatus == MercuryProcedureRunStatus.Running)
                {
                    // A running procedure only asks for confirmation; nothing is logged beyond the
                    // info message below.
                    if (ApplicationService.PostTAMessageBox(
                                Properties.Resources.String_Open_Lid, Properties.Resources.LidOpenWhileRunning,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return;
                    }
                }
            }

            if (autoSampler != null)
            {
                // Cycle open/close. This is necessary to allow dsc method to handle the process of closing and returning to active reservoir.
                autoSampler.LidStatus = (autoSampler.LidStatus == MercuryMoveLidState.Closed) ? MercuryMoveLidState.Open : MercuryMoveLidState.Closed;
            }

            // Built from LidStatus as it reads after the toggle above, or Closed text when no
            // DSCASNode is present.
            _notificationService.LogInfoMessage((ushort)2512,
                string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.LidPress,
                (autoSampler != null && autoSampler.LidStatus == MercuryMoveLidState.Closed) ? Properties.Resources.Open : Properties.Resources.Closed));
        }

        /// <summary>
        /// Gets called when we need to determine if we can start a lid move.
        /// </summary>
        /// <param name="arg">not used.</param>
        /// <returns>true if we can perform the lid move.</returns>
        private bool CanLid(object arg)
            => Model.AutoSampler.IsAvailable && !Model.AutoSampler.IsInMotion;

        /// <summary>
        /// User hit the reset autosampler button.
        /// </summary>
        /// <param name="arg"></param>
        private void OnReset(object arg)
        {
            // Reset sets no busy flag of its own. A second press is held off only by the
            // availability, motion and test checks.
            AssertCanExecuteChanges();

            // This will take a while but withevents it queues an event later...
            // the callback serves mainly to keep us re-evaluating can-execute.
            _dscAutoSampler.Reset(c =>
            {
                AssertCanExecuteChanges();
            });
        }

        /// <summary>
        /// Is it okay to perform a reset?
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CanReset(object arg)
            => BaseCanLoadUnloadAutosampler();

        /// <summary>
        /// User hit the unload sample button.
        /// </summary>
        /// <param name="arg"></param>
        private void OnUnloadSample(object arg)
        {
            // Set and requeried before the move starts so the button disables at once. Only the
            // completion callback clears the flag.
            _unloadingSample = true;
            AssertCanExecuteChanges();

            if (_dscAutoSampler is DSCMultiSampleASNode multiSampleAutoSampler)
            {
                _notificationService.LogDebugButtonPressMessage(
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.UnloadSamplePan, _dscAutoSampler.SampleReturnLocation + ", " + multiSampleAutoSampler.SampleBReturnLocation + ", " + multiSampleAutoSampler.SampleCReturnLocation));
                multiSampleAutoSampler.UnloadAllSamples(b =>
                {
                    _unloadingSample = false;
                    AssertCanExecuteChanges();
                }, synchronous: true);
                // Returns so the single-sample unload below does not also run.
                return;
            }

            _notificationService.LogDebugButtonPressMessage(
                string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.UnloadSamplePan, _dscAutoSampler.SampleReturnLocation));

            _dscAutoSampler.UnloadSample(b =>
            {
                _unloadingSample = false;
                AssertCanExecuteChanges();
            }, synchronous: true);

        }

        /// <summary>
        /// Can the sample pan be unloaded to the preset position
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CanUnloadSample(object arg)
        {
            // The busy flag is checked first, so a pending unload disables the button regardless
            // of slot state.
            if (_unloadingSample)
            {
                return false;
            }

            // Is there a pan that was loaded into the instrument?
            if (_dscAutoSampler is DSCMultiSampleASNode multiSampleAutoSampler)
            {
                // Multi-sample unload is allowed when any of A, B or C holds a nonzero slot;
                // single-sample needs slot A nonzero.
                if ((multiSampleAutoSampler.SampleReturnLocation == 0) && (multiSampleAutoSampler.SampleBReturnLocation == 0) && (multiSampleAutoSampler.SampleCReturnLocation == 0))
                {
                    return false;
                }
            }
            else
            {
                if (_dscAutoSampler.SampleReturnLocation == 0)
                {
                    return false;
                }
            }

            return BaseCanLoadUnloadAutosampler();
        }

        /// <summary>
        /// User hit the unload reference button.
        /// </summary>
        /// <param name="arg"></param>
        private void OnUnloadReference(object arg)
        {
            // Same busy-flag pattern as the sample unload: set and requeried before the move,
            // cleared only in the callback.
            _unloadingReference = true;
            AssertCanExecuteChanges();

            _notificationService.LogDebugButtonPressMessage(
                string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.UnloadReferencePan, _dscAutoSampler.ReferenceReturnLocation));

            _dscAutoSampler.UnloadReference(b =>
            {
                _unloadingReference = false;
                AssertCanExecuteChanges();
            }, synchronous: true);
        }

        /// <summary>
        /// Can the reference pan be unloaded to the preset position.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CanUnloadReference(object arg)
        {
            if (_unloadingReference)
            {
                return false;
            }

            // A reference slot of 0 means nothing to return, and the shared checks are then
            // skipped.
            return (_dscAutoSampler.ReferenceReturnLocation != 0 && BaseCanLoadUnloadAutosampler());
        }

        /// <summary>
        /// Requests the autosampler options dialog.
        /// </summary>
        /// <param name="arg"></param>
        private void OnSettings(object arg)
        {
            // The options page key is passed through unchanged.
            ApplicationService.RequestOptions("OptionsAutoSampler");
        }

        /// <summary>
        /// Shouldn't we always be able to go to settings?
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CanSettings(object arg) { return true; }

        /// <summary>
        /// Called to launch the troubleshooting view.
        /// </summary>
        /// <param name="arg"></param>
        private void OnTrayConfigCommand(object arg)
        {
            ApplicationService.DisplayTrayConfig();
        }

        /// <summary>
        /// Called when we need to Load a sample pan.
        /// </summary>
        /// <param name="parameter">The single parameter is not used.</param>
        private void OnLoadSamplePanNumber(object parameter)
        {
            // Only this flag guards sample loading. The multi-sample call also loads the
            // reference, yet it does not set _loadingReference.
            _loadingSample = true;
            AssertCanExecuteChanges();

            _notificationService.LogDebugButtonPressMessage("Load Sample Pan " + (LoadSamplePanNumber) + " Pressed from control panel");
            if (_dscAutoSampler is DSCMultiSampleASNode multiSampleAutoSampler)
            {
                // Loads A, B, C and the reference in one call. The double values are truncated by
                // the cast, e.g. 12.7 becomes 12.
                multiSampleAutoSampler.LoadSamples((int)LoadSamplePanNumber.DoubleValue, (int)LoadSamplePanNumberB.DoubleValue, (int)LoadSamplePanNumberC.DoubleValue,
                    (int)LoadReferencePanNumber.DoubleValue, b => { _loadingSample = false; AssertCanExecuteChanges(); });
                return;
            }
            _dscAutoSampler.LoadSample((int)LoadSamplePanNumber.DoubleValue, b => { _loadingSample = false; AssertCanExecuteChanges(); });
        }

        /// <summary>
        /// Called when we need to determine if we can Load a sample pan.
        /// </summary>
        /// <param name="arg">not used.</param>
        /// <returns>true if we can Load the sample, else false.</returns>
        private bool CanLoadSamplePanNumber(object arg)
        {
            // For multi-sample, errors in B, C or the reference also block the load, because all
            // four go into the same LoadSamples call.
            if (LoadSamplePanNumber.HasErrors)
            {
                return false;
            }
            if (_dscAutoSampler is DSCMultiSampleASNode)
            {
                if (LoadSamplePanNumberB.HasErrors)
                {
                    return false;
                }
                if (LoadSamplePanNumberC.HasErrors || LoadReferencePanNumber.HasErrors)
                {
                    return false;
                }
            }
            if (_loadingSample)
            {
                return false;
            }
            return BaseCanLoadUnloadAutosampler();
        }

        /// <summary>
        /// Called when we need to Load a reference pan.
        /// </summary>
        /// <param name="arg">not used.</param>
        private void OnLoadReferencePanNumber(object arg)
        {
            _loadingReference = true;
            AssertCanExecuteChanges();

            _notificationService.LogDebugButtonPressMessage("Load Reference Pan " + (LoadReferencePanNumber) + " Pressed from control panel");
            // Same truncating cast as the sample load. The callback clears only the reference
            // flag.
            _dscAutoSampler.LoadReference((int)LoadReferencePanNumber.DoubleValue, b => { _loadingReference = false; AssertCanExecuteChanges(); });
        }

        /// <summary>
        /// Called when we need to determine if we can Load a reference pan.
        /// </summary>
        /// <param name="arg">not used.</param>
        /// <returns>true if we can Load the reference, else false.</returns>
        private bool CanLoadReferencePanNumber(object arg)
        {
            if (LoadReferencePanNumber.HasErrors)
            {
                return false;
            }
            if (_loadingReference)
            {
                return false;
            }
            if (!BaseCanLoadUnloadAutosampler())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Base checks for commands that require autosampler activity.
        /// </summary>
        /// <returns></returns>
        private bool BaseCanLoadUnloadAutosampler()
        {
            // Shared gate for reset, load and unload. The per-command busy flags are checked by
            // each command on top of this.
            if (_testInProgress)
            {
                return false;
            }
            if (!Model.AutoSampler.IsAvailable)
            {
                return false;
            }
            if (Model.AutoSampler.IsInMotion)
            {
                return false;
            }

            return true;
        }

        #endregion // Methods.

        #region Model.

        /// <summary>
        /// Sets the available pans in the UI inclusions dropdown.
        /// </summary>
        /// <remarks>
        /// List the rest of the options when this one changes.
        /// </remarks>
        private void SetInclusions()
        {
            // Single-sample: the sample and reference entries each get the other's value as their
            // only inclusion. A 0 clears the list, e.g. sample 12 and reference 5 give {5} and
            // {12}.
            if (!(Model.AutoSampler is DSCMultiSampleASNode))
            {
                if (LoadReferencePanNumber.DoubleValue != 0)
                {
                    LoadSamplePanNumber.SetInclusions(new List<double> { LoadReferencePanNumber.DoubleValue });
                }
                else
                {
                    LoadSamplePanNumber.ClearInclusions();
                }

                if (LoadSamplePanNumber.DoubleValue != 0)
                {
                    LoadReferencePanNumber.SetInclusions(new List<double> { LoadSamplePanNumber.DoubleValue });
                }
                else
                {
                    LoadReferencePanNumber.ClearInclusions();
                }
                return;
            }

            // Multi-sample: each entry gets the nonzero values of the other three, e.g. A=3, B=0,
            // C=9, Ref=12 gives A {9,12} and B {3,9,12}.
            LoadSamplePanNumber.SetInclusions(GetInclusions(SampleLocationEnum.SampleA));
            LoadSamplePanNumberB.SetInclusions(GetInclusions(SampleLocationEnum.SampleB));
            LoadSamplePanNumberC.SetInclusions(GetInclusions(SampleLocationEnum.SampleC));
            LoadReferencePanNumber.SetInclusions(GetInclusions(SampleLocationEnum.Reference));
        }

        /// <summary>
        /// Gets the inclusions based on the pan selected
        /// </summary>
        /// <param name="location"></param>
        private List<double> GetInclusions(SampleLocationEnum location)
        {
            // Equal values in two other entries appear twice. A location not handled below yields
            // an empty list.
            var ret = new List<double>();
            switch (location)
            {
                case SampleLocationEnum.SampleA:
                    // add the slots of other pans and reference
                    if (LoadSamplePanNumberB.DoubleValue != 0)
                    {
                        ret.Add(LoadSamplePanNumberB.DoubleValue);
                    }
                    if (LoadSamplePanNumberC.DoubleValue != 0)
                    {
                        ret.Add(LoadSamplePanNumberC.DoubleValue);
                    }
                    if (LoadReferencePanNumber.DoubleValue != 0)
                    {
                        ret.Add(LoadReferencePanNumber.DoubleValue);
                    }
                    break;
                case SampleLocationEnum.SampleB:
                    // add the slots of other pans and reference
                    if (LoadSamplePanNumber.DoubleValue != 0)
                    {
                        ret.Add(LoadSamplePanNumber.DoubleValue);
                    }
                    if (LoadSamplePanNumberC.DoubleValue != 0)
                    {
                        ret.Add(LoadSamplePanNumberC.DoubleValue);
                    }
                    if (LoadReferencePanNumber.DoubleValue != 0)
                    {
                        ret.Add(LoadReferencePanNumber.DoubleValue);
                    }
                    break;
                case SampleLocationEnum.SampleC:
                    // add the slots of other pans and reference
                    if (LoadSamplePanNumberB.DoubleValue != 0)
                    {
                        ret.Add(LoadSamplePanNumberB.DoubleValue);
                    }
                    if (LoadSamplePanNumber.DoubleValue != 0)
                    {
                        ret.Add(LoadSamplePanNumber.DoubleValue);
                    }
                    if (LoadReferencePanNumber.DoubleValue != 0)
                    {
                        ret.Add(LoadReferencePanNumber.DoubleValue);
                    }
                    break;
                case SampleLocationEnum.Reference:
                    // add the slots of other pans and reference
                    if (LoadSamplePanNumberB.DoubleValue != 0)
                    {
                        ret.Add(LoadSamplePanNumberB.DoubleValue);
                    }
                    if (LoadSamplePanNumberC.DoubleValue != 0)
                    {
                        ret.Add(LoadSamplePanNumberC.DoubleValue);
                    }
                    if (LoadSamplePanNumber.DoubleValue != 0)
                    {
                        ret.Add(LoadSamplePanNumber.DoubleValue);
                    }
                    break;
            }
            return ret;
        }
        #endregion // Model.

        #region Can Execute

        /// <summary>
        /// Called from load and unload callbacks and from the thread-pool handlers below, so the
        /// Dispatcher is passed with each command. SettingsCommand and TrayConfigCommand are not
        /// re-evaluated here: CanSettings is always true and tray config has no can-execute check.
        /// </summary>
        private void AssertCanExecuteChanges()
        {
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(SCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(ResetCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(LidCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(RCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(LoadSamplePanNumberCommand, Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(LoadReferencePanNumberCommand, Dispatcher);
        }

        #endregion  // Can Execute

        #region Dispose

        public override void Dispose()
        {
            base.Dispose();

            SCommand = null;
            RCommand = null;
            LoadSamplePanNumberCommand = null;
            LoadReferencePanNumberCommand = null;
            LidCommand = null;
            ResetCommand = null;
        }

        #endregion

        /// <summary>
        /// Each change is handled on a separate thread-pool task, so the node's thread returns at
        /// once. Notifications for quick successive changes may run in any order.
        /// </summary>
        private void OnAutoSamplerPropertyChanged(object sender, PropertyChangedEventArgs args)
            => Task.Factory.StartNew(() =>
                   {
                       switch (args.PropertyName)
                       {
                           case nameof(DSCASNode.LidStatus):
                               RaisePropertyChanged(nameof(LidState));
                               break;
                           // All three sample slots feed the one sample tooltip, which lists no B
                           // or C slot.
                           case nameof(MercuryAutoSamplerNode.SampleReturnLocation):
                           case nameof(DSCMultiSampleASNode.SampleBReturnLocation):
                           case nameof(DSCMultiSampleASNode.SampleCReturnLocation):
                               RaisePropertyChanged(nameof(UnloadSampleTooltip));
                               break;
                           case nameof(DSCASNode.ReferenceReturnLocation):
                               RaisePropertyChanged(nameof(UnloadReferenceTooltip));
                               break;
                           // IsInMotion is checked first by the lid text and both tooltips, so all
                           // three are refreshed.
                           case nameof(DSCASNode.IsAvailable):
                           case nameof(DSCASNode.IsInMotion):
                               RaisePropertyChanged(nameof(LidState));
                               RaisePropertyChanged(nameof(UnloadSampleTooltip));
                               RaisePropertyChanged(nameof(UnloadReferenceTooltip));
                               break;
                       }

                       // Requeried for every property name, including ones not listed above.
                       AssertCanExecuteChanges();
                   });

        private void OnCortexPropertyChanged(object sender, PropertyChangedEventArgs args)
            => Task.Factory.StartNew(() =>
                   {
                       // Cortex properties other than the run status are ignored.
                       switch (args.PropertyName)
                       {
                           case nameof(ICortex.ProcedureRunStatus):
                               AssertCanExecuteChanges();
                               break;
                       }
                   });

        private void OnCortexModeChanged(object sender, EventArgs args)
        => Task.Factory.StartNew(() =>
               {
                   // A test counts as running only when the sender is an IMercuryNode with an
                   // active experiment. Any other sender clears the flag.
                   if (sender is IMercuryNode node
                       && node.IsExperimentActive)
                   {
                       _testInProgress = true;
                       AssertCanExecuteChanges();
                   }
                   else
                   {
                       _testInProgress = false;
                       AssertCanExecuteChanges();
                   }
               });
    }
}
