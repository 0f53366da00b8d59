/*
 * Backs a DSC service dialog that shows calibration and setup values read from the instrument next
 * to editable copies, and pushes the copies back on request. One string-keyed OnApply handler
 * sends each kind of value (event timing, external event timing, Einstein constants, pan factors,
 * cell and thermocouple settings, autosampler CSV points, filter constants), then often re-reads
 * it so the "on instrument" side reflects the device. InitializeOnVisible loads both sides and
 * starts a 500 ms timer that polls autosampler service status; UnInitializeOnNonVisible stops it.
 * Dialog open and close start and stop the pressure cell's real-time listening. LNP commands go
 * straight to the LNP node captured at construction.
 */
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Input;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypes.Actions.Commands.AutoSampler;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.AutoSampler;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.PrismUtility;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercuryTypesDsc.Statuses;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;

namespace CalroVex.MercuryDscViewModels.ViewModels
{
    public class DscServicePageViewModel : ViewModel<IMercuryInstrument>, IDscServicePageViewModel, IDialogAware
    {

        /// <summary>
        /// Taken from the instrument's LNP node at construction; it is null when that node is not a
        /// DscLnpNode, and the Ln2p command handlers assume it is set.
        /// </summary>
        private DscLnpNode _ln2pNode;
        private readonly INotificationService _notificationService;
        private readonly IApplicationService _applicationService;
        /// <summary>
        /// Fires every 500 ms once enabled; without a SynchronizingObject, System.Timers.Timer
        /// raises Elapsed on a thread-pool thread, so the status poll runs off the UI thread.
        /// </summary>
        private System.Timers.Timer _StatusTimer = new System.Timers.Timer(500);
        /// <summary>
        /// Editable Einstein constants. ApplyEinsteinConstants sends nothing while this is null.
        /// </summary>
        private DSCCmdGetEinsteinConstantsResponse _einsteinConstantsToSendResponse;
        private string _cellSerialNumber;
        private CellTypes _selectedCellType;
        private ThermocoupleType _selectedThermocoupleType;
        private ThermocoupleType _selectedHeaterThermocoupleType;

        /// <summary>
        /// Each calibration here comes in a pair: the "ToSend" member is the copy the user edits,
        /// and the "OnInstrument" member is the value last read from the device.
        /// </summary>
        private IMercuryCalibration _ecalToSend;
        private IMercuryCalibration _ecalOnInstrument;
        private IMercuryCalibration _extEcalToSend;
        private IMercuryCalibration _extEcalOnInstrument;
        private DSCCmdGetEinsteinConstantsResponse _einsteinConstantsOnInstrument;
        private DSCCmdGetPanFactorsResponse _panFactorsToSend;
        private DSCCmdGetPanFactorsResponse _panFactorsOnInstrument;

        private readonly ICalibrationService _calibrationService;

        /// <summary>
        /// Counts consecutive failed status polls; a success resets it to zero, and reaching 10
        /// stops the timer.
        /// </summary>
        private int _failedGetCounter;

