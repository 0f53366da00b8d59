// Stand-in for the DSC instrument (a device): the DSC node contracts and enums the view models use.
using System;
using System.Collections.Generic;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesDsc.Statuses;
using CalroVex.InstrumentSupport;

namespace CalroVex.InstrumentMercury.Nodes
{
    public interface IMercuryNode
    {
        event EventHandler ModeChanged;
        bool IsExperimentActive { get; }
    }

    public interface ICortex
    {
        MercuryProcedureRunStatus ProcedureRunStatus { get; }
    }
}

namespace CalroVex.InstrumentMercuryDSC
{
    public interface IDSCInstrument : IMercuryInstrument
    {
        IDSCCortexNode DscCortex { get; }
        DscLnpNode LNP { get; }
    }

    public interface IMercuryDSCVariableAssociations
    {
        List<MercuryHeatFlowType> HeatFlowType { get; }
    }

    public enum MercuryHeatFlowType
    {
        DSC,
        DSCSC,
        DSCS4Plus,
        DscT1cell,
        DscT4FlexCell,
        DscT4PCellSingle,
        DscT4PCellDual,
        Total
    }
}

namespace CalroVex.InstrumentMercuryDsc.Nodes
{
    using CalroVex.InstrumentMercuryDSC;

    public interface IDSCCortexNode : IMercuryCortex
    {
        MercuryHeatFlowType HeatFlowType { get; }
        bool CoolerOn { get; set; }
        bool SetFilterConstants(DSCCmdSetDeltaTFilterSignalCommand command);
        DSCCmdGetDeltaTFilterSignalResponse GetFilterConstants(DSCSignalIds signal);
    }

    public interface IDSCAutoSampler : IMercuryAutoSampler
    {
        int SampleReturnLocation { get; }
        int ReferenceReturnLocation { get; }
        DscAutoSamplerServiceStatus ServiceStatus { get; set; }
    }

    public interface IMultiDSCAutoSampler : IDSCAutoSampler
    {
        int SampleBReturnLocation { get; }
        int SampleCReturnLocation { get; }
    }
}
