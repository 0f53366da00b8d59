// Stand-in for the DSC instrument (a device): its nodes (Cortex, FEP, GDM, autosampler, LNP, PCA).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypes.Actions.Commands.AutoSampler;
using CalroVex.InstrumentMercuryTypes.Statuses;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.AutoSampler;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP;
using CalroVex.InstrumentMercuryTypesDsc.Statuses;
using CalroVex.InstrumentSupport;

namespace CalroVex.InstrumentMercury.Nodes
{
    public abstract class MercuryNode : INotifyPropertyChanged
    {
        private bool _isOnline;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsOnline
        {
            get => _isOnline;
            set => SetProperty(ref _isOnline, value);
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class MercuryAutoSamplerNode : MercuryNode
    {
        private int _sampleReturnLocation;

        public int SampleReturnLocation
        {
            get => _sampleReturnLocation;
            protected set => SetProperty(ref _sampleReturnLocation, value);
        }
    }

    public class MercuryGDMNode : MercuryNode, IMercuryGDM
    {
        private MercurySourceTwoGasType _gas2Type;
        private MercurySampleGasInputState _sampleGasInputState;
        private MercurySolenoidState _airCool;
        private float _sampleFlowRateSetting;
        private float _sampleFlowRateReading;
        private float _basePurgeFlowReading;

        public MercurySourceTwoGasType Gas2Type
        {
            get => _gas2Type;
            set => SetProperty(ref _gas2Type, value);
        }

        public MercurySampleGasInputState SampleGasInputState
        {
            get => _sampleGasInputState;
            set => SetProperty(ref _sampleGasInputState, value);
        }

        public MercurySolenoidState AirCool
        {
            get => _airCool;
            set => SetProperty(ref _airCool, value);
        }

        /// <summary>
        /// The mass-flow controller settles on the new setting, so the reading follows it.
        /// </summary>
        public float SampleFlowRateSetting
        {
            get => _sampleFlowRateSetting;
            set
            {
                SetProperty(ref _sampleFlowRateSetting, value);
                SampleFlowRateReading = value;
            }
        }

        public float SampleFlowRateReading
        {
            get => _sampleFlowRateReading;
            private set => SetProperty(ref _sampleFlowRateReading, value);
        }

        public float BasePurgeFlowReading
        {
            get => _basePurgeFlowReading;
            set => SetProperty(ref _basePurgeFlowReading, value);
        }
    }
}

namespace CalroVex.InstrumentMercuryDsc.Nodes
{
    public class DSCCortexNode : MercuryNode, IDSCCortexNode, IMercuryNode, ICortex
    {
        private readonly object _filterLock = new object();
        private readonly Dictionary<DSCSignalIds, DSCCmdGetDeltaTFilterSignalResponse> _filterConstants =
            new Dictionary<DSCSignalIds, DSCCmdGetDeltaTFilterSignalResponse>();

        private bool _event1On;
        private bool _event2On;
        private MercuryProcedureRunStatus _procedureRunStatus;
        private MercuryProgressModeEnum _progressMode;
        private bool _instrumentIsBusy;
        private float _currentControlTemperature;
        private float _currentTemperature;
        private MercuryInstrumentModels _model;
        private MercuryHeatFlowType _heatFlowType;
        private bool _isExperimentActive;
        private MercuryRealTimeSignalsStatus _realTimeSignalsStatus;

        public DSCCortexNode()
        {
            foreach (var signal in DeltaTFilterSignalConstants.AvailableSignals)
            {
                _filterConstants[signal] = new DSCCmdGetDeltaTFilterSignalResponse { SelectedSignal = signal, CalibrationFactor = 1 };
            }
        }

        public event EventHandler RealTimeSignalStatusChanged;

        public event EventHandler ModeChanged;

        public IDictionary<CalibrationTypes, IMercuryCalibration> Calibrations { get; } = new Dictionary<CalibrationTypes, IMercuryCalibration>();

        public MercuryRealTimeSignalsStatus RealTimeSignalsStatus
        {
            get => _realTimeSignalsStatus;
            private set => SetProperty(ref _realTimeSignalsStatus, value);
        }

        public bool Event1On
        {
            get => _event1On;
            set => SetProperty(ref _event1On, value);
        }

        public bool Event2On
        {
            get => _event2On;
            set => SetProperty(ref _event2On, value);
        }

