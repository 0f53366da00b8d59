// Stand-in for the DSC instrument (a device): the instrument, its settings and settings file, procedures and commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.AutoSampler;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesDsc.Statuses;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;

namespace CalroVex.InstrumentMercuryDSC
{
    public class DSCInstrumentSettings : MercuryInstrumentSettings, ICloneable
    {
        private float _maximumTemperature = 725f;
        private float _minimumTemperature = -180f;
        private int _autoSamplerTraySize = 54;

        public float MaximumTemperature
        {
            get => _maximumTemperature;
            set
            {
                if (_maximumTemperature != value)
                {
                    _maximumTemperature = value;
                    OnPropertyChanged(nameof(MaximumTemperature));
                }
            }
        }

        public float MinimumTemperature
        {
            get => _minimumTemperature;
            set
            {
                if (_minimumTemperature != value)
                {
                    _minimumTemperature = value;
                    OnPropertyChanged(nameof(MinimumTemperature));
                }
            }
        }

        public int AutoSamplerTraySize
        {
            get => _autoSamplerTraySize;
            set
            {
                if (_autoSamplerTraySize != value)
                {
                    _autoSamplerTraySize = value;
                    OnPropertyChanged(nameof(AutoSamplerTraySize));
                }
            }
        }

        public object Clone()
        {
            return new DSCInstrumentSettings
            {
                MaximumTemperature = MaximumTemperature,
                MinimumTemperature = MinimumTemperature,
                AutoSamplerTraySize = AutoSamplerTraySize
            };
        }
    }

    public class DscVariableAssociations : IMercuryDSCVariableAssociations
    {
        public DscVariableAssociations(List<MercuryHeatFlowType> heatFlowType)
        {
            HeatFlowType = heatFlowType;
        }

        public List<MercuryHeatFlowType> HeatFlowType { get; }
    }

