// Replacement for the maker's units service: converts values held in °C (rates in °C/min) to the user's temperature units.
using System;
using System.ComponentModel;
using CalroVex.CommonComponents.Variables;
using CalroVex.MercuryCommonApplicationService;

namespace CalroVex.MercuryCommonUnitsService
{
    public class UnitsService : IUnitsService
    {
        private VariablesHandler _variablesHandler;

        public UnitsService(VariablesHandler variablesHandler)
        {
            _variablesHandler = variablesHandler ?? throw new ArgumentNullException(nameof(variablesHandler));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VariablesHandler VariablesHandler
        {
            get => _variablesHandler;
            set
            {
                _variablesHandler = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VariablesHandler)));
            }
        }

        public string GetDisplayUnits(string variableId)
        {
            var definition = VariablesManager.Instance.FindVariable(variableId);
            if (definition == null)
            {
                return "";
            }

            var temperatureUnits = TemperatureUnitName(_variablesHandler.VariablePreferences.TemperatureUnits);
            switch (definition.Kind)
            {
                case VariableKind.Temperature:
                    return temperatureUnits;
                case VariableKind.TemperatureRate:
                    return temperatureUnits + "/min";
                default:
                    return definition.Units;
            }
        }

        public double ConvertToDisplay(string variableId, double value)
        {
            var preferences = _variablesHandler.VariablePreferences;
            var kind = VariablesManager.Instance.FindVariable(variableId)?.Kind ?? VariableKind.Other;
            var converted = value;
            if (kind == VariableKind.Temperature && preferences.TemperatureUnits == TemperatureUnits.Fahrenheit)
            {
                converted = value * 9 / 5 + 32;
            }
            else if (kind == VariableKind.Temperature && preferences.TemperatureUnits == TemperatureUnits.Kelvin)
            {
                converted = value + 273.15;
            }
            else if (kind == VariableKind.TemperatureRate && preferences.TemperatureUnits == TemperatureUnits.Fahrenheit)
            {
                converted = value * 9 / 5;
            }

            return Math.Round(converted, preferences.DecimalPlaces, MidpointRounding.AwayFromZero);
        }

        private static string TemperatureUnitName(TemperatureUnits units)
        {
            switch (units)
            {
                case TemperatureUnits.Fahrenheit:
                    return "°F";
                case TemperatureUnits.Kelvin:
                    return "K";
                default:
                    return "°C";
            }
        }
    }
}
