// Replacement for the maker's signals service: creates and formats variables and knows the DSC's real-time signals.
using System;
using System.Collections.Generic;
using System.Globalization;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;

namespace CalroVex.MercuryCommonSignalsService
{
    public class SignalsService : ISignalsService
    {
        private readonly Dictionary<MercuryRealTimeSignal, IMercuryVariable> _dscSignals =
            new Dictionary<MercuryRealTimeSignal, IMercuryVariable>();

        public SignalsService()
        {
            foreach (MercuryRealTimeSignal signal in Enum.GetValues(typeof(MercuryRealTimeSignal)))
            {
                switch (signal)
                {
                    case MercuryRealTimeSignal.RawSignal1:
                    case MercuryRealTimeSignal.RawSignal2:
                    case MercuryRealTimeSignal.RawSignal3:
                    case MercuryRealTimeSignal.SampleFlow:
                    case MercuryRealTimeSignal.ReferenceFlow:
                    case MercuryRealTimeSignal.InnerFlow:
                        continue;
                }

                _dscSignals.Add(signal, CreateVariable(signal.ToString(), signal.ToString(),
                    new DscVariableAssociations(HeatFlowTypes(signal))));
            }
        }

        public IVariableFactory Factory { get; } = new VariableFactory();

        public IVariableFormatter Formatter { get; } = new VariableFormatter();

        public bool ContainsKey(MercuryInstrumentTypes instrumentType, MercuryRealTimeSignal signal)
        {
            return instrumentType == MercuryInstrumentTypes.MercuryDSC && _dscSignals.ContainsKey(signal);
        }

        public IMercuryVariable Find(MercuryInstrumentTypes instrumentType, MercuryRealTimeSignal signal)
        {
            return ContainsKey(instrumentType, signal) ? _dscSignals[signal] : null;
        }

        private static List<MercuryHeatFlowType> HeatFlowTypes(MercuryRealTimeSignal signal)
        {
            switch (signal)
            {
                case MercuryRealTimeSignal.HeatFlow:
                case MercuryRealTimeSignal.DeltaT:
                    return new List<MercuryHeatFlowType>
                    {
                        MercuryHeatFlowType.DSC, MercuryHeatFlowType.DSCSC, MercuryHeatFlowType.DSCS4Plus,
                        MercuryHeatFlowType.DscT1cell, MercuryHeatFlowType.DscT4FlexCell
                    };
                case MercuryRealTimeSignal.HeatFlowA:
                case MercuryRealTimeSignal.HeatFlowB:
                case MercuryRealTimeSignal.HeatFlowC:
                    return new List<MercuryHeatFlowType>
                    {
                        MercuryHeatFlowType.DscT4PCellSingle, MercuryHeatFlowType.DscT4PCellDual
                    };
                case MercuryRealTimeSignal.HeatFlowTotal:
                    return new List<MercuryHeatFlowType> { MercuryHeatFlowType.Total };
                default:
                    return new List<MercuryHeatFlowType>();
            }
        }

        private static MercuryVariable CreateVariable(string variableId, string name, object metaData)
        {
            return new MercuryVariable(new VariableDisplay(variableId, name),
                VariablesManager.Instance.FindVariable(variableId)?.Units ?? "", metaData);
        }

        private class VariableFactory : IVariableFactory
        {
            public IMercuryVariable Create(VariablesHandler handler, string variableId, string name, string description)
            {
                return CreateVariable(variableId, name, null);
            }
        }

        private class VariableFormatter : IVariableFormatter
        {
            public string Format(VariablePreferences preferences, IMercuryVariable variable, float reading)
            {
                return reading.ToString("F" + preferences.DecimalPlaces, CultureInfo.CurrentCulture);
            }
        }
    }

    public class MercuryVariable : IMercuryVariable
    {
        public MercuryVariable(VariableDisplay variableDisplay, string units, object metaData)
        {
            VariableDisplay = variableDisplay;
            Units = units;
            MetaData = metaData;
        }

        public VariableDisplay VariableDisplay { get; }
        public string Units { get; }
        public object MetaData { get; }
    }
}