        /// <summary>
        /// The Model cast below requires a DSCInstrument; any other instrument type throws
        /// InvalidCastException here, before the FEP handler is hooked up.
        /// </summary>
        public DscServicePageViewModel()
        {

            Apply = new StrongDelegateCommand<object>(OnApply, CanApply);
            PerformFullLn2pCalibration = new StrongDelegateCommand<object>(OnPerformFullLn2pCalibration);
            SetLn2pTankEmpty = new StrongDelegateCommand<object>(OnSetLn2pTankEmpty);
            SetLn2pTankFull = new StrongDelegateCommand<object>(OnSetLn2pTankFull);
            SetLn2pTankEmptyToDefault = new StrongDelegateCommand<object>(OnSetLn2pTankEmptyToDefault);
            SetLn2pTankFullToDefault = new StrongDelegateCommand<object>(OnSetLn2pTankFullToDefault);
            ToggleLn2pPumpOnOff = new StrongDelegateCommand<object>(OnToggleLn2pPumpOnOff);
            FillToggleLn2pTank = new StrongDelegateCommand<object>(OnFillToggleLn2pTank);
            SetFullCounts = new StrongDelegateCommand<object>(OnSetFullCounts);
            SetEmptyCounts = new StrongDelegateCommand<object>(OnSetEmptyCounts);

            _notificationService = Resolve<INotificationService>();
            _applicationService = Resolve<IApplicationService>();
            _calibrationService = Resolve<ICalibrationService>();

            // The cast to DSCInstrument throws on another instrument type, while the "as" on LNP
            // only gives null.
            _ln2pNode = ((DSCInstrument)Model).LNP as DscLnpNode;
            PressureCal = new DSCPressureCellCalImplementation(Model, _applicationService);

            // Keeps the read-back calibrations in step with the FEP node. A clone is stored, not
            // the node's own instance. The ICloneable cast throws if the node returns a
            // calibration that does not implement it.
            Model.FEP.PropertyChanged += (sender, args) =>
            {
                // Changes raised before the node is initialized are ignored, so half-loaded
                // calibrations never reach the display.
                if (!Model.FEP.NodeInitialized)
                    return;
                if (args.PropertyName == "Ecal")
                {
                    EcalOnInstrument = (IMercuryCalibration)((ICloneable)Model.FEP.GetCalibration(CalibrationTypes.kEventTimingCalibration)).Clone();
                }
                if (args.PropertyName == "ExtEcal")
                {
                    ExtEcalOnInstrument = (IMercuryCalibration)((ICloneable)Model.FEP.GetCalibration(CalibrationTypes.kExternalEventTimingCalibration)).Clone();
                }
            };

            // Goes through the property setter rather than the field, so constructing the page
            // already reads the first signal's filter constants from the Cortex node and copies
            // them into MessageToSend.
            SelectedDeltaTFilterSignal = DeltaTFilterSignalConstants.AvailableSignals[0];


        }

        public ICommand Apply { get; set; }

        public ICalibrationService CalibrationService { get { return _calibrationService; } }


        /// <summary>
        /// InitializeOnVisible assigns the node's own calibration object here, while the FEP change
        /// handler assigns a clone.
        /// </summary>
        public IMercuryCalibration EcalOnInstrument
        {
            get { return _ecalOnInstrument; }
            set
            {
                _ecalOnInstrument = value;
                RaisePropertyChanged("EcalOnInstrument");
            }
        }

        /// <summary>
        /// Filled with a clone in InitializeOnVisible, so edits stay off the node until Apply
        /// passes this object to SetCalibration.
        /// </summary>
        public IMercuryCalibration EcalToSend
        {
            get { return _ecalToSend; }
            set
            {
                _ecalToSend = value;
                RaisePropertyChanged("EcalToSend");
            }
        }

        public IMercuryCalibration ExtEcalToSend
        {
            get { return _extEcalToSend; }
            set
            {
                _extEcalToSend = value;
                RaisePropertyChanged("ExtEcalToSend");
            }
        }

        public IMercuryCalibration ExtEcalOnInstrument
        {
            get { return _extEcalOnInstrument; }
            set
            {
                _extEcalOnInstrument = value;
                RaisePropertyChanged("ExtEcalOnInstrument");
            }
        }

        /// <summary>
        /// InitializeOnVisible assigns the same object as EinsteinConstantsOnInstrument. Edits
        /// therefore also show on the instrument side until a refresh replaces that object.
        /// </summary>
        public DSCCmdGetEinsteinConstantsResponse EinsteinConstantsToSend
        {
            get { return _einsteinConstantsToSendResponse; }
            set
            {
                _einsteinConstantsToSendResponse = value;
                RaisePropertyChanged("EinsteinConstantsToSend");
            }
        }

        public DSCCmdGetEinsteinConstantsResponse EinsteinConstantsOnInstrument
        {
            get { return _einsteinConstantsOnInstrument; }
            set
            {
                _einsteinConstantsOnInstrument = value;
                RaisePropertyChanged("EinsteinConstantsOnInstrument");
            }
        }

        /// <summary>
        /// Shares its object with PanFactorsOnInstrument after InitializeOnVisible, in the same way
        /// as the Einstein constants pair.
        /// </summary>
        public DSCCmdGetPanFactorsResponse PanFactorsToSend
        {
            get { return _panFactorsToSend; }
            set
            {
                _panFactorsToSend = value;
                RaisePropertyChanged("PanFactorsToSend");
            }
        }

        public DSCCmdGetPanFactorsResponse PanFactorsOnInstrument
        {
            get { return _panFactorsOnInstrument; }
            set
            {
                _panFactorsOnInstrument = value;
                RaisePropertyChanged("PanFactorsOnInstrument");
            }
        }