        // The cooler is switched by the event 1 output.
        public bool CoolerOn
        {
            get => Event1On;
            set => Event1On = value;
        }

        public MercuryProcedureRunStatus ProcedureRunStatus
        {
            get => _procedureRunStatus;
            set => SetProperty(ref _procedureRunStatus, value);
        }

        public MercuryProgressModeEnum ProgressMode
        {
            get => _progressMode;
            set => SetProperty(ref _progressMode, value);
        }

        public bool InstrumentIsBusy
        {
            get => _instrumentIsBusy;
            set => SetProperty(ref _instrumentIsBusy, value);
        }

        public float CurrentControlTemperature
        {
            get => _currentControlTemperature;
            set => SetProperty(ref _currentControlTemperature, value);
        }

        public float CurrentTemperature
        {
            get => _currentTemperature;
            set => SetProperty(ref _currentTemperature, value);
        }

        public MercuryInstrumentModels Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public MercuryHeatFlowType HeatFlowType
        {
            get => _heatFlowType;
            set => SetProperty(ref _heatFlowType, value);
        }

        public bool IsExperimentActive
        {
            get => _isExperimentActive;
            set
            {
                if (SetProperty(ref _isExperimentActive, value))
                {
                    ModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void UpdateRealTimeSignals(List<float> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            RealTimeSignalsStatus = new MercuryRealTimeSignalsStatus { SignalList = values };
            var temperatureIndex = (int)MercuryRealTimeSignal.Temperature - 1;
            if (values.Count > temperatureIndex)
            {
                CurrentTemperature = values[temperatureIndex];
            }

            RealTimeSignalStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool SetFilterConstants(DSCCmdSetDeltaTFilterSignalCommand command)
        {
            if (!IsOnline || command == null)
            {
                return false;
            }

            lock (_filterLock)
            {
                _filterConstants[command.SelectedSignal] = new DSCCmdGetDeltaTFilterSignalResponse
                {
                    SelectedSignal = command.SelectedSignal,
                    Low0 = command.Low0,
                    Low1 = command.Low1,
                    Med0 = command.Med0,
                    Med1 = command.Med1,
                    High0 = command.High0,
                    High1 = command.High1,
                    CalibrationFactor = command.CalibrationFactor,
                    LowerLimit = command.LowerLimit
                };
            }

            return true;
        }

        public DSCCmdGetDeltaTFilterSignalResponse GetFilterConstants(DSCSignalIds signal)
        {
            if (!IsOnline)
            {
                return null;
            }

            lock (_filterLock)
            {
                if (!_filterConstants.TryGetValue(signal, out var stored))
                {
                    return null;
                }

                return new DSCCmdGetDeltaTFilterSignalResponse
                {
                    SelectedSignal = stored.SelectedSignal,
                    Low0 = stored.Low0,
                    Low1 = stored.Low1,
                    Med0 = stored.Med0,
                    Med1 = stored.Med1,
                    High0 = stored.High0,
                    High1 = stored.High1,
                    CalibrationFactor = stored.CalibrationFactor,
                    LowerLimit = stored.LowerLimit
                };
            }
        }
    }

    public class DSCMultiSampleCortexNode : DSCCortexNode
    {
        private bool _useSampleA = true;
        private bool _useSampleB = true;
        private bool _useSampleC = true;

        public bool UseSampleA
        {
            get => _useSampleA;
            set => SetProperty(ref _useSampleA, value);
        }

        public bool UseSampleB
        {
            get => _useSampleB;
            set => SetProperty(ref _useSampleB, value);
        }

        public bool UseSampleC
        {
            get => _useSampleC;
            set => SetProperty(ref _useSampleC, value);
        }
    }

    public class DSCFEPNode : MercuryNode, IMercuryFEP
    {
        private readonly Dictionary<CalibrationTypes, IMercuryCalibration> _calibrations = new Dictionary<CalibrationTypes, IMercuryCalibration>
        {
            { CalibrationTypes.kEventTimingCalibration, new DSCCmdGetEventTimingCalResponse(CalibrationTypes.kEventTimingCalibration) },
            { CalibrationTypes.kExternalEventTimingCalibration, new DSCCmdGetEventTimingCalResponse(CalibrationTypes.kExternalEventTimingCalibration) }
        };

        private bool _nodeInitialized;
        private float _standbyTemperature;
        private bool _isInStandby;
        private MercuryCoolerTypeEnum _coolerType;
        private float _flangeTemperature;
        private bool _heaterControlOn;
        private string _cellSerialNumber;
        private CellTypes _cellType;
        private ThermocoupleType _thermocoupleSelection;
        private ThermocoupleType _heaterTcType;
        private int _firmwareRev;

        public bool NodeInitialized
        {
            get => _nodeInitialized;
            set => SetProperty(ref _nodeInitialized, value);
        }

        public float StandbyTemperature
        {
            get => _standbyTemperature;
            set => SetProperty(ref _standbyTemperature, value);
        }

        public bool IsInStandby
        {
            get => _isInStandby;
            private set => SetProperty(ref _isInStandby, value);
        }

        public MercuryCoolerTypeEnum CoolerType
        {
            get => _coolerType;
            set => SetProperty(ref _coolerType, value);
        }

        public float FlangeTemperature
        {
            get => _flangeTemperature;
            set => SetProperty(ref _flangeTemperature, value);
        }

        public bool HeaterControlOn
        {
            get => _heaterControlOn;
            set => SetProperty(ref _heaterControlOn, value);
        }

        public string CellSerialNumber
        {
            get => _cellSerialNumber;
            set => SetProperty(ref _cellSerialNumber, value);
        }

        public CellTypes CellType
        {
            get => _cellType;
            set => SetProperty(ref _cellType, value);
        }

        public ThermocoupleType ThermocoupleSelection
        {
            get => _thermocoupleSelection;
            set => SetProperty(ref _thermocoupleSelection, value);
        }

        public ThermocoupleType HeaterTcType
        {
            get => _heaterTcType;
            set => SetProperty(ref _heaterTcType, value);
        }

        public int FirmwareRev
        {
            get => _firmwareRev;
            set => SetProperty(ref _firmwareRev, value);
        }

        public void GotoStandby()
        {
            IsInStandby = true;
        }

        public void TurnOffHeaterControl()
        {
            HeaterControlOn = false;
        }

        public IMercuryCalibration GetCalibration(CalibrationTypes calibrationType)
        {
            lock (_calibrations)
            {
                return _calibrations.TryGetValue(calibrationType, out var calibration) ? calibration : null;
            }
        }

        public bool SetCalibration(IMercuryCalibration calibration, object options)
        {
            if (!IsOnline || calibration == null)
            {
                return false;
            }

            lock (_calibrations)
            {
                _calibrations[calibration.CalibrationType] = (IMercuryCalibration)calibration.Clone();
            }

            switch (calibration.CalibrationType)
            {
                case CalibrationTypes.kEventTimingCalibration:
                    OnPropertyChanged("Ecal");
                    break;
                case CalibrationTypes.kExternalEventTimingCalibration:
                    OnPropertyChanged("ExtEcal");
                    break;
                case CalibrationTypes.DSCPressureCell:
                    OnPropertyChanged("PressureCell");
                    break;
            }

            return true;
        }
    }

    public class DscLnpNode : MercuryNode
    {
        public const int DefaultEmptyCounts = 0;
        public const int DefaultFullCounts = 4095;

        private bool _pumpOn;
        private bool _pumpFilling;
        private int _tankLevelCounts;
        private int _emptyCounts = DefaultEmptyCounts;
        private int _fullCounts = DefaultFullCounts;
        private bool _fullCalibrationInProgress;

        public bool PumpOn
        {
            get => _pumpOn;
            private set => SetProperty(ref _pumpOn, value);
        }

        public bool PumpFilling
        {
            get => _pumpFilling;
            private set => SetProperty(ref _pumpFilling, value);
        }

        /// <summary>
        /// The level sensor's reading, set by the host.
        /// </summary>
        public int TankLevelCounts
        {
            get => _tankLevelCounts;
            set => SetProperty(ref _tankLevelCounts, value);
        }

        public int EmptyCounts
        {
            get => _emptyCounts;
            private set => SetProperty(ref _emptyCounts, value);
        }

        public int FullCounts
        {
            get => _fullCounts;
            private set => SetProperty(ref _fullCounts, value);
        }

        public bool FullCalibrationInProgress
        {
            get => _fullCalibrationInProgress;
            private set => SetProperty(ref _fullCalibrationInProgress, value);
        }

        public void TurnOnOffPump(bool on)
        {
            PumpOn = on;
        }

        public void SetPumpFill(bool fill)
        {
            PumpFilling = fill;
        }

        public void SetTankLevelAsEmpty()
        {
            EmptyCounts = TankLevelCounts;
        }

        public void SetTankLevelAsFull()
        {
            FullCounts = TankLevelCounts;
        }

        public void SetTankEmptyToDefault()
        {
            EmptyCounts = DefaultEmptyCounts;
        }

        public void SetTankFullToDefault()
        {
            FullCounts = DefaultFullCounts;
        }

        public void SetEmptyCounts(int counts)
        {
            EmptyCounts = counts;
        }

        public void SetFullCounts(int counts)
        {
            FullCounts = counts;
        }

        public void InitiateFullCalibration()
        {
            FullCalibrationInProgress = true;
        }
    }

    public class DscPcaNode : MercuryNode
    {
        private bool _isEnabled;
        private bool _isShutterOpen;
        private bool _useThirdPartyPCA;

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public bool IsShutterOpen
        {
            get => _isShutterOpen;
            set => SetProperty(ref _isShutterOpen, value);
        }

        public bool UseThirdPartyPCA
        {
            get => _useThirdPartyPCA;
            set => SetProperty(ref _useThirdPartyPCA, value);
        }

        public void ManuallyInitialize()
        {
            IsOnline = true;
        }

        public void ToggleShutter()
        {
            if (IsOnline && IsEnabled)
            {
                IsShutterOpen = !IsShutterOpen;
            }
        }
    }

    public class DSCASNode : MercuryAutoSamplerNode, IDSCAutoSampler
    {
        private readonly object _motionLock = new object();

        private bool _isEnabled;
        private bool _isAvailable;
        private bool _isInMotion;
        private MercuryMoveLidState _lidStatus;
        private int _referenceReturnLocation;
        private DscAutoSamplerServiceStatus _serviceStatus;
        private AutoSamplerPositionData _userCalibrationPoints;
        private DscMultiSampleAutoSamplerPositionData _userMultiSampleCalibrationPoints;

        public DSCASNode()
        {
            MfgCalibrationPoints = new AutoSamplerPositionData { TrayAngle = 12.5f, ArmHeight = 41.0f, CellPositionX = 103.2f, CellPositionY = 57.8f };
            MfgMultiSampleCalibrationPoints = new DscMultiSampleAutoSamplerPositionData
            {
                SampleBPositionX = 98.4f,
                SampleBPositionY = 62.1f,
                SampleCPositionX = 108.0f,
                SampleCPositionY = 62.1f
            };
            ApplyMfgDefaultsToUserCalibration();
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (SetProperty(ref _isEnabled, value))
                {
                    OnPropertyChanged(nameof(IsAvailable));
                }
            }
        }

        // A disabled autosampler is not available.
        public bool IsAvailable
        {
            get => _isEnabled && _isAvailable;
            set => SetProperty(ref _isAvailable, value);
        }

        public bool IsInMotion
        {
            get => _isInMotion;
            set => SetProperty(ref _isInMotion, value);
        }

        public MercuryMoveLidState LidStatus
        {
            get => _lidStatus;
            set => SetProperty(ref _lidStatus, value);
        }

        public int ReferenceReturnLocation
        {
            get => _referenceReturnLocation;
            protected set => SetProperty(ref _referenceReturnLocation, value);
        }

        public DscAutoSamplerServiceStatus ServiceStatus
        {
            get => _serviceStatus;
            set => SetProperty(ref _serviceStatus, value);
        }

        public int MotionMilliseconds { get; set; } = 20;

        public AutoSamplerPositionData MfgCalibrationPoints { get; }

        public DscMultiSampleAutoSamplerPositionData MfgMultiSampleCalibrationPoints { get; }

        public AutoSamplerPositionData UserCalibrationPoints
        {
            get => _userCalibrationPoints;
            private set => SetProperty(ref _userCalibrationPoints, value);
        }

        public DscMultiSampleAutoSamplerPositionData UserMultiSampleCalibrationPoints
        {
            get => _userMultiSampleCalibrationPoints;
            private set => SetProperty(ref _userMultiSampleCalibrationPoints, value);
        }

        public void ApplyMfgDefaultsToUserCalibration()
        {
            UserCalibrationPoints = Copy(MfgCalibrationPoints);
            UserMultiSampleCalibrationPoints = Copy(MfgMultiSampleCalibrationPoints);
        }

        public bool ApplyCalPointsToUserCalibration(AutoSamplerPositionData points)
        {
            if (!IsOnline || points == null)
            {
                return false;
            }

            UserCalibrationPoints = Copy(points);
            return true;
        }

        public bool ApplyCalPointsToUserCalibration(DscMultiSampleAutoSamplerPositionData points)
        {
            if (!IsOnline || points == null)
            {
                return false;
            }

            UserMultiSampleCalibrationPoints = Copy(points);
            return true;
        }

        public void Reset(Action<bool> done)
        {
            Move(() =>
            {
                ReturnAllPans();
                LidStatus = MercuryMoveLidState.LidClosed;
            }, done, false);
        }

        public void LoadSample(int slot, Action<bool> done)
        {
            Move(() => SampleReturnLocation = slot, done, false);
        }

        public void LoadReference(int slot, Action<bool> done)
        {
            Move(() => ReferenceReturnLocation = slot, done, false);
        }

        public void UnloadSample(Action<bool> done, bool synchronous)
        {
            Move(() => SampleReturnLocation = 0, done, synchronous);
        }

        public void UnloadReference(Action<bool> done, bool synchronous)
        {
            Move(() => ReferenceReturnLocation = 0, done, synchronous);
        }

        protected virtual void ReturnAllPans()
        {
            SampleReturnLocation = 0;
            ReferenceReturnLocation = 0;
        }

        /// <summary>
        /// A move runs on the caller's thread when synchronous, else on a task; one move at a time.
        /// Offline or disabled, it changes nothing and calls done(false).
        /// </summary>
        protected void Move(Action change, Action<bool> done, bool synchronous)
        {
            if (synchronous)
            {
                RunMove(change, done);
            }
            else
            {
                Task.Run(() => RunMove(change, done));
            }
        }

        private void RunMove(Action change, Action<bool> done)
        {
            bool moved;
            lock (_motionLock)
            {
                moved = IsOnline && IsEnabled;
                if (moved)
                {
                    IsInMotion = true;
                    Thread.Sleep(MotionMilliseconds);
                    change();
                    IsInMotion = false;
                }
            }

            done?.Invoke(moved);
        }

        private static AutoSamplerPositionData Copy(AutoSamplerPositionData points)
        {
            return new AutoSamplerPositionData
            {
                TrayAngle = points.TrayAngle,
                ArmHeight = points.ArmHeight,
                CellPositionX = points.CellPositionX,
                CellPositionY = points.CellPositionY
            };
        }

        private static DscMultiSampleAutoSamplerPositionData Copy(DscMultiSampleAutoSamplerPositionData points)
        {
            return new DscMultiSampleAutoSamplerPositionData
            {
                SampleBPositionX = points.SampleBPositionX,
                SampleBPositionY = points.SampleBPositionY,
                SampleCPositionX = points.SampleCPositionX,
                SampleCPositionY = points.SampleCPositionY
            };
        }
    }

    public class DSCMultiSampleASNode : DSCASNode, IMultiDSCAutoSampler
    {
        private int _sampleBReturnLocation;
        private int _sampleCReturnLocation;

        public int SampleBReturnLocation
        {
            get => _sampleBReturnLocation;
            protected set => SetProperty(ref _sampleBReturnLocation, value);
        }

        public int SampleCReturnLocation
        {
            get => _sampleCReturnLocation;
            protected set => SetProperty(ref _sampleCReturnLocation, value);
        }

        public void UnloadAllSamples(Action<bool> done, bool synchronous)
        {
            Move(() =>
            {
                SampleReturnLocation = 0;
                SampleBReturnLocation = 0;
                SampleCReturnLocation = 0;
            }, done, synchronous);
        }

        public void LoadSamples(int a, int b, int c, int reference, Action<bool> done)
        {
            Move(() =>
            {
                SampleReturnLocation = a;
                SampleBReturnLocation = b;
                SampleCReturnLocation = c;
                ReferenceReturnLocation = reference;
            }, done, false);
        }

        protected override void ReturnAllPans()
        {
            base.ReturnAllPans();
            SampleBReturnLocation = 0;
            SampleCReturnLocation = 0;
        }
    }
}
