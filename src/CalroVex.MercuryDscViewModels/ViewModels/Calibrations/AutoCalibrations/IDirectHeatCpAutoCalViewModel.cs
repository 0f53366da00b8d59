/*
 * Adds no members to IViewModel over ICalibrationService; it only gives this view model a distinct
 * type of its own.
 */
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public interface IDirectHeatCpAutoCalViewModel : IViewModel<ICalibrationService>
    {
    }
}