        /// <summary>
        /// Built in the constructor from the model and application service; dialog open and close
        /// start and stop its real-time listening.
        /// </summary>
        public DSCPressureCellCalImplementation PressureCal { get; set; }

        private bool CanApply(object arg)
        {
            return true;
        }

        /// <summary>
        /// The command parameter names the action. A non-string parameter becomes null, and null or
        /// an unknown name matches no case and does nothing. The Apply branches and the background
        /// tasks in InitializeOnVisible also call this directly with the Refresh names.
        /// </summary>
        private void OnApply(object obj)
        {
            switch (obj as string)
            {
                case "Ecal":
                    _notificationService.LogDebugButtonPressMessage("Apply ECAL button pressed from service page");
                    // SetCalibration returning false is the only failure signal; the user gets an
                    // error box and the instrument side is not re-read.
                    if (!Model.FEP.SetCalibration(EcalToSend, null))
                        _applicationService.PostTAMessageBox("Failed", "Failed to send ECAL values", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case "ExtEcal":
                    _notificationService.LogDebugButtonPressMessage("Apply ExtEcal button pressed from service page");
                    if (!Model.FEP.SetCalibration(ExtEcalToSend, null))
                        _applicationService.PostTAMessageBox("Failed", "Failed to send ExtEcal values", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case "RefreshEinsteinConstants":
                    // Reads the current constants with a generic get. The "as" cast yields null if
                    // the response has another type; on failure, only a debug log is written and
                    // the old value stays.
                    var einsteinConstantsResponse = Model.SendCommand(new MercuryGenericGet(16777224u, "DSCCmdGetEinsteinConstantsCommand"), null);
                    if (einsteinConstantsResponse.Result != InstrumentCommandResult.kSuccess)
                    {
                        _notificationService.LogDebugMessage("Failed to get EinsteinConstantsToSend from instrument: " + einsteinConstantsResponse.Result);
                    }
                    else
                    {
                        // Writes the field and raises the change by hand, which has the same
                        // effect as the property setter.
                        _einsteinConstantsOnInstrument = einsteinConstantsResponse.Response as DSCCmdGetEinsteinConstantsResponse;
                        RaisePropertyChanged("EinsteinConstantsOnInstrument");
                    }
                    break;
                case "ApplyEinsteinConstants":
                    _notificationService.LogDebugButtonPressMessage("Apply Einstein Constant button pressed from service page");
                    // Nothing is sent until the editable constants exist, which happens only after
                    // a refresh has succeeded.
                    if (_einsteinConstantsToSendResponse == null)
                        break;
                    // All eight temperature/constant pairs are copied, so the set command always
                    // carries the full set, not only the edited fields.
                    var setEinsteinConstantsCommand = new DSCCmdSetEinsteinConstantsCommand
                    {
                        N2Temp1 = _einsteinConstantsToSendResponse.N2Temp1,
                        N2EC1 = _einsteinConstantsToSendResponse.N2EC1,
                        N2Temp2 = _einsteinConstantsToSendResponse.N2Temp2,
                        N2EC2 = _einsteinConstantsToSendResponse.N2EC2,
                        HeTemp1 = _einsteinConstantsToSendResponse.HeTemp1,
                        HeEC1 = _einsteinConstantsToSendResponse.HeEC1,
                        HeTemp2 = _einsteinConstantsToSendResponse.HeTemp2,
                        HeEC2 = _einsteinConstantsToSendResponse.HeEC2
                    };

                    var response = Model.SendCommand(setEinsteinConstantsCommand, null);
                    if (response.Result != InstrumentCommandResult.kSuccess)
                    {
                        _applicationService.PostTAMessageBox("Failure", "Failed to set EinsteinConstant: " + response.Result, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // After a successful set, re-reads through the refresh branch so the
                        // instrument side shows what the device actually holds.
                        OnApply("RefreshEinsteinConstants");
                    }
                    break;

                case "ApplyPanFactors":
                    _notificationService.LogDebugButtonPressMessage("Apply Pan Factor button pressed from service page");
                    if (PanFactorsToSend == null)
                        break;
                    // The four pan factor fields are copied from the editable object into a set
                    // command.
                    var setPanFactorsCommand = new DSCCmdSetPanFactorsCommand
                    {
                        SamplePanFactor = PanFactorsToSend.SamplePanFactor,
                        AdjustedSamplePanFactor = PanFactorsToSend.AdjustedSamplePanFactor,
                        ReferencePanFactor = PanFactorsToSend.ReferencePanFactor,
                        AdjustReferencePanFactor = PanFactorsToSend.AdjustReferencePanFactor
                    };

                    var responsePan = Model.SendCommand(setPanFactorsCommand, null);
                    if (responsePan.Result != InstrumentCommandResult.kSuccess)
                    {
                        _applicationService.PostTAMessageBox("Failure", "Failed to set Pan Factors: " + responsePan.Result, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // Re-reads after success, mirroring the Einstein constants flow.
                        OnApply("RefreshPanFactors");
                    }
                    break;
                case "RefreshPanFactors":
                    var panFactorsResponse = Model.SendCommand(new MercuryGenericGet(16777223u, "DSCCmdGetPanFactorsCommand"), null);
                    if (panFactorsResponse.Result != InstrumentCommandResult.kSuccess)
                    {
                        _notificationService.LogDebugMessage("Failed to get PanFactorsToSend from instrument: " + panFactorsResponse.Result);
                    }
                    else
                    {
                        PanFactorsOnInstrument = panFactorsResponse.Response as DSCCmdGetPanFactorsResponse;
                    }
                    break;

                case "ApplyFactoryDefault":
                    // Factory defaults are applied only after the user confirms with Yes; the
                    // autosampler is assumed to be a DSCASNode.
                    if (_applicationService.PostTAYesNOMessageBox(
                        "AutoSampler Options",
                        "Are you sure you want to apply the Factory Defaults to this autosampler?"))
                    {
                        (Model.AutoSampler as DSCASNode).ApplyMfgDefaultsToUserCalibration();
                    }
                    break;
                case "CellSerialNumber":
                    _notificationService.LogDebugButtonPressMessage("Apply Cell serial number button pressed from service page");
                    // Only a DSCFEPNode carries a cell serial number; other FEP types are skipped
                    // without any message.
                    var cellSerialFep = Model.FEP as DSCFEPNode;
                    if (cellSerialFep != null)
                        cellSerialFep.CellSerialNumber = CellSerialNumber;
                    break;
                case "ApplyCellType":
                    _notificationService.LogDebugButtonPressMessage("Apply Cell type button pressed from service page");
                    var cellTypeFep = Model.FEP as DSCFEPNode;
                    if (cellTypeFep != null)
                        cellTypeFep.CellType = SelectedCellType;
                    break;

                // Writes a "Position,Value" header, then one line per public property of the
                // single-sample and multi-sample user calibration points, read by reflection. A
                // property P holding 12 becomes "P,12"; a null value leaves the value column
                // empty.
                case "SaveAutoSamplerCSV":
                    // pop up dialog
                    var csvSaveDlg = new SaveFileDialog();
                    csvSaveDlg.Filter = "csv files (*.csv)|*.csv";
                    csvSaveDlg.FilterIndex = 0;
                    csvSaveDlg.RestoreDirectory = true;
                    // Cancelling returns from OnApply with no file written; since nothing follows
                    // the switch, this acts like break.
                    if (csvSaveDlg.ShowDialog() != DialogResult.OK)
                        return;

                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(csvSaveDlg.FileName));

                    // assemble the csv data
                    var csvData = new StringBuilder();
                    csvData.AppendLine("Position,Value");
                    // Reflection does not guarantee property order, but the load branch matches
                    // rows by name, so row order in the file does not matter.
                    foreach (var item in (Model.AutoSampler as DSCASNode).UserCalibrationPoints.GetType().GetProperties().ToList())
                    {
                        csvData.AppendLine($"{item.Name},{item.GetValue((Model.AutoSampler as DSCASNode).UserCalibrationPoints)?.ToString()}");
                    }
                    foreach (var item in (Model.AutoSampler as DSCASNode).UserMultiSampleCalibrationPoints.GetType().GetProperties().ToList())
                    {
                        csvData.AppendLine($"{item.Name},{item.GetValue((Model.AutoSampler as DSCASNode).UserMultiSampleCalibrationPoints)?.ToString()}");
                    }

                    // Appends ".csv" only when missing, ignoring case: "cal" becomes "cal.csv",
                    // while "cal.CSV" is kept as is.
                    var csvFileName = csvSaveDlg.FileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ? csvSaveDlg.FileName : $"{csvSaveDlg.FileName}.csv";
                    File.WriteAllText(csvFileName, csvData.ToString());

                    break;
                case "LoadAutoSamplerCSV":
                    // pop up dialog
                    var csvLoadDlg = new OpenFileDialog();
                    csvLoadDlg.Filter = "csv files (*.csv)|*.csv";
                    csvLoadDlg.FilterIndex = 0;
                    csvLoadDlg.RestoreDirectory = true;
                    if (csvLoadDlg.ShowDialog() != DialogResult.OK)
                        return;

                    // Splits on '\n' and then on commas. The '\r' left by CRLF line endings is
                    // stripped from the value before conversion.
                    var values = File.ReadAllText(csvLoadDlg.FileName).Split('\n').Select(line => line.Split(',').ToArray());
                    var propertyNames = ((Model.AutoSampler as DSCASNode).UserCalibrationPoints).GetType().GetProperties().ToList();
                    var propertyNamesMultiSample = ((Model.AutoSampler as DSCASNode).UserMultiSampleCalibrationPoints).GetType().GetProperties().ToList();
                    // Values start from freshly constructed objects, so any property missing from
                    // the file keeps what those constructors give it.
                    var pData = new AutoSamplerPositionData();
                    var pDataDsc = new DscMultiSampleAutoSamplerPositionData();
                    foreach (var line in values)
                    {
                        // Names are matched against the single-sample type first. A name that
                        // exists on both types therefore fills only the single-sample object.
                        var prop = propertyNames.FirstOrDefault(x => x.Name == line[0]);
                        if (prop != null)
                        {
                            // Convert.ChangeType parses with the current culture, the same culture
                            // ToString used when saving, and throws if the text does not fit the
                            // property type.
                            prop.SetValue(pData, Convert.ChangeType(line[1].Replace("\r", ""), prop.PropertyType));
                        }
                        else
                        {
                            var propMulti = propertyNamesMultiSample.FirstOrDefault(x => x.Name == line[0]);
                            if (propMulti != null)
                            {
                                propMulti.SetValue(pDataDsc, Convert.ChangeType(line[1].Replace("\r", ""), propMulti.PropertyType));
                            }
                        }
                    }

                    // Both objects are applied separately; each success is logged, and a failed
                    // apply logs nothing.
                    if ((Model.AutoSampler as DSCASNode).ApplyCalPointsToUserCalibration(pData))
                    {
                        _notificationService.LogDebugMessage("Successfully set autosampler values on the instrument", true);
                    }
                    if ((Model.AutoSampler as DSCASNode).ApplyCalPointsToUserCalibration(pDataDsc))
                    {
                        _notificationService.LogDebugMessage("Successfully set multi sample autosampler values on the instrument", true);
                    }
                    break;

                case "ApplyThermocoupleType":
                    _notificationService.LogDebugButtonPressMessage("Apply Thermocouple Type button pressed from service page");
                    // Only a DSCFEPNode takes the thermocouple selection; other FEP types are
                    // skipped.
                    var thermocoupleFep = Model.FEP as DSCFEPNode;
                    if (thermocoupleFep !=null)
                        thermocoupleFep.ThermocoupleSelection = SelectedThermocoupleType;
                    break;

                case "ApplyHeaterThermocoupleType":
                    _notificationService.LogDebugButtonPressMessage("Apply Heater Thermocouple Type button pressed from service page");
                    // Same pattern as the thermocouple branch, but for the heater thermocouple
                    // setting.
                    var heaterThermocoupleFep = Model.FEP as DSCFEPNode;
                    if (heaterThermocoupleFep != null)
                        heaterThermocoupleFep.HeaterTcType = SelectedHeaterThermocoupleType;

                    break;

                case "ClearPressure":
                    // Sends the pressure calibration's ToSend values with TimeApplied reset to
                    // DateTime.MinValue; the result is reported to the user as clearing the
                    // pressure cell calibration.
                    PressureCal.PressureCellValuesToSend.TimeApplied = DateTime.MinValue;
                    if (Model.FEP.SetCalibration(PressureCal.PressureCellValuesToSend, null))
                    {
                        _applicationService.PostTAMessageBox("Success!", "Successfully cleared the pressure cell calibration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        Model.Log.Debug("Failed to send Pressure Cell cal");
                        _applicationService.PostTAMessageBox("Failed!", "Failed to clear the pressure cell calibration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    break;

                case "ApplyFilterConstant":
                    // Builds a set message from the bindable values. On success, reads back the
                    // signal held in MessageToSend and checks it against the page's selected
                    // signal, logging a null or mismatched reply. Unlike the signal setter, this
                    // does not repopulate MessageToSend.
                    var toUse = MessageToSend.PopulateSetFromThis();
                    if (((IDSCCortexNode)Model.Cortex).SetFilterConstants(toUse))
                    {
                        InstrumentValue = ((IDSCCortexNode)Model.Cortex).GetFilterConstants(MessageToSend.SelectedSignal);
                        if (InstrumentValue is null || InstrumentValue.SelectedSignal != _selectedDeltaTFilterSignal)
                            _notificationService.LogDebugMessage("Instrument Response from Get Filter Constants was either null or not matching the requested signal.  Signal = " + _selectedDeltaTFilterSignal, true);
                    }
                    break;
            }
        }
        /// <summary>
        /// Passes the value entered in EmptyCountsToSet to the LNP node.
        /// </summary>
        private void OnSetEmptyCounts(object obj)
        {
            ((IDSCInstrument)Model).LNP.SetEmptyCounts(EmptyCountsToSet);
        }

        /// <summary>
        /// Passes the value entered in FullCountsToSet to the LNP node.
        /// </summary>
        private void OnSetFullCounts(object obj)
        {
            ((IDSCInstrument)Model).LNP.SetFullCounts(FullCountsToSet);
        }

        private void OnPerformFullLn2pCalibration(object obj)
        {
            _ln2pNode.InitiateFullCalibration();
        }

        private void OnSetLn2pTankEmpty(object obj)
        {
            _ln2pNode.SetTankLevelAsEmpty();
        }

        private void OnSetLn2pTankFull(object obj)
        {
            _ln2pNode.SetTankLevelAsFull();
        }

        private void OnSetLn2pTankEmptyToDefault(object obj)
        {
            _ln2pNode.SetTankEmptyToDefault();
        }

        private void OnSetLn2pTankFullToDefault(object obj)
        {
            _ln2pNode.SetTankFullToDefault();
        }

        private void OnToggleLn2pPumpOnOff(object obj)
        {
            // The new pump state is the opposite of the node's current PumpOn, so each press flips
            // whatever the node reports at that moment.
            _ln2pNode.TurnOnOffPump(!_ln2pNode.PumpOn);
        }

        private void OnFillToggleLn2pTank(object obj)
        {
            // Like the pump toggle, this flips the node's current PumpFilling state.
            _ln2pNode.SetPumpFill(!_ln2pNode.PumpFilling);
        }

        public string CellSerialNumber
        {
            get { return _cellSerialNumber; }
            set
            {
                _cellSerialNumber = value;
                RaisePropertyChanged("CellSerialNumber");
            }
        }

        /// <summary>
        /// Builds a new dictionary on every read, mapping each enum value to its name for display.
        /// </summary>
        public Dictionary<ThermocoupleType, string> ThermocoupleTypes
        {
            get
            {
                return Enum.GetValues(typeof(ThermocoupleType)).Cast<ThermocoupleType>().ToDictionary(t => t, t => t.ToString());
            }
        }

        /// <summary>
        /// For DynaDSC models only the ceramic cell is offered, matching InitializeOnVisible, which
        /// forces the selection to ceramic for that model.
        /// </summary>
        public Dictionary<CellTypes, string> CellTypes
        {
            get
            {
                if (Model.Cortex.Model == MercuryInstrumentModels.kDynaDSC)
                    return new Dictionary<CellTypes, string>() { { CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP.CellTypes.kCeramic, CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP.CellTypes.kCeramic.ToString() } };

                return Enum.GetValues(typeof(CellTypes)).Cast<CellTypes>().ToDictionary(t => t, t => t.ToString());
            }
        }

        public CellTypes SelectedCellType
        {
            get
            {
                return _selectedCellType;
            }
            set
            {
                _selectedCellType = value;
                RaisePropertyChanged("SelectedCellType");
            }
        }

        public ThermocoupleType SelectedThermocoupleType
        {
            get
            {
                return _selectedThermocoupleType;
            }
            set
            {
                _selectedThermocoupleType = value;
                RaisePropertyChanged("SelectedThermocoupleType");
            }
        }

        public ThermocoupleType SelectedHeaterThermocoupleType
        {
            get
            {
                return _selectedHeaterThermocoupleType;
            }
            set
            {
                _selectedHeaterThermocoupleType = value;
                RaisePropertyChanged("SelectedHeaterThermocoupleType");
            }
        }

        /// <summary>
        /// Order: hook the timer, reset the failure count, and start polling. Then, if the FEP is
        /// online, load both sides of each calibration. If connected, refresh Einstein constants
        /// and pan factors on two concurrent background tasks. Pair each call with
        /// UnInitializeOnNonVisible so every added Elapsed subscription is removed again.
        /// </summary>
        public void InitializeOnVisible()
        {
            _StatusTimer.Elapsed += _StatusTimer_Elapsed;

            _failedGetCounter = 0;
            _StatusTimer.AutoReset = true;
            _StatusTimer.Enabled = true;
            if (Model.FEP.IsOnline)
            {
                // The editable side gets a clone, while the instrument side gets the node's own
                // object.
                EcalToSend = (IMercuryCalibration)((ICloneable)Model.FEP.GetCalibration(CalibrationTypes.kEventTimingCalibration)).Clone();
                EcalOnInstrument = Model.FEP.GetCalibration(CalibrationTypes.kEventTimingCalibration);
                ExtEcalToSend = (IMercuryCalibration)((ICloneable)Model.FEP.GetCalibration(CalibrationTypes.kExternalEventTimingCalibration)).Clone();
                ExtEcalOnInstrument = Model.FEP.GetCalibration(CalibrationTypes.kExternalEventTimingCalibration);
                if (Model.FEP is DSCFEPNode node)
                {
                    if (Model.Cortex.Model != MercuryInstrumentModels.kDynaDSC)
                        SelectedCellType = node.CellType;
                    else
                        SelectedCellType = CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP.CellTypes.kCeramic;

                    SelectedThermocoupleType = node.ThermocoupleSelection;
                    SelectedHeaterThermocoupleType = node.HeaterTcType;
                    // A null serial number is shown as an empty string.
                    CellSerialNumber = node.CellSerialNumber ?? "";
                }
            }

            if (Model.IsConnected)
            {
                // If the refresh fails, EinsteinConstantsToSend still receives the previous
                // instrument value, possibly null, and ApplyEinsteinConstants then does nothing.
                Task.Factory.StartNew(() =>
                {
                    OnApply("RefreshEinsteinConstants");
                    EinsteinConstantsToSend = _einsteinConstantsOnInstrument;
                });
                // Runs alongside the Einstein task; a failed pan factor refresh leaves
                // PanFactorsToSend as the earlier instrument value, possibly null.
                Task.Factory.StartNew(() =>
                {
                    OnApply("RefreshPanFactors");
                    PanFactorsToSend = PanFactorsOnInstrument;
                });
            }

        }

        /// <summary>
        /// Each tick asks for the autosampler service status and stores it on the autosampler node.
        /// Example: nine failed ticks followed by one success leave the count at 0. Ten failures in
        /// a row (about 5 s at 500 ms) turn the timer off and clear the status to null. Polling
        /// then stays off until InitializeOnVisible runs again.
        /// </summary>
        private void _StatusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var response = Model.SendCommand(new DscAutoSamplerGetServiceStatus(), null);
            if (response.Result == InstrumentCommandResult.kSuccess)
            {
                var DscResponse = response.Response as DscAutoSamplerGetServiceStatusResponse;
                ((IDSCAutoSampler)Model.AutoSampler).ServiceStatus = DscResponse.ServiceStatus;
                _failedGetCounter = 0;
            }
            else
                _failedGetCounter++;

            //response failed 10 times stop timer
            if (_failedGetCounter >= 10) {
                _StatusTimer.Enabled = false;
                ((IDSCAutoSampler)Model.AutoSampler).ServiceStatus = null;
            }
        }

        /// <summary>
        /// Stops polling before unhooking the handler.
        /// </summary>
        public void UnInitializeOnNonVisible()
        {
            _StatusTimer.Enabled = false;
            _StatusTimer.Elapsed -= _StatusTimer_Elapsed;
        }

        public ICommand PerformFullLn2pCalibration { get; private set; }

        public ICommand SetLn2pTankEmpty { get; private set; }

        public ICommand SetLn2pTankFull { get; private set; }

        public ICommand SetLn2pTankEmptyToDefault { get; private set; }

        public ICommand SetLn2pTankFullToDefault { get; private set; }

        public ICommand ToggleLn2pPumpOnOff { get; private set; }

        public ICommand FillToggleLn2pTank { get; private set; }

        public ICommand SetEmptyCounts { get; private set; }

        public ICommand SetFullCounts { get; private set; }

        /// <summary>
        /// Backing value for EmptyCountsToSet, sent by the SetEmptyCounts command.
        /// </summary>
        private int _emptyCountsToSet;

        public int EmptyCountsToSet
        {
            get
            {
                return _emptyCountsToSet;
            }
            set
            {
                _emptyCountsToSet = value;
                RaisePropertyChanged("EmptyCountsToSet");
            }
        }

        /// <summary>
        /// Backing value for FullCountsToSet, sent by the SetFullCounts command.
        /// </summary>
        private int _fullCountsToSet;

        public int FullCountsToSet
        {
            get
            {
                return _fullCountsToSet;
            }
            set
            {
                _fullCountsToSet = value;
                RaisePropertyChanged("FullCountsToSet");
            }
        }

        // Filter constants:
        public List<DSCSignalIds> DeltaTFilterConstantSignals
        {
            get { return DeltaTFilterSignalConstants.AvailableSignals; }
        }

        private DSCSignalIds _selectedDeltaTFilterSignal;
        /// <summary>
        /// Every assignment reads that signal's filter constants from the Cortex node
        /// synchronously. InstrumentValue is replaced either way, but MessageToSend is refreshed
        /// only when the reply is non-null and for the requested signal. Otherwise it keeps the
        /// previous signal's values and a debug message is logged.
        /// </summary>
        public DSCSignalIds SelectedDeltaTFilterSignal
        {
            get { return _selectedDeltaTFilterSignal; }
            set
            {
                _selectedDeltaTFilterSignal = value;
                RaisePropertyChanged("SelectedDeltaTFilterSignal");

                InstrumentValue = ((IDSCCortexNode)Model.Cortex).GetFilterConstants(_selectedDeltaTFilterSignal);
                if (InstrumentValue == null || InstrumentValue.SelectedSignal != _selectedDeltaTFilterSignal)
                    _notificationService.LogDebugMessage("Instrument Response from Get Filter Constants was either null or not matching the requested signal.  Signal = " + _selectedDeltaTFilterSignal, true);
                else
                    MessageToSend.PopulateFromResponse(InstrumentValue);
            }
        }

        /// <summary>
        /// Initialized inline because field initializers run before the constructor body, and the
        /// constructor's first SelectedDeltaTFilterSignal assignment calls PopulateFromResponse on
        /// this object.
        /// </summary>
        private DeltaTFilterConstantBindable _messageToSend = new DeltaTFilterConstantBindable();
        public DeltaTFilterConstantBindable MessageToSend
        {
            get { return _messageToSend; }
            set
            {
                _messageToSend = value;
                RaisePropertyChanged("MessageToSend");
            }
        }

        /// <summary>
        /// Holds the latest filter constants read back from the instrument, whether from a signal
        /// change or an apply.
        /// </summary>
        private DSCCmdGetDeltaTFilterSignalResponse _instrumentValue;
        public DSCCmdGetDeltaTFilterSignalResponse InstrumentValue
        {
            get { return _instrumentValue; }
            set
            {
                _instrumentValue = value;
                RaisePropertyChanged("InstrumentValue");
            }
        }

        /// <summary>
        /// Reports true for any nonzero FEP firmware revision and writes 1 or 0 when set; this
        /// assumes the FEP is a DSCFEPNode.
        /// </summary>
        public bool IsLatestFEPFW
        {
            get
            {
                return (Model.FEP as DSCFEPNode).FirmwareRev != 0;
            }
            set
            {
                (Model.FEP as DSCFEPNode).FirmwareRev = value ? 1 : 0;
                RaisePropertyChanged("IsLatestFEPFW");
            }
        }

        public event Action<IDialogResult> RequestClose;

        /// <summary>
        /// The dialog provides no title of its own.
        /// </summary>
        public string Title => string.Empty;

        /// <summary>
        /// Stops the pressure calibration's real-time listening that OnDialogOpened started.
        /// </summary>
        public void OnDialogClosed()
        {
            PressureCal.StopListeningToRealTime();
        }

        /// <summary>
        /// Starts real-time listening for the pressure calibration while the dialog is open.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            PressureCal.ListenToRealTime();
        }

        /// <summary>
        /// Closing is never blocked.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }
    }
}
