// Stand-in for the DSC instrument (a device): the instrument-support contracts the view models drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CalroVex.InstrumentMercuryTypes.Statuses;
using CalroVex.InstrumentSupport.TrayAndPans;

namespace CalroVex.InstrumentSupport
{
    public interface IMercuryInstrument : INotifyPropertyChanged
    {
        IMercuryCortex Cortex { get; }
        IMercuryFEP FEP { get; }
        IMercuryGDM GDM { get; }
        IMercuryAutoSampler AutoSampler { get; }
        bool IsConnected { get; }
        MercuryInstrumentSettings Settings { get; set; }
        List<MercuryPanType> PanTypesList { get; }
        InstrumentLog Log { get; }
        MercuryInstrumentTypes GetInstrumentType { get; }
        InstrumentProcedure GetProcedureOfType(MercuryProcedureType procedureType, float upperLimit, float lowerLimit);
        MercuryCommandResponse SendCommand(MercuryCommand command, object parameter);
        Task<MercuryCommandResponse> SendCommandAsync(MercuryCommand command);
        bool WriteSettingsFile();
        bool LoadSettingsFile();
        int GetTemperatureEnum();
        IEnumerable GetRealTimeSignalList(int userLevel);
    }

    public interface IMercuryCortex : INotifyPropertyChanged
    {
        bool IsOnline { get; }
        IDictionary<CalibrationTypes, IMercuryCalibration> Calibrations { get; }
        MercuryRealTimeSignalsStatus RealTimeSignalsStatus { get; }
        event EventHandler RealTimeSignalStatusChanged;
        bool Event1On { get; set; }
        bool Event2On { get; set; }
        MercuryProcedureRunStatus ProcedureRunStatus { get; }
        MercuryProgressModeEnum ProgressMode { get; }
        bool InstrumentIsBusy { get; }
        float CurrentControlTemperature { get; }
        float CurrentTemperature { get; }
        MercuryInstrumentModels Model { get; }
    }

    public interface IMercuryFEP : INotifyPropertyChanged
    {
        bool NodeInitialized { get; }
        bool IsOnline { get; }
        float StandbyTemperature { get; set; }
        IMercuryCalibration GetCalibration(CalibrationTypes calibrationType);
        bool SetCalibration(IMercuryCalibration calibration, object options);
        void GotoStandby();
    }

    public interface IMercuryGDM : INotifyPropertyChanged
    {
        bool IsOnline { get; }
        MercurySourceTwoGasType Gas2Type { get; }
        MercurySampleGasInputState SampleGasInputState { get; set; }
        MercurySolenoidState AirCool { get; set; }
        float SampleFlowRateSetting { get; set; }
        float SampleFlowRateReading { get; }
        float BasePurgeFlowReading { get; }
    }

    public interface IMercuryAutoSampler : INotifyPropertyChanged
    {
        bool IsOnline { get; }
        bool IsEnabled { get; }
        bool IsAvailable { get; }
        bool IsInMotion { get; }
        MercuryMoveLidState LidStatus { get; set; }
    }

    public interface IMercuryCalibration : ICloneable
    {
        CalibrationTypes CalibrationType { get; }
        Guid GUID { get; }
    }

    /// <summary>
    /// The procedure the instrument gives for a procedure type: a ramp, an optional isotherm and its signals.
    /// </summary>
    public class InstrumentProcedure
    {
        public MercuryProcedureType ProcedureType { get; set; }
        public float UpperLimit { get; set; }
        public float LowerLimit { get; set; }
        public double RampRate { get; set; }
        public double? IsothermMinutes { get; set; }
        public KeyValuePair<int, string>[] Signals { get; set; }
    }

    public abstract class MercuryCommand
    {
        protected MercuryCommand(uint id, string name)
        {
            Id = id;
            Name = name;
        }

        public uint Id { get; }
        public string Name { get; }
    }

    public class MercuryCommandResponse
    {
        public InstrumentCommandResult Result { get; set; }
        public object Response { get; set; }
    }

    public class InstrumentLog
    {
        public List<string> Entries { get; } = new List<string>();

        public void Debug(string message)
        {
            lock (Entries)
            {
                Entries.Add(message);
            }
        }
    }

    public class MercuryInstrumentSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class MercuryProgressModeExtensions
    {
        public static bool isSet(this MercuryProgressModeEnum mode, MercuryProgressModeEnum flag)
        {
            return (mode & flag) == flag && flag != MercuryProgressModeEnum.None;
        }
    }

    public enum CalibrationTypes
    {
        KcellCalibration,
        TzeroCalibration,
        T1cellConstant,
        TcellConstant,
        DirectHeatCapacity,
        RevHeatCapacity,
        DSCPressureCell,
        kEventTimingCalibration,
        kExternalEventTimingCalibration
    }

    public enum InstrumentCommandResult
    {
        kSuccess,
        kFailure,
        kNotConnected,
        kUnknownCommand
    }

    public enum MercuryInstrumentModels
    {
        kDSC25,
        kDSC250,
        kDSC2500,
        kDynaDSC
    }

    public enum MercuryInstrumentTypes
    {
        MercuryDSC
    }

    public enum MercuryRealTimeSignal
    {
        Temperature = 1,
        HeatFlow,
        HeatFlowA,
        HeatFlowB,
        HeatFlowC,
        HeatFlowTotal,
        DeltaT,
        SampleTemperature,
        ReferenceTemperature,
        FlangeTemperature,
        RawSignal1,
        RawSignal2,
        RawSignal3,
        SampleFlow,
        ReferenceFlow,
        InnerFlow,
        BasePurgeFlow,
        HeaterPower,
        CoolerTemperature,
        PressureCellmV
    }

    public enum MercuryProcedureType
    {
        DSCTzero,
        DSCMetal,
        DirectCp,
        RevCp,
        DscStabilization,
        SpecificHeatCapacity,
        BaselineConditioning,
        CellConditioning,
        Calibration_Dsc,
        VerificationDsc,
        TempCal_DSC,
        TempVer_DSC
    }

    public enum MercuryProcedureRunStatus
    {
        ReadyForUse,
        Running,
        RunningUser
    }

    [Flags]
    public enum MercuryProgressModeEnum
    {
        None = 0,
        ControlledHeatingOrCooling = 1,
        Equilibrating = 2
    }

    /// <summary>
    /// The general view names the lid's states; the autosampler view names the move its button makes,
    /// so Open is the state of a closed lid and Closed that of an open one.
    /// </summary>
    public enum MercuryMoveLidState
    {
        LidOpen,
        LidClosed,
        Open = LidClosed,
        Closed = LidOpen
    }

    public enum MercuryCoolerTypeEnum
    {
        Invalid,
        ActiveAir,
        Ln2pCooler,
        Quench,
        Rcs40,
        Rcs90,
        Rcs120
    }

    public enum MercurySolenoidState
    {
        Off,
        On
    }

    public enum MercurySampleGasInputState
    {
        SampleGasInput1,
        SampleGasInput2
    }

    public enum MercurySourceTwoGasType
    {
        None,
        Nitrogen,
        Helium,
        Argon,
        Air,
        Oxygen
    }
}

namespace CalroVex.InstrumentSupport.TrayAndPans
{
    public enum MercuryPanTypesEnum
    {
        NoneObject,
        Aluminum,
        AluminumOpen,
        Tzero,
        TzeroHermetic
    }

    public class MercuryPanType
    {
        public MercuryPanType(MercuryPanTypesEnum panType, string name)
        {
            PanType = panType;
            Name = name;
        }

        public MercuryPanTypesEnum PanType { get; }
        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
