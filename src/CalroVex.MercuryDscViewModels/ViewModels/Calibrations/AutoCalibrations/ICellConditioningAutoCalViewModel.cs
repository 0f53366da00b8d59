/*
 * Declares a calibration-service view model contract with a settable list of MercuryPanType values
 * and a read-only selected value of that type.
 */
using System.Collections.Generic;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public interface ICellConditioningAutoCalViewModel : IViewModel<ICalibrationService>
    {
        List<MercuryPanType> PanTypeList { get; set; }
        MercuryPanType SelectedPanType { get; }
    }
}
