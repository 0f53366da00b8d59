/*
 * Drives the general control panel for a DSC instrument. It exposes live readings (sample, flange
 * and flow values), status and tooltip text, and commands that toggle the cooler, events, lid, air
 * cool, shutter, heater power and LN2 pump fill, or send a standby temperature and a gas flow
 * rate. The constructor takes DSC-specific nodes from Model, builds the two input properties and
 * the commands, then subscribes to change events on the units service and on the Cortex, GDM,
 * autosampler, PCA, FEP and LNP nodes. Each handler raises change notifications for the derived
 * string properties and re-evaluates command availability through AssertCanExecuteChanges. Most
 * handlers queue that work on a Task. Three fields cache instrument state between events:
 * procedure status, cooler type and air-cool state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.ThermalResources.Properties;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;
using CalroVex.TAResourcesXAML.SupportClasses.Validators;
using CalroVex.ThermalCommon;
using CalroVex.CommonComponents.Variables;
using WinForms = System.Windows.Forms;

namespace CalroVex.MercuryDscViewModels.ViewModels
{
    /// <summary>
    /// Every display property is computed on each read from the model nodes and services. Nothing
    /// is stored except the cached fields below, so change notifications from the event handlers
    /// are the only thing that makes a bound view refresh.
    /// </summary>
    internal class GeneralViewModel : ViewModel<IMercuryInstrument>, IGeneralViewModel
    {
        /// <summary>
        /// Stays null until the Cortex raises a ProcedureRunStatus change.
        /// CanStandbyTemperatureSet, CanFlowrateSet and CanFan treat null as permissive and return
        /// true.
        /// </summary>
        private MercuryProcedureRunStatus? _procedureStatus;

        private readonly INotificationService _notificationService;
        private readonly IApplicationService _applicationService;

        /// <summary>
        /// These four node references are resolved once in the constructor and never reassigned.
        /// The fields filled by an as-cast hold null when the model part is not of the DSC type.
        /// </summary>
        private readonly IDSCAutoSampler _dscAutosampler;
        private readonly DSCFEPNode _dscFepNode;
        private readonly DscLnpNode _dscLnpNode;
        private readonly ISignalsService _signalsService;
        private readonly IDSCCortexNode _dscCortexNode;
        private const double ConvertPerMinToPerS = 0.0166667;
        /// <summary>
        /// Created through the signals factory. Its VariableDisplay.Id is not used. It supplies the
        /// formatter input and the Units suffix for GasFlow and BasePurgeFlow.
        /// </summary>
        private readonly IMercuryVariable _flowRateVariable;
        /// <summary>
        /// Its VariableDisplay.Id is the key passed to the units service for every temperature
        /// conversion and unit label. It also keys the standby input.
        /// </summary>
        private readonly IMercuryVariable _temperatureVariable;
        private ITestService _testService;
        private IUnitsService _unitsService;
        /// <summary>
        /// Copied from the FEP node when the startup task runs and again on each CoolerType change.
        /// CurrentCooler reads this copy, while CoolerButtonText and CoolerState read the node
        /// directly.
        /// </summary>
        private MercuryCoolerTypeEnum _lastKnownCoolerType;
        /// <summary>
        /// Last GDM AirCool value seen. It starts at the enum's default value, so a first report of
        /// that same value does not raise AirCoolStateToolTip.
        /// </summary>
        private MercurySolenoidState _lastState;
        private IValidatableProperty _standbyTemperature;
        private IValidatableProperty _gdmFlowControlInput;

        public GeneralViewModel(IApplicationService applicationService,
                                INotificationService notificationService,
                                ISignalsService signalsService,
                                ITestService testService,
                                IUnitsService unitsService)
        {
            // TemperatureReading checks the live temperature signal against these values.
            // List.Contains compares floats with float.Equals, which treats NaN as equal to NaN,
            // so the NaN entry does match.
            _badValues = new List<float> { 1e+37f, 1.01e+37f, 1.02e+37f, 1.03e+37f, float.NaN, float.NegativeInfinity, float.PositiveInfinity };
            // Each injected service is required; passing null throws ArgumentNullException before
            // any model wiring happens.
            _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _signalsService = signalsService ?? throw new ArgumentNullException(nameof(signalsService));
            _testService = testService ?? throw new ArgumentNullException(nameof(testService));
            _unitsService = unitsService ?? throw new ArgumentNullException(nameof(unitsService));
            

            // The as-casts give null instead of throwing. The direct casts to DSCInstrument here
            // and in later members throw InvalidCastException if Model is not a DSCInstrument.
            _dscAutosampler = Model.AutoSampler as IDSCAutoSampler;
            _dscFepNode = Model.FEP as DSCFEPNode;
            _dscLnpNode = ((DSCInstrument)Model).LNP as DscLnpNode;
            _dscCortexNode = Model.Cortex as IDSCCortexNode;
            // Both variables are bound to the application's variables handler. The units and
            // formatter calls below depend on them being created before the properties that use
            // their ids.
            _temperatureVariable = _signalsService.Factory.Create(
                _applicationService.VariablesHandler, VariableConstants.Temperature,
                "", "");
            _flowRateVariable =  _signalsService.Factory.Create(_applicationService.VariablesHandler, ThermalVariableConstants.mLPerMinOnly, "", "");

            // The first argument depends on the user level. UserLevel cast to int of 2 or less
            // gives 0, so level 2 yields (0, 100, 50), and level 3 yields (10, 100, 50). The
            // values are fixed at construction and do not follow later user-level changes.
            StandbyTemperature = new ValidatableVariableProperty((int)_applicationService.UserLevel <= 2 ? 0 : 10, 100, 50, _temperatureVariable.VariableDisplay.Id);
            GDMFlowControlInput = new ValidatableVariableProperty(0, 300, 50, _flowRateVariable.VariableDisplay.Id);

            VariablesManager.Instance.FindVariable(VariableConstants.TempRateCperMin);

            // Each command pairs an execute method with a predicate. FillLnpCommand is built
            // without a predicate, and AirCoolCommand uses CanFan.
            CoolerToggleCommand = new StrongDelegateCommand<object>(OnCoolerToggle, CanCoolerToggle);
            StandbyTemperatureSetCommand = new StrongDelegateCommand<object>(OnStandbyTemperatureSet,
                CanStandbyTemperatureSet);
            FlowrateSetCommand = new StrongDelegateCommand<object>(OnFlowrateSet, CanFlowrateSet);
            LidCommand = new StrongDelegateCommand<object>(OnLid, CanLid);
            EventCommand = new StrongDelegateCommand<object>(OnEvent, CanEvent);
            AirCoolCommand = new StrongDelegateCommand<object>(OnAirCool, CanFan);
            SettingsCommand = new StrongDelegateCommand<object>(OnSettings, CanSettings);
            ShutterCommand = new StrongDelegateCommand<object>(OnShutter, CanShutter);
            FillLnpCommand = new StrongDelegateCommand<object>(OnFillLn2p);
            HeatPowerCommand = new StrongDelegateCommand<object>(OnHeaterPower, CanHeaterPower);
            // When the units service swaps its VariablesHandler, every unit-dependent string is
            // re-raised so bound text picks up the new units. This subscription stays on the
            // instance passed to the constructor even if UnitsService is later assigned.
            _unitsService.PropertyChanged += (sender, args) =>
            {
                // The notifications are raised from a thread-pool task, not on the thread that
                // raised the units event.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (args.PropertyName == nameof(_unitsService.VariablesHandler))
                    {
                        RaisePropertyChanged(nameof(TemperatureReading));
                        RaisePropertyChanged(nameof(GasFlow));
                        RaisePropertyChanged(nameof(BasePurgeFlow));
                        RaisePropertyChanged(nameof(FlowRateUnits));
                        RaisePropertyChanged(nameof(StandByUnits));
                        RaisePropertyChanged(nameof(FlangeTemperature));
                    }
                });
            };
            

            // Every real-time signal update re-raises the four reading strings. Their getters then
            // pull fresh values from the Cortex, GDM and FEP nodes.
            Model.Cortex.RealTimeSignalStatusChanged += (sender, args) => Task.Factory.StartNew(() =>
                                                                                           {
                                                                                               RaisePropertyChanged(
                                                                                                   nameof(TemperatureReading));
                                                                                               RaisePropertyChanged(
                                                                                                   nameof(BasePurgeFlow));
                                                                                               RaisePropertyChanged(nameof(GasFlow));
                                                                                               RaisePropertyChanged(
                                                                                                   nameof(FlangeTemperature));
                                                                                           });
            // A single handler filters Cortex changes by property name. Most branches only refresh
            // command availability, because the Can* predicates read these Cortex properties.
            Model.Cortex.PropertyChanged += (sender, args) => Task.Factory.StartNew(() =>
                                                                               {
                                                                                   if (args.PropertyName == nameof(Model.Cortex.Event1On))
                                                                                   {
                                                                                       RaisePropertyChanged(nameof(CoolerState));
                                                                                       RaisePropertyChanged(nameof(CoolerToolTip));
                                                                                       RaisePropertyChanged(nameof(EventToolTip));
                                                                                       // RaisePropertyChanged is also called here with no
                                                                                       // property name, in addition to the named
                                                                                       // notifications above.
                                                                                       RaisePropertyChanged();
                                                                                       AssertCanExecuteChanges();
                                                                                   }

                                                                                   if (args.PropertyName == nameof(Model.Cortex.Event2On))
                                                                                   {
                                                                                       RaisePropertyChanged(nameof(Event2ToolTip));
                                                                                       AssertCanExecuteChanges();
                                                                                   }

                                                                                   if (args.PropertyName == nameof(Model.Cortex.IsOnline))
                                                                                   {
                                                                                       // When the Cortex reports online but the PCA does
                                                                                       // not, the PCA is initialized by hand. This runs on
                                                                                       // every IsOnline notification while that condition
                                                                                       // holds.
                                                                                       if (Model.Cortex.IsOnline && !((DSCInstrument)Model).PCA.IsOnline)
                                                                                       {
                                                                                           ((DSCInstrument)Model).PCA.ManuallyInitialize();
                                                                                       }
                                                                                       AssertCanExecuteChanges();
                                                                                   }

                                                                                   if (args.PropertyName ==
                                                                                       nameof(Model.Cortex.ProcedureRunStatus))
                                                                                   {
                                                                                       // Caches the status for the Can* predicates that
                                                                                       // read _procedureStatus. CanCoolerToggle reads the
                                                                                       // live Cortex value instead.
                                                                                       _procedureStatus = Model.Cortex.ProcedureRunStatus;
                                                                                       AssertCanExecuteChanges();
                                                                                   }

                                                                                   if (args.PropertyName == nameof(Model.Cortex.ProgressMode))
                                                                                   {
                                                                                       AssertCanExecuteChanges();
                                                                                   }

                                                                                   if (args.PropertyName == nameof(Model.Cortex.InstrumentIsBusy))
                                                                                   {
                                                                                       AssertCanExecuteChanges();
                                                                                   }

                                                                               });
            // GDM changes map to the gas-selection and air-cool strings. Only IsOnline also
            // re-evaluates commands, since CanFlowrateSet and CanFan depend on it.
            Model.GDM.PropertyChanged += (sender, args) => Task.Factory.StartNew(() =>
                                                                           {
                                                                               switch (args.PropertyName)
                                                                               {
                                                                                   case nameof(Model.GDM.Gas2Type):
                                                                                       RaisePropertyChanged(nameof(GdmList));
                                                                                       RaisePropertyChanged(nameof(SelectedGas));
                                                                                       RaisePropertyChanged(nameof(GasLabel));
                                                                                       break;
                                                                                   case nameof(Model.GDM.SampleGasInputState):
                                                                                       RaisePropertyChanged(nameof(GasLabel));
                                                                                       RaisePropertyChanged(nameof(SelectedGas));
                                                                                       break;
                                                                                   case nameof(Model.GDM.AirCool):
                                                                                       // AirCoolStateToolTip is raised only when the
                                                                                       // reported state differs from the cached one.
                                                                                       // _lastState is updated on every AirCool
                                                                                       // notification either way.
                                                                                       if (Model.GDM.AirCool != _lastState)
                                                                                       {
                                                                                           RaisePropertyChanged(nameof(AirCoolStateToolTip));
                                                                                       }

                                                                                       _lastState = Model.GDM.AirCool;
                                                                                       break;
                                                                                   case nameof(Model.GDM.IsOnline):
                                                                                       AssertCanExecuteChanges();
                                                                                       RaisePropertyChanged("AirCoolState");
                                                                                       RaisePropertyChanged(nameof(GasLabel));
                                                                                       RaisePropertyChanged(nameof(SelectedGas));
                                                                                       RaisePropertyChanged(nameof(GdmList));
                                                                                       RaisePropertyChanged(nameof(SelectedGas));
                                                                                       break;
                                                                               }
                                                                           });
            // IsAvailable and IsInMotion both feed CanLid and the LidState text, so they share one
            // branch.
            Model.AutoSampler.PropertyChanged += (sender, args) => Task.Factory.StartNew(() =>
                                                                                    {
                                                                                        switch (args.PropertyName)
                                                                                        {
                                                                                            case nameof(Model.AutoSampler.LidStatus):
                                                                                                RaisePropertyChanged(nameof(LidState));
                                                                                                break;
                                                                                            case nameof(Model.AutoSampler.IsAvailable):
                                                                                            case nameof(Model.AutoSampler.IsInMotion):
                                                                                                AssertCanExecuteChanges();
                                                                                                RaisePropertyChanged(nameof(LidState));
                                                                                                break;
                                                                                        }
                                                                                    });
            ((DSCInstrument)Model).PCA.PropertyChanged += (sender, args) => Task.Factory.StartNew(() =>
                                                                                             {
                                                                                                 // PCA property names are matched as string literals,
                                                                                                 // so renaming those PCA properties silently stops
                                                                                                 // these refreshes.
                                                                                                 if (args.PropertyName ==
                                                                                                     "IsOnline" ||
                                                                                                     args.PropertyName ==
                                                                                                     "IsEnabled" ||
                                                                                                     args.PropertyName ==
                                                                                                     "IsShutterOpen" ||
                                                                                                     args.PropertyName ==
                                                                                                     "UseThirdPartyPCA")
                                                                                                 {
                                                                                                     RaisePropertyChanged(nameof(ShutterToolTip));
                                                                                                     RaisePropertyChanged(nameof(Event2ToolTip));
                                                                                                     AssertCanExecuteChanges();
                                                                                                 }
                                                                                             });

            // The FEP setup runs on a task. StandbyTemperature is seeded from the FEP before the
            // handler is attached, so an FEP change raised between these two steps is not seen.
            if (Model.FEP != null)
            {
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (_dscFepNode != null)
                    {
                        _lastKnownCoolerType = _dscFepNode.CoolerType;
                    }

                    StandbyTemperature.DoubleValue = Model.FEP.StandbyTemperature;
                    // Unlike the other handlers, this one runs its body directly on whatever
                    // thread the FEP raises PropertyChanged.
                    Model.FEP.PropertyChanged += (sender, args) =>
                    {
                        // nameof yields only the member name "CoolerType", so this compares
                        // against the FEP event's property name. The cached cooler type is updated
                        // before notifying, so CurrentCooler reads the new value.
                        if (args.PropertyName == nameof(_dscFepNode.CoolerType))
                        {
                            _lastKnownCoolerType = _dscFepNode.CoolerType;
                            AssertCanExecuteChanges();
                            RaisePropertyChanged(nameof(CurrentCooler));
                            RaisePropertyChanged(nameof(CoolerButtonText));
                            RaisePropertyChanged(nameof(CoolerState));
                        }

                        if (args.PropertyName == nameof(Model.FEP.IsOnline))
                        {
                            AssertCanExecuteChanges();
                        }

                        if (args.PropertyName == nameof(Model.FEP.StandbyTemperature))
                        {
                            // Keeps the input in step with the instrument's standby value,
                            // overwriting whatever the user had typed.
                            StandbyTemperature.DoubleValue = Model.FEP.StandbyTemperature;
                        }
                    };
                });
            }

            // The LNP node must be a DscLnpNode. Otherwise _dscLnpNode is null and this
            // subscription throws during construction.
            _dscLnpNode.PropertyChanged += (sender, args) => Task.Factory.StartNew(() =>
                                                                              {
                                                                                  if (args.PropertyName == nameof(DscLnpNode.PumpFilling))
                                                                                  {
                                                                                      RaisePropertyChanged(nameof(Ln2pFillToolTip));
                                                                                  }

                                                                                  if (args.PropertyName == nameof(DscLnpNode.PumpOn))
                                                                                  {
                                                                                      RaisePropertyChanged(nameof(CoolerState));
                                                                                  }
                                                                              });
        }

        /// <summary>
        /// Assigned in the constructor before any handler that reads it is attached.
        /// </summary>
        private List<float> _badValues;

        /// <summary>
        /// Heater power can be turned off only while the Cortex progress mode does not have the
        /// ControlledHeatingOrCooling flag set.
        /// </summary>
        private bool CanHeaterPower(object arg) => !this.Model.Cortex.ProgressMode.isSet(MercuryProgressModeEnum.ControlledHeatingOrCooling);

        private void OnHeaterPower(object obj)
        {
            // Nothing is logged or sent unless the user answers Yes to the warning.
            if (_applicationService.PostTAYesNOMessageBox(Resources.Warning, Resources.DisableHeaterPower))
            {
                _notificationService.LogDebugButtonPressMessage("Heater Power disable pressed from the control panel");
                ((DSCFEPNode)Model.FEP).TurnOffHeaterControl();
            }
        }

        public ITestService TestService
        {
            get => _testService;
            // The base helper assigns the field and raises TestService through the expression.
            // OnSettings reaches the application service through whatever instance is held here.
            protected set => RaisePropertyChanged(value, ref _testService, () => TestService);
        }

        public IUnitsService UnitsService
        {
            get => _unitsService;
            // Replacing the service here updates UnitsService, but the getters keep using
            // _unitsService directly.
            protected set => RaisePropertyChanged(value, ref _unitsService, () => UnitsService);
        }

        /// <summary>
        /// Passes each command together with the view model's Dispatcher to the helper so that
        /// availability is recomputed. Nine of the ten commands are listed; FillLnpCommand is not.
        /// </summary>
        private void AssertCanExecuteChanges()
        {
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(ShutterCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(AirCoolCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(StandbyTemperatureSetCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(EventCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(LidCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(CoolerToggleCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(FlowrateSetCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(SettingsCommand, this.Dispatcher);
            StrongDelegateCommandHelper.ReEvaluateCanExecutCommand(HeatPowerCommand, this.Dispatcher);
        }

        /// <summary>
        /// The path depends on the cooler type. For an LN2P cooler the LNP pump is switched; for
        /// any other type the Cortex CoolerOn flag is flipped. CoolerState reads the same split.
        /// </summary>
        private void OnCoolerToggle(object arg)
        {
            // The log text is built before the toggle, so it names the target state. When CoolerOn
            // is true, the message says "Off".
            _notificationService.LogDebugButtonPressMessage("Cooler toggled to " +
                                                            (_dscCortexNode.CoolerOn ? "Off" : "On") + " From control panel general view");
            if (_dscFepNode.CoolerType != MercuryCoolerTypeEnum.Ln2pCooler)
            {
                _dscCortexNode.CoolerOn = !_dscCortexNode.CoolerOn;
            }
            else
            {
                _dscLnpNode.TurnOnOffPump(!_dscLnpNode.PumpOn);
            }
        }

        /// <summary>
        /// Allowed only while the Cortex is online and no user procedure is running. This reads the
        /// live run status, not _procedureStatus.
        /// </summary>
        private bool CanCoolerToggle(object arg)
        {
            return Model.Cortex.IsOnline && Model.Cortex.ProcedureRunStatus != MercuryProcedureRunStatus.RunningUser;
        }

        /// <summary>
        /// The value is written to the FEP first, and only then is the instrument sent to standby,
        /// so GotoStandby runs after the new temperature has been assigned.
        /// </summary>
        private void OnStandbyTemperatureSet(object arg)
        {
            _notificationService.LogDebugButtonPressMessage("Standby pressed From control panel general view with value of: " + StandbyTemperature.DoubleValue);
            Model.FEP.StandbyTemperature = (float)StandbyTemperature.DoubleValue;
            Model.FEP.GotoStandby();
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this evaluates as no status yet, OR ready for
        /// use AND FEP online AND no controlled heating or cooling. While the status is still null,
        /// the FEP and progress-mode checks are not applied.
        /// </summary>
        private bool CanStandbyTemperatureSet(object arg)
        {
            return !_procedureStatus.HasValue || _procedureStatus == MercuryProcedureRunStatus.ReadyForUse
                   && Model.FEP.IsOnline && !this.Model.Cortex.ProgressMode.isSet(MercuryProgressModeEnum.ControlledHeatingOrCooling);
        }

        private void OnFlowrateSet(object arg)
        {
            _notificationService.LogDebugButtonPressMessage("Flow rate pressed From control panel general view with value of: " + GDMFlowControlInput.DoubleValue);
            // The input's double is narrowed to float for the GDM setting.
            Model.GDM.SampleFlowRateSetting = (float)GDMFlowControlInput.DoubleValue;
        }

        private bool CanFlowrateSet(object arg)
        {
            // The same grouping applies: enabled while the status is null, or when it is
            // ReadyForUse and the GDM is online.
            return !_procedureStatus.HasValue || _procedureStatus == MercuryProcedureRunStatus.ReadyForUse
                   && Model.GDM.IsOnline;
        }

        /// <summary>
        /// Confirmation is asked only when the lid is currently closed and an opening is risky. The
        /// checks run in order: a control temperature below 15.0, then one at or above 400.0, then
        /// a running user procedure. Any No answer returns without moving the lid.
        /// </summary>
        private void OnLid(object arg)
        {
            if (_dscAutosampler.LidStatus == MercuryMoveLidState.LidClosed)
            {
                if (Model.Cortex.CurrentControlTemperature < 15.0)
                {
                    if (_applicationService.PostTAMessageBox(Resources.String_Open_Lid,
                            Resources.LidBelowAmbient, WinForms.MessageBoxButtons.YesNo,
                            WinForms.MessageBoxIcon.Question) == WinForms.DialogResult.No)
                        return;
                    // The state is checked again after the modal dialog, because the lid or
                    // temperature can change while it is open. The below-ambient warning is logged
                    // only if both still hold.
                    if (_dscAutosampler.LidStatus == MercuryMoveLidState.LidClosed && Model.Cortex.CurrentControlTemperature < 15.0 )
                    {
                        _notificationService.LogWarningMessage((ushort)CriticalFaultID.LidOpenPressedBelowAmbient,
                            string.Format(Resources.LidOpenPressedBelowAmbient));
                    }
                }
                else if (Model.Cortex.CurrentControlTemperature >= 400.0)
                {
                    if (_applicationService.PostTAMessageBox(Resources.String_Open_Lid,
                            Resources.LidAbove400C, WinForms.MessageBoxButtons.YesNo,
                            WinForms.MessageBoxIcon.Question) == WinForms.DialogResult.No)
                        return;
                    // Once Yes is answered, the above-400 warning is logged without a second
                    // check.
                    _notificationService.LogWarningMessage((ushort)CriticalFaultID.LidOpenPressedAbove400C,
                        string.Format(Resources.LidOpenPressedAbove400C));
                }
                else if (Model.Cortex.ProcedureRunStatus == MercuryProcedureRunStatus.RunningUser &&
                         _applicationService.PostTAMessageBox(Resources.String_Open_Lid,
                             Resources.LidOpenWhileRunning, WinForms.MessageBoxButtons.YesNo,
                             WinForms.MessageBoxIcon.Question) == WinForms.DialogResult.No)
                    return;
            }
            // Any status other than LidOpen, including an unknown one, becomes LidOpen; only
            // LidOpen becomes LidClosed.
            _dscAutosampler.LidStatus = _dscAutosampler.LidStatus == MercuryMoveLidState.LidOpen
                ? MercuryMoveLidState.LidClosed
                : MercuryMoveLidState.LidOpen;
            // The log reads LidStatus after the assignment, so its text reflects the status the
            // node reports at that point.
            _notificationService.LogDebugButtonPressMessage(string.Format("Lid {0} pressed from general view of control panel", _dscAutosampler.LidStatus == MercuryMoveLidState.LidOpen ? Resources.Open : Resources.Closed));
        }

        private bool CanLid(object arg)
        {
            // The lid cannot move while the autosampler is unavailable or already moving, or
            // during controlled heating or cooling.
            if (!Model.AutoSampler.IsAvailable || Model.AutoSampler.IsInMotion)
                return false;
            if (Model.Cortex.ProgressMode.isSet(MercuryProgressModeEnum.ControlledHeatingOrCooling))
                return false;
            return true;
        }

        private void OnEvent(object arg)
        {
            // The command parameter is expected to be a string. A non-string, non-null argument
            // throws InvalidCastException at this cast.
            string eventNumber = (string)arg;
            if (eventNumber == null)
            {
                _notificationService.LogDebugButtonPressMessage("Invalid Argument sent to Event method From control panel general view");
            }
            else
            {
                // The log names the target state, computed before the toggle: "Off" if the chosen
                // event is currently on.
                _notificationService.LogDebugButtonPressMessage("Event " +
                                                                eventNumber + " toggled to " + (eventNumber == "1"
                                                                    ? Model.Cortex.Event1On ? "Off" : "On"
                                                                    : Model.Cortex.Event2On
                                                                        ? "Off"
                                                                        : "On") + " From control panel general view");
                // "1" toggles event 1. Any other string, for example "2" or "3", toggles event 2.
                switch (eventNumber)
                {
                    case "1":
                        Model.Cortex.Event1On = !Model.Cortex.Event1On;
                        break;
                    default:
                        Model.Cortex.Event2On = !Model.Cortex.Event2On;
                        break;
                }
            }
        }

        private bool CanEvent(object arg)
        {
            // Both event toggles are disabled while the Cortex is offline or busy.
            return Model.Cortex.IsOnline && !Model.Cortex.InstrumentIsBusy;
        }

        private void OnAirCool(object arg)
        {
            // The log text comes from the current tooltip. If the tooltip reads TurnOnAirCool, the
            // logged target is "On".
            _notificationService.LogDebugButtonPressMessage("Air cool toggled to:  " + (AirCoolStateToolTip == Resources.TurnOnAirCool ? "On" : "Off") + " From control panel general view");
            // Off becomes On; On and any other state become Off.
            Model.GDM.AirCool = Model.GDM.AirCool == MercurySolenoidState.Off
                ? MercurySolenoidState.On
                : MercurySolenoidState.Off;
        }

        /// <summary>
        /// Checks run in order: a null procedure status allows the command at once. Otherwise it
        /// needs the GDM online, an ActiveAir cooler and an idle instrument.
        /// </summary>
        private bool CanFan(object arg)
        {
            if (!_procedureStatus.HasValue)
            {
               return true;
            }
            if (!Model.GDM.IsOnline)
            {
                return false;
            }
            if (_dscFepNode.CoolerType != MercuryCoolerTypeEnum.ActiveAir)
            {
                return false;
            }
            if (Model.Cortex.InstrumentIsBusy )
            {
                return false;
            }
            return true;
        }

        private void OnSettings(object arg)
        {
            _notificationService.LogDebugButtonPressMessage("Settings pressed From control panel general view");
            // Opens the options view by requesting "OptionsGlobal" through the test service's
            // application service.
            _testService.ApplicationService.RequestOptions("OptionsGlobal");
        }

        private bool CanSettings(object arg)
        {
            return true;
        }

        private void OnShutter(object obj)
        {
            
            // The log names the target shutter state, read before ToggleShutter runs.
            _notificationService.LogDebugButtonPressMessage("Shutter toggled to " + (((DSCInstrument)Model).PCA.IsShutterOpen ? "Closed" : "Open") + " From control panel general view");
            ((DSCInstrument)Model).PCA.ToggleShutter();
        }

        private bool CanShutter(object arg)
        {
            var pca = ((DSCInstrument) Model).PCA;

            // The shutter can be toggled only when the PCA is both enabled and online. These are
            // two of the PCA properties whose changes trigger re-evaluation.
            return pca.IsEnabled && pca.IsOnline;
        }

        private void OnFillLn2p(object obj)
        {
            // Requests the opposite of the current fill state.
            _dscLnpNode.SetPumpFill(!_dscLnpNode.PumpFilling);
            // The tooltip is refreshed right away. The LNP PumpFilling handler raises it again
            // when the node reports the change.
            RaisePropertyChanged(nameof(Ln2pFillToolTip));
        }

        #region Commands

        public ICommand CoolerToggleCommand { get; private set; }
        public ICommand StandbyTemperatureSetCommand { get; private set; }
        public ICommand FlowrateSetCommand { get; private set; }
        public ICommand LidCommand { get; private set; }
        public ICommand EventCommand { get; private set; }
        public ICommand AirCoolCommand { get; private set; }
        public ICommand SettingsCommand { get; private set; }
        public ICommand ShutterCommand { get; private set; }
        public ICommand FillLnpCommand { get; private set; }
        public ICommand HeatPowerCommand { get; private set; }
        #endregion
        #region Properties

        public MercurySampleGasInputState SelectedGas
        {
            // Binds straight through to the GDM: reading and writing go to SampleGasInputState
            // with no local copy.
            get => Model.GDM.SampleGasInputState;
            set => Model.GDM.SampleGasInputState = value;
        }

        /// <summary>
        /// A new two-item list is built on every read. Input 1 is labelled with the None gas type
        /// and input 2 with the GDM's current Gas2Type. A Gas2Type change raises this property so
        /// that the label refreshes.
        /// </summary>
        public List<KeyValuePair<MercurySampleGasInputState, string>> GdmList => new List<KeyValuePair<MercurySampleGasInputState, string>>
        {
            new KeyValuePair<MercurySampleGasInputState, string>(MercurySampleGasInputState.SampleGasInput1, Resources.Gas + " 1: " + LocalizedEnums.GasSourceTypeToUserString(MercurySourceTwoGasType.None)),
            new KeyValuePair<MercurySampleGasInputState, string>(MercurySampleGasInputState.SampleGasInput2, Resources.Gas + " 2: " + LocalizedEnums.GasSourceTypeToUserString(Model.GDM.Gas2Type)),
        };
        public IValidatableProperty StandbyTemperature
        {
            // The setter assigns the field and then raises the change; it does no validation
            // itself.
            get => _standbyTemperature;
            set
            {
                _standbyTemperature = value;
                RaisePropertyChanged(nameof(StandbyTemperature));
            }
        }

        /// <summary>
        /// Unit label for the standby input, looked up through the temperature variable's id.
        /// </summary>
        public string StandByUnits => _unitsService.GetDisplayUnits(_temperatureVariable.VariableDisplay.Id);

        /// <summary>
        /// Converts the FEP flange reading into display units and appends the unit label.
        /// </summary>
        public string FlangeTemperature => $"{_unitsService.ConvertToDisplay(_temperatureVariable.VariableDisplay.Id, _dscFepNode.FlangeTemperature)} {_unitsService.GetDisplayUnits(_temperatureVariable.VariableDisplay.Id)}";

        /// <summary>
        /// Shows the shutter open/close strings based on Cortex Event2On. It is refreshed by both
        /// Cortex Event2On and PCA changes.
        /// </summary>
        public string Event2ToolTip => Model.Cortex.Event2On ? Resources.String_Close_shutter : Resources.String_Open_shutter;

        public IValidatableProperty GDMFlowControlInput
        {
            get => _gdmFlowControlInput;
            // The setter is private, so the flow input is fixed after construction.
            private set
            {
                _gdmFlowControlInput = value;
                RaisePropertyChanged(nameof(GDMFlowControlInput));
            }
        }
        
        /// <summary>
        /// The signal is checked at index GetTemperatureEnum() minus 1, because the enum value is
        /// treated as one-based. If that entry is in _badValues, or no signal status exists yet,
        /// only two spaces and the unit label are shown. Otherwise CurrentTemperature is converted
        /// to display units.
        /// </summary>
        public string TemperatureReading => Model.Cortex.RealTimeSignalsStatus != null &&
                                            !_badValues.Contains(Model.Cortex.RealTimeSignalsStatus.SignalList[
                                                Model.GetTemperatureEnum() - 1])
                ? $"{_unitsService.ConvertToDisplay(_temperatureVariable.VariableDisplay.Id, Model.Cortex.CurrentTemperature)} {_unitsService.GetDisplayUnits(_temperatureVariable.VariableDisplay.Id)}"
                : $"  {_unitsService.GetDisplayUnits(_temperatureVariable.VariableDisplay.Id)}";

        /// <summary>
        /// The number and gas type come from the selected input. For SampleGasInput2 the result is
        /// "Gas 2", then the Gas2Type name, then a colon; input 1 always shows the None gas type.
        /// </summary>
        public string GasLabel =>
            $"{Resources.Gas} {(Model.GDM.SampleGasInputState == MercurySampleGasInputState.SampleGasInput1 ? 1 : 2)} {(Model.GDM.SampleGasInputState == MercurySampleGasInputState.SampleGasInput1 ? MercurySourceTwoGasType.None : Model.GDM.Gas2Type)}:";

        /// <summary>
        /// Formats the GDM sample flow reading with the application's variable preferences, then
        /// appends the flow variable's units.
        /// </summary>
        public string GasFlow => _signalsService.Formatter.Format(_applicationService.VariablesHandler.VariablePreferences, _flowRateVariable, Model.GDM.SampleFlowRateReading) + " " + _flowRateVariable.Units;

        /// <summary>
        /// Same formatting as GasFlow, applied to the base purge flow reading.
        /// </summary>
        public string BasePurgeFlow =>  _signalsService.Formatter.Format(_applicationService.VariablesHandler.VariablePreferences, _flowRateVariable, Model.GDM.BasePurgeFlowReading) + " " + _flowRateVariable.Units;
        public string FlowRateUnits => _flowRateVariable.Units;

        /// <summary>
        /// The text names the action, not the state. Motion takes precedence, then "online but
        /// disabled". After that, a closed lid yields the open-lid text, an open lid yields the
        /// close-lid text, and any other status yields Unknown.
        /// </summary>
        public string LidState
        {
            get
            {
                if (Model.AutoSampler.IsInMotion)
                {
                    return Resources.AutoSamplerInMotion;
                }
                if (Model.AutoSampler.IsOnline && !Model.AutoSampler.IsEnabled)
                {
                    return Resources.AutoSamplerDisabled;
                }
                switch (_dscAutosampler.LidStatus)
                {
                    case MercuryMoveLidState.LidClosed:
                        return Resources.OpenTheLid;
                    case MercuryMoveLidState.LidOpen:
                        return Resources.CloseTheLid;
                    default:
                        return Resources.Unknown;
                }
            }
        }

        public string AirCoolStateToolTip
        {
            get
            {
                // Names the action, not the state. Off yields the turn-on text, On yields the
                // turn-off text, and any other state falls through to Unknown.
                switch (Model.GDM.AirCool)
                {
                    case MercurySolenoidState.Off:
                        return Resources.TurnOnAirCool;
                    case MercurySolenoidState.On:
                        return Resources.TurnOffAirCool;
                }
                return Resources.Unknown;
            }
        }

        public string CoolerState
        {
            get
            {
                // Follows the same split as OnCoolerToggle: the LNP pump state for an LN2P cooler,
                // and the Cortex CoolerOn flag for every other type.
                if (_dscFepNode.CoolerType != MercuryCoolerTypeEnum.Ln2pCooler)
                {
                    return _dscCortexNode.CoolerOn ? Resources.ON : Resources.OFF;
                }
                return _dscLnpNode.PumpOn ? Resources.ON : Resources.OFF;
            }
        }

        public string CurrentCooler
        {
            get
            {
                // Reads the cached _lastKnownCoolerType, so it lags the node until the FEP's
                // CoolerType notification arrives. Invalid and unlisted types show Unknown.
                switch (_lastKnownCoolerType)
                {
                    case MercuryCoolerTypeEnum.ActiveAir:
                        return Resources.FinnedAirCooler;
                    case MercuryCoolerTypeEnum.Ln2pCooler:
                        return Resources.LN2PCooler;
                    case MercuryCoolerTypeEnum.Quench:
                        return Resources.QuenchCooler;
                    case MercuryCoolerTypeEnum.Rcs40:
                        return Resources.RCS40Cooler;
                    case MercuryCoolerTypeEnum.Rcs90:
                        return Resources.RCS90Cooler;
                    case MercuryCoolerTypeEnum.Rcs120:
                        return Resources.RCS120;
                    default:
                        return Resources.Unknown;
                }
            }
        }

        public string CoolerToolTip =>
            _dscCortexNode.CoolerOn ? Resources.TurnOffCooler : Resources.TurnOnCooler;

        public string EventToolTip =>
            Model.Cortex.Event1On ? Resources.StringDisable_Event : Resources.String_Enable_Event;

        public string ShutterToolTip
        {
            get
            {
                // Checks run in order: offline, then disabled, then shutter closed. Only an
                // online, enabled PCA with an open shutter yields the close-shutter text.
                var pca = ((DSCInstrument) Model).PCA;

                if (!pca.IsOnline)
                {
                    return Resources.Offline;
                }
                if (!pca.IsEnabled)
                {
                    return Resources.PCADisabled;
                }
                if (!pca.IsShutterOpen)
                {
                    return Resources.OpenShutter;
                }
                return Resources.CloseShutter;
            }
        }

        /// <summary>
        /// Names the next action: stop filling while the pump is filling, otherwise start filling.
        /// </summary>
        public string Ln2pFillToolTip => _dscLnpNode.PumpFilling ? Resources.StopFillingLn2p : Resources.FillLn2p;


        /// <summary>
        /// Unlike CurrentCooler, this reads the FEP cooler type live through
        /// LocalizedStringToCoolerType.
        /// </summary>
        public string CoolerButtonText => LocalizedStringToCoolerType();
        public IApplicationService ApplicationService => _applicationService;

        #endregion

        #region Methods

        /// <summary>
        /// The mapping differs from CurrentCooler: Invalid gets its own string, LN2P and
        /// RCS40/RCS90 use shorter resources, and unlisted values show "Unknown" followed by the
        /// cooler-type word.
        /// </summary>
        private string LocalizedStringToCoolerType()
        {
            switch (_dscFepNode.CoolerType)
            {
                case MercuryCoolerTypeEnum.ActiveAir:
                    return Resources.FinnedAirCooler;
                case MercuryCoolerTypeEnum.Invalid:
                    return Resources.string_Invalid_;
                case MercuryCoolerTypeEnum.Ln2pCooler:
                    return Resources.LN2P;
                case MercuryCoolerTypeEnum.Quench:
                    return Resources.QuenchCooler;
                case MercuryCoolerTypeEnum.Rcs120:
                    return Resources.RCS120;
                case MercuryCoolerTypeEnum.Rcs40:
                    return Resources.RCS40;
                case MercuryCoolerTypeEnum.Rcs90:
                    return Resources.RCS90;
                default:
                    return $"{Resources.Unknown} {Resources.CoolerType}";
            }
        }


        public override void Dispose()
        {
            // The base is disposed first, then the two input properties. The null-conditional
            // calls skip either input that was never assigned.
            base.Dispose();
            StandbyTemperature?.Dispose();
            GDMFlowControlInput?.Dispose();
        }
        #endregion
    }
}
