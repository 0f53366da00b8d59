// Stand-in for the DSC instrument (a device): the commands, responses and statuses it exchanges.
using System;
using System.Collections.Generic;
using CalroVex.InstrumentSupport;

namespace CalroVex.InstrumentMercury
{
    public class MercuryGenericGet : MercuryCommand
    {
        public MercuryGenericGet(uint id, string name)
            : base(id, name)
        {
        }
    }
}

namespace CalroVex.InstrumentMercuryTypes.Statuses
{
    public class MercuryRealTimeSignalsStatus
    {
        public List<float> SignalList { get; set; }
    }
}

namespace CalroVex.InstrumentMercuryTypes.Actions.Commands.AutoSampler
{
    public class AutoSamplerPositionData
    {
        public float TrayAngle { get; set; }
        public float ArmHeight { get; set; }
        public float CellPositionX { get; set; }
        public float CellPositionY { get; set; }
    }
}

namespace CalroVex.InstrumentMercuryTypesDsc
{
    public enum DSCSignalIds
    {
        HeatFlow,
        HeatFlowA,
        HeatFlowB,
        HeatFlowC,
        DeltaT
    }

    public static class DeltaTFilterSignalConstants
    {
        public static List<DSCSignalIds> AvailableSignals { get; } = new List<DSCSignalIds>
        {
            DSCSignalIds.HeatFlow,
            DSCSignalIds.HeatFlowA,
            DSCSignalIds.HeatFlowB,
            DSCSignalIds.HeatFlowC,
            DSCSignalIds.DeltaT
        };
    }
}

namespace CalroVex.InstrumentMercuryTypesDsc.Statuses
{
    public class DscAutoSamplerServiceStatus
    {
        public MercuryMoveLidState LidStatus { get; set; }
        public bool IsInMotion { get; set; }
        public int SampleReturnLocation { get; set; }
        public int ReferenceReturnLocation { get; set; }
    }
}

namespace CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.AutoSampler
{
    using CalroVex.InstrumentMercuryTypesDsc.Statuses;

    public class DscMultiSampleAutoSamplerPositionData
    {
        public float SampleBPositionX { get; set; }
        public float SampleBPositionY { get; set; }
        public float SampleCPositionX { get; set; }
        public float SampleCPositionY { get; set; }
    }

    public class DscAutoSamplerGetServiceStatus : MercuryCommand
    {
        public DscAutoSamplerGetServiceStatus()
            : base(16777300u, nameof(DscAutoSamplerGetServiceStatus))
        {
        }
    }

    public class DscAutoSamplerGetServiceStatusResponse
    {
        public DscAutoSamplerServiceStatus ServiceStatus { get; set; }
    }
}

namespace CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX
{
    public class DSCCmdGetHeatFlowTypeCommand : MercuryCommand
    {
        public DSCCmdGetHeatFlowTypeCommand()
            : base(16777230u, nameof(DSCCmdGetHeatFlowTypeCommand))
        {
        }
    }

    public class DSCCmdGetEinsteinConstantsResponse
    {
        public float N2Temp1 { get; set; }
        public float N2EC1 { get; set; }
        public float N2Temp2 { get; set; }
        public float N2EC2 { get; set; }
        public float HeTemp1 { get; set; }
        public float HeEC1 { get; set; }
        public float HeTemp2 { get; set; }
        public float HeEC2 { get; set; }
    }

    public class DSCCmdSetEinsteinConstantsCommand : MercuryCommand
    {
        public DSCCmdSetEinsteinConstantsCommand()
            : base(16777225u, nameof(DSCCmdSetEinsteinConstantsCommand))
        {
        }

        public float N2Temp1 { get; set; }
        public float N2EC1 { get; set; }
        public float N2Temp2 { get; set; }
        public float N2EC2 { get; set; }
        public float HeTemp1 { get; set; }
        public float HeEC1 { get; set; }
        public float HeTemp2 { get; set; }
        public float HeEC2 { get; set; }
    }

    public class DSCCmdGetPanFactorsResponse
    {
        public float SamplePanFactor { get; set; }
        public float AdjustedSamplePanFactor { get; set; }
        public float ReferencePanFactor { get; set; }
        public float AdjustReferencePanFactor { get; set; }
    }

    public class DSCCmdSetPanFactorsCommand : MercuryCommand
    {
        public DSCCmdSetPanFactorsCommand()
            : base(16777226u, nameof(DSCCmdSetPanFactorsCommand))
        {
        }

        public float SamplePanFactor { get; set; }
        public float AdjustedSamplePanFactor { get; set; }
        public float ReferencePanFactor { get; set; }
        public float AdjustReferencePanFactor { get; set; }
    }

    public class DSCCmdGetDeltaTFilterSignalResponse
    {
        public DSCSignalIds SelectedSignal { get; set; }
        public float Low0 { get; set; }
        public float Low1 { get; set; }
        public float Med0 { get; set; }
        public float Med1 { get; set; }
        public float High0 { get; set; }
        public float High1 { get; set; }
        public float CalibrationFactor { get; set; }
        public float LowerLimit { get; set; }
    }

    public class DSCCmdSetDeltaTFilterSignalCommand
    {
        public DSCSignalIds SelectedSignal { get; set; }
        public float Low0 { get; set; }
        public float Low1 { get; set; }
        public float Med0 { get; set; }
        public float Med1 { get; set; }
        public float High0 { get; set; }
        public float High1 { get; set; }
        public float CalibrationFactor { get; set; }
        public float LowerLimit { get; set; }
    }

    public class KcellEntry
    {
        public float KCellT1 { get; set; }
        public float KCellT4 { get; set; }
        public float KCellT4P { get; set; }
    }

    public class DSCCmdGetCellConstantCalibrationResponse : IMercuryCalibration
    {
        public CalibrationTypes CalibrationType => CalibrationTypes.KcellCalibration;
        public Guid GUID { get; set; } = Guid.NewGuid();
        public KcellEntry KcellEntry { get; set; } = new KcellEntry();
        public bool T1valid { get; set; }
        public bool T4valid { get; set; }
        public bool T4Pvalid { get; set; }

        public object Clone()
        {
            var clone = (DSCCmdGetCellConstantCalibrationResponse)MemberwiseClone();
            clone.KcellEntry = new KcellEntry { KCellT1 = KcellEntry.KCellT1, KCellT4 = KcellEntry.KCellT4, KCellT4P = KcellEntry.KCellT4P };
            return clone;
        }
    }
}

namespace CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP
{
    public enum CellTypes
    {
        kCeramic,
        kConstantan,
        kChromel
    }

    public enum ThermocoupleType
    {
        TypeE,
        TypeK,
        TypeT
    }

    /// <summary>
    /// Event timing calibration (internal or external) of the FEP.
    /// </summary>
    public class DSCCmdGetEventTimingCalResponse : IMercuryCalibration
    {
        public DSCCmdGetEventTimingCalResponse(CalibrationTypes calibrationType)
        {
            CalibrationType = calibrationType;
        }

        public CalibrationTypes CalibrationType { get; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public float DelaySeconds { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class DSCCmdGetFEPressureCalResponse : IMercuryCalibration
    {
        public CalibrationTypes CalibrationType => CalibrationTypes.DSCPressureCell;
        public Guid GUID { get; set; } = Guid.NewGuid();
        public DateTime TimeApplied { get; set; }
        public float UpperBoundCellmV { get; set; }
        public float LowerBoundCellmV { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
