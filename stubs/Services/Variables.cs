// Replacement for the maker's variable definitions and thermal helpers: the few variables the module names, and gas names.
using System.Collections.Generic;
using CalroVex.InstrumentSupport;

namespace CalroVex.CommonComponents.Variables
{
    public static class VariableConstants
    {
        public const string Temperature = "Temperature";
        public const string TempRateCperMin = "TempRateCperMin";
    }

    public class VariablesManager
    {
        private readonly Dictionary<string, VariableDefinition> _variables = new Dictionary<string, VariableDefinition>();

        private VariablesManager()
        {
            Add(new VariableDefinition(VariableConstants.Temperature, "Temperature", "°C", VariableKind.Temperature));
            Add(new VariableDefinition(VariableConstants.TempRateCperMin, "Temperature rate", "°C/min", VariableKind.TemperatureRate));
            Add(new VariableDefinition(ThermalCommon.ThermalVariableConstants.mLPerMinOnly, "Flow rate", "mL/min", VariableKind.Other));
            Add(new VariableDefinition("Mass", "Mass", "mg", VariableKind.Other));
        }

        public static VariablesManager Instance { get; } = new VariablesManager();

        public VariableDefinition FindVariable(string id)
        {
            return id != null && _variables.TryGetValue(id, out var definition) ? definition : null;
        }

        private void Add(VariableDefinition definition)
        {
            _variables.Add(definition.Id, definition);
        }
    }

    public class VariableDefinition
    {
        public VariableDefinition(string id, string name, string units, VariableKind kind)
        {
            Id = id;
            Name = name;
            Units = units;
            Kind = kind;
        }

        public string Id { get; }
        public string Name { get; }
        public string Units { get; }
        public VariableKind Kind { get; }
    }

    public enum VariableKind
    {
        Temperature,
        TemperatureRate,
        Other
    }
}

namespace CalroVex.ThermalCommon
{
    public static class ThermalVariableConstants
    {
        public const string mLPerMinOnly = "mLPerMinOnly";
    }

    public static class LocalizedEnums
    {
        public static string GasSourceTypeToUserString(MercurySourceTwoGasType gas)
        {
            return gas.ToString();
        }
    }
}