    public class DSCInstrument : IDSCInstrument
    {
        // One row per procedure type: ramp rate (°C/min), isotherm (min) and the signals it records.
        private static readonly Dictionary<MercuryProcedureType, (double RampRate, double? IsothermMinutes, MercuryRealTimeSignal[] Signals)> _procedureTable =
            new Dictionary<MercuryProcedureType, (double, double?, MercuryRealTimeSignal[])>
            {
                { MercuryProcedureType.DSCTzero, (20, 5, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow, MercuryRealTimeSignal.DeltaT }) },
                { MercuryProcedureType.DSCMetal, (10, null, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow }) },
                { MercuryProcedureType.DirectCp, (20, null, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow }) },
                { MercuryProcedureType.RevCp, (5, null, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow }) },
                { MercuryProcedureType.DscStabilization, (20, null, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow, MercuryRealTimeSignal.DeltaT }) },
                { MercuryProcedureType.SpecificHeatCapacity, (20, null, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow }) },
                { MercuryProcedureType.BaselineConditioning, (20, null, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow }) },
                { MercuryProcedureType.CellConditioning, (20, 5, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow }) },
                { MercuryProcedureType.Calibration_Dsc, (10, 5, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow }) },
                { MercuryProcedureType.VerificationDsc, (10, null, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow, MercuryRealTimeSignal.DeltaT }) },
                { MercuryProcedureType.TempCal_DSC, (10, 5, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow }) },
                { MercuryProcedureType.TempVer_DSC, (10, null, new[] { MercuryRealTimeSignal.Temperature, MercuryRealTimeSignal.HeatFlow, MercuryRealTimeSignal.DeltaT }) }
            };

        private const uint GetPanFactorsId = 16777223u;
        private const uint GetEinsteinConstantsId = 16777224u;

        private readonly object _commandLock = new object();
        private readonly MercuryHeatFlowType _heatFlowType;
        private readonly DSCCortexNode _cortex;
        private readonly DSCFEPNode _fep;
        private readonly MercuryGDMNode _gdm;
        private readonly DSCASNode _autoSampler;

        private readonly DSCCmdGetEinsteinConstantsResponse _einsteinConstants = new DSCCmdGetEinsteinConstantsResponse
        {
            N2Temp1 = -90f,
            N2EC1 = 1.0f,
            N2Temp2 = 400f,
            N2EC2 = 1.0f,
            HeTemp1 = -90f,
            HeEC1 = 5.5f,
            HeTemp2 = 400f,
            HeEC2 = 5.5f
        };

        private readonly DSCCmdGetPanFactorsResponse _panFactors = new DSCCmdGetPanFactorsResponse
        {
            SamplePanFactor = 1f,
            AdjustedSamplePanFactor = 1f,
            ReferencePanFactor = 1f,
            AdjustReferencePanFactor = 1f
        };

        private bool _isConnected;
        private readonly DSCInstrumentSettings _settings = new DSCInstrumentSettings();

        public DSCInstrument(bool multiSample, bool connected, MercuryHeatFlowType heatFlowType, MercuryCoolerTypeEnum coolerType)
        {
            IsMultiSample = multiSample;
            _isConnected = connected;
            _heatFlowType = heatFlowType;

            _cortex = multiSample ? new DSCMultiSampleCortexNode() : new DSCCortexNode();
            _cortex.HeatFlowType = heatFlowType;
            _cortex.Model = MercuryInstrumentModels.kDSC2500;
            _cortex.IsOnline = connected;
            _cortex.ProcedureRunStatus = MercuryProcedureRunStatus.ReadyForUse;
            _cortex.CurrentControlTemperature = 25f;
            _cortex.CurrentTemperature = 25f;

            _fep = new DSCFEPNode
            {
                CoolerType = coolerType,
                IsOnline = connected,
                NodeInitialized = connected,
                StandbyTemperature = 40f,
                HeaterControlOn = true
            };

            _gdm = new MercuryGDMNode { IsOnline = connected };

            _autoSampler = multiSample ? new DSCMultiSampleASNode() : new DSCASNode();
            _autoSampler.IsOnline = connected;
            _autoSampler.IsEnabled = connected;
            _autoSampler.IsAvailable = connected;
            _autoSampler.LidStatus = MercuryMoveLidState.LidClosed;

            LNP = new DscLnpNode { IsOnline = connected };
            PCA = new DscPcaNode { IsEnabled = true, IsOnline = connected };

            PanTypesList = new List<MercuryPanType>
            {
                new MercuryPanType(MercuryPanTypesEnum.NoneObject, "None"),
                new MercuryPanType(MercuryPanTypesEnum.Aluminum, "Aluminum"),
                new MercuryPanType(MercuryPanTypesEnum.AluminumOpen, "Aluminum (open)"),
                new MercuryPanType(MercuryPanTypesEnum.Tzero, "Tzero"),
                new MercuryPanType(MercuryPanTypesEnum.TzeroHermetic, "Tzero Hermetic")
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IMercuryCortex Cortex => _cortex;

        public IDSCCortexNode DscCortex => _cortex;

        public IMercuryFEP FEP => _fep;

        public IMercuryGDM GDM => _gdm;

        public IMercuryAutoSampler AutoSampler => _autoSampler;

        public DscLnpNode LNP { get; }

        public DscPcaNode PCA { get; }

        public bool IsMultiSample { get; }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    OnPropertyChanged(nameof(IsConnected));
                }
            }
        }

        // The instrument keeps one settings object: a new one's values are copied into it, each change raising its PropertyChanged.
        public MercuryInstrumentSettings Settings
        {
            get => _settings;
            set
            {
                var settings = (DSCInstrumentSettings)value;
                _settings.MaximumTemperature = settings.MaximumTemperature;
                _settings.MinimumTemperature = settings.MinimumTemperature;
                _settings.AutoSamplerTraySize = settings.AutoSamplerTraySize;
            }
        }

        public string SettingsFilePath { get; set; } = Path.Combine(Path.GetTempPath(), "DSCInstrumentSettings-" + Guid.NewGuid() + ".txt");

        public List<MercuryPanType> PanTypesList { get; }

        public InstrumentLog Log { get; } = new InstrumentLog();

        public MercuryInstrumentTypes GetInstrumentType => MercuryInstrumentTypes.MercuryDSC;

        public int GetTemperatureEnum()
        {
            return (int)MercuryRealTimeSignal.Temperature;
        }

        public void FeedRealTimeSignals(List<float> values)
        {
            _cortex.UpdateRealTimeSignals(values);
        }

        /// <summary>
        /// Every real-time signal; the raw signals 1-3 only from the service level (3) up.
        /// </summary>
        public IEnumerable GetRealTimeSignalList(int userLevel)
        {
            return Enum.GetValues(typeof(MercuryRealTimeSignal))
                .Cast<MercuryRealTimeSignal>()
                .Where(signal => userLevel >= 3
                                 || (signal != MercuryRealTimeSignal.RawSignal1
                                     && signal != MercuryRealTimeSignal.RawSignal2
                                     && signal != MercuryRealTimeSignal.RawSignal3))
                .ToList();
        }

        public InstrumentProcedure GetProcedureOfType(MercuryProcedureType procedureType, float upperLimit, float lowerLimit)
        {
            if (!_procedureTable.TryGetValue(procedureType, out var row))
            {
                throw new ArgumentOutOfRangeException(nameof(procedureType), procedureType, "No procedure for this type.");
            }

            var settings = Settings as DSCInstrumentSettings;
            return new InstrumentProcedure
            {
                ProcedureType = procedureType,
                UpperLimit = settings == null ? upperLimit : Math.Min(upperLimit, settings.MaximumTemperature),
                LowerLimit = settings == null ? lowerLimit : Math.Max(lowerLimit, settings.MinimumTemperature),
                RampRate = row.RampRate,
                IsothermMinutes = row.IsothermMinutes,
                Signals = row.Signals.Select(signal => new KeyValuePair<int, string>((int)signal, signal.ToString())).ToArray()
            };
        }

        public MercuryCommandResponse SendCommand(MercuryCommand command, object parameter)
        {
            if (!IsConnected)
            {
                return new MercuryCommandResponse { Result = InstrumentCommandResult.kNotConnected };
            }

            lock (_commandLock)
            {
                switch (command)
                {
                    case MercuryGenericGet get when get.Id == GetEinsteinConstantsId:
                        return Success(new DSCCmdGetEinsteinConstantsResponse
                        {
                            N2Temp1 = _einsteinConstants.N2Temp1,
                            N2EC1 = _einsteinConstants.N2EC1,
                            N2Temp2 = _einsteinConstants.N2Temp2,
                            N2EC2 = _einsteinConstants.N2EC2,
                            HeTemp1 = _einsteinConstants.HeTemp1,
                            HeEC1 = _einsteinConstants.HeEC1,
                            HeTemp2 = _einsteinConstants.HeTemp2,
                            HeEC2 = _einsteinConstants.HeEC2
                        });
                    case MercuryGenericGet get when get.Id == GetPanFactorsId:
                        return Success(new DSCCmdGetPanFactorsResponse
                        {
                            SamplePanFactor = _panFactors.SamplePanFactor,
                            AdjustedSamplePanFactor = _panFactors.AdjustedSamplePanFactor,
                            ReferencePanFactor = _panFactors.ReferencePanFactor,
                            AdjustReferencePanFactor = _panFactors.AdjustReferencePanFactor
                        });
                    case DSCCmdSetEinsteinConstantsCommand set:
                        _einsteinConstants.N2Temp1 = set.N2Temp1;
                        _einsteinConstants.N2EC1 = set.N2EC1;
                        _einsteinConstants.N2Temp2 = set.N2Temp2;
                        _einsteinConstants.N2EC2 = set.N2EC2;
                        _einsteinConstants.HeTemp1 = set.HeTemp1;
                        _einsteinConstants.HeEC1 = set.HeEC1;
                        _einsteinConstants.HeTemp2 = set.HeTemp2;
                        _einsteinConstants.HeEC2 = set.HeEC2;
                        return Success(null);
                    case DSCCmdSetPanFactorsCommand set:
                        _panFactors.SamplePanFactor = set.SamplePanFactor;
                        _panFactors.AdjustedSamplePanFactor = set.AdjustedSamplePanFactor;
                        _panFactors.ReferencePanFactor = set.ReferencePanFactor;
                        _panFactors.AdjustReferencePanFactor = set.AdjustReferencePanFactor;
                        return Success(null);
                    case DscAutoSamplerGetServiceStatus _:
                        if (!_autoSampler.IsOnline)
                        {
                            return new MercuryCommandResponse { Result = InstrumentCommandResult.kFailure };
                        }

                        return Success(new DscAutoSamplerGetServiceStatusResponse
                        {
                            ServiceStatus = new DscAutoSamplerServiceStatus
                            {
                                LidStatus = _autoSampler.LidStatus,
                                IsInMotion = _autoSampler.IsInMotion,
                                SampleReturnLocation = _autoSampler.SampleReturnLocation,
                                ReferenceReturnLocation = _autoSampler.ReferenceReturnLocation
                            }
                        });
                    case DSCCmdGetHeatFlowTypeCommand _:
                        _cortex.HeatFlowType = _heatFlowType;
                        return Success(_heatFlowType);
                    default:
                        return new MercuryCommandResponse { Result = InstrumentCommandResult.kUnknownCommand };
                }
            }
        }

        public Task<MercuryCommandResponse> SendCommandAsync(MercuryCommand command)
        {
            return Task.Run(() => SendCommand(command, null));
        }

        public bool WriteSettingsFile()
        {
            if (!(Settings is DSCInstrumentSettings settings))
            {
                Log.Debug("No DSC settings to write to " + SettingsFilePath);
                return false;
            }

            try
            {
                File.WriteAllLines(SettingsFilePath, new[]
                {
                    nameof(DSCInstrumentSettings.MaximumTemperature) + "=" + settings.MaximumTemperature.ToString("R", CultureInfo.InvariantCulture),
                    nameof(DSCInstrumentSettings.MinimumTemperature) + "=" + settings.MinimumTemperature.ToString("R", CultureInfo.InvariantCulture),
                    nameof(DSCInstrumentSettings.AutoSamplerTraySize) + "=" + settings.AutoSamplerTraySize.ToString(CultureInfo.InvariantCulture)
                });
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Debug("Failed to write the settings file " + SettingsFilePath + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads "Name=Value" lines; a line with an unknown name or a value that does not parse is skipped.
        /// </summary>
        public bool LoadSettingsFile()
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(SettingsFilePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Debug("Failed to read the settings file " + SettingsFilePath + ": " + ex.Message);
                Settings = new DSCInstrumentSettings();
                return false;
            }

            var settings = new DSCInstrumentSettings();
            foreach (var line in lines)
            {
                var separator = line.IndexOf('=');
                if (separator < 0)
                {
                    continue;
                }

                var name = line.Substring(0, separator).Trim();
                var value = line.Substring(separator + 1).Trim();
                switch (name)
                {
                    case nameof(DSCInstrumentSettings.MaximumTemperature):
                        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var maximum))
                        {
                            settings.MaximumTemperature = maximum;
                        }

                        break;
                    case nameof(DSCInstrumentSettings.MinimumTemperature):
                        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var minimum))
                        {
                            settings.MinimumTemperature = minimum;
                        }

                        break;
                    case nameof(DSCInstrumentSettings.AutoSamplerTraySize):
                        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var traySize))
                        {
                            settings.AutoSamplerTraySize = traySize;
                        }

                        break;
                }
            }

            Settings = settings;
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static MercuryCommandResponse Success(object response)
        {
            return new MercuryCommandResponse { Result = InstrumentCommandResult.kSuccess, Response = response };
        }
    }
}
