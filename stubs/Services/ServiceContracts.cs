// Replacement for the maker's application, notification, units and signals service contracts.
using System.ComponentModel;
using CalroVex.InstrumentSupport;

namespace CalroVex.MercuryCommonApplicationService
{
    public interface IApplicationService
    {
        string DefaultSavePath { get; }
        int UserLevel { get; }
        VariablesHandler VariablesHandler { get; }

        System.Windows.Forms.DialogResult PostTAMessageBox(string caption, string message,
            System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon,
            string helpTopic = "");

        bool PostTAYesNOMessageBox(string caption, string message);
        void RequestOptions(string optionsPage);
        void DisplayTrayConfig();
    }

    /// <summary>
    /// The user's display preferences for variables.
    /// </summary>
    public class VariablePreferences
    {
        public TemperatureUnits TemperatureUnits { get; set; } = TemperatureUnits.Celsius;
        public int DecimalPlaces { get; set; } = 2;
    }

    public class VariablesHandler
    {
        public VariablePreferences VariablePreferences { get; set; } = new VariablePreferences();
    }

    public enum TemperatureUnits
    {
        Celsius,
        Fahrenheit,
        Kelvin
    }
}

namespace CalroVex.MercuryCommonNotificationService
{
    public interface INotificationService
    {
        void LogErrorMessage(ushort id, string message);
        void LogWarningMessage(ushort id, string message);
        void LogInfoMessage(ushort id, string message);
        void LogDebugButtonPressMessage(string message);
        void LogDebugMessage(string message, bool toUser = false);
    }

    public enum CriticalFaultID : ushort
    {
        LidOpenPressedBelowAmbient = 2529,
        LidOpenPressedAbove400C = 2533
    }
}

namespace CalroVex.MercuryCommonUnitsService
{
    using CalroVex.MercuryCommonApplicationService;

    public interface IUnitsService : INotifyPropertyChanged
    {
        VariablesHandler VariablesHandler { get; set; }
        string GetDisplayUnits(string variableId);
        double ConvertToDisplay(string variableId, double value);
    }
}

namespace CalroVex.MercuryCommonSignalsService
{
    using CalroVex.MercuryCommonApplicationService;

    public interface ISignalsService
    {
        IVariableFactory Factory { get; }
        IVariableFormatter Formatter { get; }
        bool ContainsKey(MercuryInstrumentTypes instrumentType, MercuryRealTimeSignal signal);
        IMercuryVariable Find(MercuryInstrumentTypes instrumentType, MercuryRealTimeSignal signal);
    }

    public interface IVariableFactory
    {
        IMercuryVariable Create(VariablesHandler handler, string variableId, string name, string description);
    }

    public interface IVariableFormatter
    {
        string Format(VariablePreferences preferences, IMercuryVariable variable, float reading);
    }

    public interface IMercuryVariable
    {
        VariableDisplay VariableDisplay { get; }
        string Units { get; }
        object MetaData { get; }
    }

    public class VariableDisplay
    {
        public VariableDisplay(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
    }
}
