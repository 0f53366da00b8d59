// Replacement for the maker's resource strings: the plain English texts the module shows.
namespace CalroVex.ThermalResources.Properties
{
    public class Resources
    {
        public static string AutoSamplerDisabled => "Autosampler disabled";
        public static string AutoSamplerInMotion => "Autosampler in motion";
        public static string CellConstant => "Cell constant";
        public static string CloseShutter => "Close the PCA shutter";
        public static string CloseTheLid => "Close the lid";
        public static string Closed => "Closed";
        public static string CoolerType => "Cooler type";
        public static string DisableHeaterPower => "Disable the heater power?";
        public static string FillLn2p => "Fill the LN2P";
        public static string FinnedAirCooler => "Finned air cooler";
        public static string Gas => "Gas";
        public static string KCell => "Kcell";
        public static string LN2P => "LN2P";
        public static string LN2PCooler => "LN2P cooler";
        public static string LidAbove400C => "The cell is above 400 °C. Open the lid anyway?";
        public static string LidBelowAmbient => "The cell is below ambient temperature. Open the lid anyway?";
        public static string LidOpenPressedAbove400C => "Lid open pressed with the cell above 400 °C";
        public static string LidOpenPressedBelowAmbient => "Lid open pressed with the cell below ambient temperature";
        public static string LidOpenWhileRunning => "A procedure is running. Open the lid anyway?";
        public static string LidPress => "Lid {0} pressed";
        public static string OFF => "OFF";
        public static string ON => "ON";
        public static string Offline => "Offline";
        public static string OffsetCannotBeZero => "{0} offset cannot be zero";
        public static string Open => "Open";
        public static string OpenShutter => "Open the PCA shutter";
        public static string OpenTheLid => "Open the lid";
        public static string PCADisabled => "PCA disabled";
        public static string QuenchCooler => "Quench cooler";
        public static string RCS120 => "RCS120";
        public static string RCS40 => "RCS40";
        public static string RCS40Cooler => "RCS40 cooler";
        public static string RCS90 => "RCS90";
        public static string RCS90Cooler => "RCS90 cooler";
        public static string StopFillingLn2p => "Stop filling the LN2P";
        public static string StringDisable_Event => "Disable the event";
        public static string String_Close_shutter => "Close shutter";
        public static string String_Enable_Event => "Enable the event";
        public static string String_Open_Lid => "Open lid";
        public static string String_Open_shutter => "Open shutter";
        public static string T1Baseline => "T1 baseline";
        public static string TurnOffAirCool => "Turn off air cool";
        public static string TurnOffCooler => "Turn off the cooler";
        public static string TurnOnAirCool => "Turn on air cool";
        public static string TurnOnCooler => "Turn on the cooler";
        public static string Tzero => "Tzero";
        public static string Unknown => "Unknown";
        public static string UnloadReferencePan => "Unload the reference pan to position {0}";
        public static string UnloadSamplePan => "Unload the sample pan to position {0}";
        public static string UnloadSamplePans => "Unload the sample pans";
        public static string ValueIsOutOfRange => "{0} value is out of range";
        public static string Warning => "Warning";
        public static string string_Invalid_ => "Invalid";
    }
}
