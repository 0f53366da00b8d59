/*
 * The view model behind the automatic calibration tab. Its constructor resolves its services,
 * wires three commands, subscribes to property changes on the instrument's Cortex and on the
 * calibration model, and asks a connected instrument for its heat flow type. That heat flow type
 * drives most of the logic: the T4P mode flag, the default sensitivity filter, which view fills
 * "TZeroRegion" and which calibration check flags get cleared. The first view load with a
 * connected instrument navigates every region named in OnViewLoaded; after that, heat flow type
 * changes only swap the T-zero region.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Prism.Regions;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryDSCCalibrationService;
using CalroVex.PrismUtility;
using CalroVex.ThermalResources.Properties;
using CalroVex.UIComponents;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public class AutoCalibrationTabViewModel : ViewModel<ICalibrationService>, IAutoCalibrationTabViewModel
    {
        //Data elements *************************************************************************
        private readonly IMercuryInstrument _instrument;
        private readonly IRegionManager _regionManager;
        private readonly IDscCalibrationService _dscCalibrationService;
        private IMercuryInstrument _instrumentService;
        private IApplicationService _appService;
        /// <summary>
        /// Becomes true once OnViewLoaded has navigated the regions, so that navigation happens
        /// only once per instance.
        /// </summary>
        private bool _userViewed;

        //CTORs *********************************************************************************

        /// <summary>
        /// Default CTOR (for XAML).
        /// </summary>
        public AutoCalibrationTabViewModel()
        {
            TestService = Resolve<ITestService>();
            _instrument = Resolve<IMercuryInstrument>();
            _regionManager = Resolve<IRegionManager>();
            NotificationService = Resolve<INotificationService>();
            AppService = Resolve<IApplicationService>();
            InstrumentService = Resolve<IMercuryInstrument>();
            // Model comes from the ViewModel base class, and the "as" cast yields null if it is
            // not a DSC calibration service. The handlers below use this field directly, so the
            // model must be one.
            _dscCalibrationService = Model as IDscCalibrationService;

            DefaultCommand = new StrongDelegateCommand<object>(OnDefaultCommand);
            SelectFilePath = new StrongDelegateCommand<object>(OnSelectFilePathCommand);
            ViewLoaded = new StrongDelegateCommand<object>(OnViewLoaded);

            // With this subscription, a change of HeatFlowType on the Cortex reaches
            // InstrumentServiceOnPropertyChanged, which switches regions, flags and filter
            // defaults.
            InstrumentService.Cortex.PropertyChanged +=
                InstrumentServiceOnPropertyChanged;

            if (_instrument.IsConnected)
            {
                // The request is not awaited, so the line below reads whatever heat flow type the
                // Cortex holds at this moment.
                _instrument.SendCommandAsync(new DSCCmdGetHeatFlowTypeCommand());
            }

            // This relies on the enum order: any heat flow type equal to or above DSCSC counts as
            // T4P mode. The hard cast throws if the instrument is not a DSCInstrument.
            _dscCalibrationService.InT4PMode = ((DSCInstrument) _instrument).DscCortex.HeatFlowType >=
                                               MercuryHeatFlowType.DSCSC;

            Model.PropertyChanged += ModelOnPropertyChanged;
        }


        // IAutoCalibrationTabViewModel implementation  *****************************************

        /// <summary>
        ///     Default command.
        /// </summary>
        public ICommand DefaultCommand { get; private set; }

        /// <summary>
        ///     Select file path command.
        /// </summary>
        public ICommand SelectFilePath { get; private set; }

        /// <summary>
        ///     View loaded command.
        /// </summary>
        public ICommand ViewLoaded { get; protected set; }

        /// <summary>
        ///     Gets the T-Zero Label
        /// </summary>
        public string TzeroLabel
        {
            get
            {
                // The plain DSC heat flow type shows the T1 baseline label, and every other type
                // shows T-zero. OnViewLoaded compares against this label to choose between the T1
                // and T-zero views. A non-DSCInstrument makes the "as" cast null and this line
                // throw.
                if ((InstrumentService as DSCInstrument).DscCortex.HeatFlowType == MercuryHeatFlowType.DSC)
                {
                    return Resources.T1Baseline;
                }

                return Resources.Tzero;
            }
        }

        /// <summary>
        ///     Instrument service.
        /// </summary>
        public IMercuryInstrument InstrumentService
        {
            get { return _instrumentService; }

            set
            {
                _instrumentService = value;
                RaisePropertyChanged("InstrumentService");
            }
        }

        /// <summary>
        ///     Notification service.
        /// </summary>
        public INotificationService NotificationService { get; protected set; }

        /// <summary>
        ///     Test service.
        /// </summary>
        public ITestService TestService { get; protected set; }

        /// <summary>
        ///     Application service.
        /// </summary>
        public IApplicationService AppService
        {
            get
            {
                return _appService;
            }

            protected set
            {
                _appService = value;
                RaisePropertyChanged("AppService");
            }
        }


        // Event handlers ************************************************************************

        /// <summary>
        /// Fires when a property of the calibration service changes.
        /// </summary>
        /// <param name="sender">Sender Model</param>
        /// <param name="propertyChangedEventArgs">Property changed event args</param>
        private void ModelOnPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // When last-used settings are loaded, this clears the check flags that do not fit the
            // current heat flow type, using the same rule as InstrumentServiceOnPropertyChanged.
            // DSC clears T-zero, reversing Cp and direct Cp; any other type clears T1.
            if (propertyChangedEventArgs.PropertyName == "LastUsedLoaded")
            {
                if ((_instrumentService as DSCInstrument).DscCortex.HeatFlowType == MercuryHeatFlowType.DSC)
                {
                    // Each flag is written only when it is currently set, so flags that are
                    // already false are never assigned.
                    if (_dscCalibrationService.TzeroChecked)
                    {
                        _dscCalibrationService.TzeroChecked = false;
                    }

                    if (_dscCalibrationService.RevCpChecked)
                    {
                        _dscCalibrationService.RevCpChecked = false;
                    }

                    if (_dscCalibrationService.DirectCpChecked)
                    {
                        _dscCalibrationService.DirectCpChecked = false;
                    }
                }
                else
                {
                    if (_dscCalibrationService.T1Checked)
                    {
                        _dscCalibrationService.T1Checked = false;
                    }
                }
            }
        }

        /// <summary>
        ///     Sets the file directory to the default save path.
        /// </summary>
        /// <param name="arg">Event arguments</param>
        private void OnDefaultCommand(object arg)
        {
            Model.FileDirectory = AppService.DefaultSavePath;
        }

        /// <summary>
        ///     Select file path command.
        /// </summary>
        /// <param name="arg">The argument.</param>
        private void OnSelectFilePathCommand(object arg)
        {
            var folderBrowser = new TAFolderBrowser();
            // A cancelled or otherwise dismissed dialog leaves the current directory unchanged.
            if (folderBrowser.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            Model.FileDirectory = folderBrowser.SelectedDirectory;
        }

        private void InstrumentServiceOnPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "HeatFlowType")
            {
                // Types below DSCS4Plus get the standard filter default, and DSCS4Plus and above
                // get the T4Plus default. The setting is overwritten on every heat flow type
                // change, including any value the user entered.
                if ((_instrument as DSCInstrument).DscCortex.HeatFlowType <
                    MercuryHeatFlowType.DSCS4Plus)
                {
                    Model.SensitivityFilterSetting = Constants.CalibrationConstants.DefaultFilterSetting;
                }
                else
                {
                    Model.SensitivityFilterSetting = Constants.CalibrationConstants.DefaultT4PlusFilterSetting;
                }

                // If InstrumentService is not an IDSCInstrument, only the filter default has
                // changed; the flags, the region and the label stay as they were.
                if (!(InstrumentService is IDSCInstrument dscInstrument))
                {
                    return;
                }

                _dscCalibrationService.InT4PMode = ((DSCInstrument)_instrument).DscCortex.HeatFlowType >=
                                                   MercuryHeatFlowType.DSCSC;
                if (dscInstrument.DscCortex.HeatFlowType == MercuryHeatFlowType.DSC)
                {
                    // The navigation is queued on the dispatcher, while the three flags below are
                    // cleared at once. So the flags change before the region first switches to
                    // EmptyView and then to the T1 view.
                    Dispatcher.BeginInvoke((MethodInvoker)delegate
                    {
                        _regionManager.RequestNavigate("TZeroRegion", "EmptyView");
                        _regionManager.RequestNavigate("TZeroRegion", "T1AutoCalView");
                    });

                    _dscCalibrationService.DirectCpChecked = false;
                    _dscCalibrationService.RevCpChecked = false;
                    _dscCalibrationService.TzeroChecked = false;
                }
                else
                {
                    Dispatcher.BeginInvoke((MethodInvoker)delegate
                    {
                        _regionManager.RequestNavigate("TZeroRegion", "EmptyView");

                        // Here a multi-sample instrument chooses the multi-sample T-zero view. For
                        // the DSC heat flow type above, the T1 view is used whether or not the
                        // instrument is multi-sample.
                        if (((DSCInstrument)dscInstrument).IsMultiSample)
                        {
                            _regionManager.RequestNavigate("TZeroRegion", "MultiTzeroAutoCalView");
                        }
                        else
                        {
                            _regionManager.RequestNavigate("TZeroRegion", "TzeroAutoCalView");

                        }
                    });

                    _dscCalibrationService.T1Checked = false;
                }
                // TzeroLabel is computed from the heat flow type, so bindings must re-read it
                // after a change.
                RaisePropertyChanged("TzeroLabel");
            }
        }

        private void OnViewLoaded(object arg)
        {
            // A disconnected instrument leaves _userViewed false, so a later load event tries
            // again. A connected one gets the navigation exactly once.
            if (_userViewed)
            {
                return;
            }

            if (!_instrument.IsConnected)
            {
                return;
            }

            _userViewed = true;

            _regionManager.RequestNavigate("CellConditioningRegion", "CellConditioningAutoCalView");
            _regionManager.RequestNavigate("BaselineConditioningRegion", "BaselineConditioningAutoCalView");
            _regionManager.RequestNavigate("CellConstantRegion", "CellConstantAutoCalView");
            _regionManager.RequestNavigate("TemperatureRegion", "TempAutoCalView");
            _regionManager.RequestNavigate("DirectCpRegion", "DirectHeatCpAutoCalView");
            _regionManager.RequestNavigate("MdscCpRegion", "MdscHeatCpAutoCalView");
            // On first load, a multi-sample instrument gets the multi-sample T-zero view even for
            // the DSC heat flow type. Otherwise the label picks T1 for DSC, or T-zero for any
            // other type.
            if (((DSCInstrument)_instrument).IsMultiSample)
            {
                _regionManager.RequestNavigate("TZeroRegion", "MultiTzeroAutoCalView");
            }
            else
            {
                _regionManager.RequestNavigate("TZeroRegion",
                    TzeroLabel == Resources.T1Baseline ? "T1AutoCalView" : "TzeroAutoCalView");
            }
            _regionManager.RequestNavigate("StabilizationRegion", "StabilizationView");
        }
    }
}
