/*
 * Declares the DSC service page contract over IMercuryInstrument. It has eight read-only commands,
 * including the LN2P calibration, tank, pump and count actions. It also holds paired calibration
 * values, Einstein constants and pan factors, plus pressure-cell calibration, the cell serial
 * number, cell and thermocouple selections, and delta-T filter settings.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels
{
    public interface IDscServicePageViewModel : IViewModel<IMercuryInstrument>
    {
        ICommand Apply { get; }
        ICommand PerformFullLn2pCalibration { get; }
        ICommand SetLn2pTankEmpty { get;}
        ICommand SetLn2pTankFull { get; }
        ICommand ToggleLn2pPumpOnOff { get; }
        ICommand FillToggleLn2pTank { get; }
        ICommand SetEmptyCounts { get; }
        ICommand SetFullCounts { get; }

        ICalibrationService CalibrationService { get; }
        
        /// <summary>
        /// Ecal, extended Ecal, Einstein constants and pan factors each appear as a ToSend and an
        /// OnInstrument property of the same type, and both properties are settable.
        /// </summary>
        IMercuryCalibration EcalToSend { get; set; }
        IMercuryCalibration EcalOnInstrument { get; set; }

        IMercuryCalibration ExtEcalToSend { get; set; }
        IMercuryCalibration ExtEcalOnInstrument { get; set; }
       
        DSCCmdGetEinsteinConstantsResponse EinsteinConstantsToSend { get; set; }
        DSCCmdGetEinsteinConstantsResponse EinsteinConstantsOnInstrument { get; set; }
       
        DSCCmdGetPanFactorsResponse PanFactorsToSend { get; set; }
        DSCCmdGetPanFactorsResponse PanFactorsOnInstrument { get; set; }
        DSCPressureCellCalImplementation PressureCal { get; set; }
        string CellSerialNumber { get; set; }

        /// <summary>
        /// These are read-only maps from enum values to strings. The Selected properties below hold
        /// values of the same enum types, and both thermocouple selections use ThermocoupleType.
        /// </summary>
        Dictionary<ThermocoupleType, string> ThermocoupleTypes { get; }
        Dictionary<CellTypes, string> CellTypes { get; }
        CellTypes SelectedCellType { get; set; }
        ThermocoupleType SelectedThermocoupleType { get; set; }
        ThermocoupleType SelectedHeaterThermocoupleType { get; set; }
        /// <summary>
        /// These are the interface's only methods; both take no arguments and return nothing.
        /// </summary>
        void InitializeOnVisible();
        void UnInitializeOnNonVisible();
        int EmptyCountsToSet { get; set; }
        int FullCountsToSet { get; set; }
        /// <summary>
        /// A read-only list of signals; SelectedDeltaTFilterSignal is a settable value of the same
        /// element type.
        /// </summary>
        List<DSCSignalIds> DeltaTFilterConstantSignals { get; }
        DSCSignalIds SelectedDeltaTFilterSignal { get; set; }
        DeltaTFilterConstantBindable MessageToSend { get; set; }
        DSCCmdGetDeltaTFilterSignalResponse InstrumentValue { get; set; }
        bool IsLatestFEPFW { get; set; }
    }
}
