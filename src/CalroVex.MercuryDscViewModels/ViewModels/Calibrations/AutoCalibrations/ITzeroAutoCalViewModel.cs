/*
 * Declares a calibration-service view model contract whose only member is a settable
 * IApplicationService.
 */
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public interface ITzeroAutoCalViewModel : IViewModel<ICalibrationService>
    {
        IApplicationService ApplicationService { get; set; }
   }
}
