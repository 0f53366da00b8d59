/*
 * Declares a calibration-service view model contract whose only member is a settable bool,
 * VerifyCheckBox.
 */
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public interface IT1AutoCalViewModel : IViewModel<ICalibrationService>
    {
        bool VerifyCheckBox { get; set; }
    }
}
