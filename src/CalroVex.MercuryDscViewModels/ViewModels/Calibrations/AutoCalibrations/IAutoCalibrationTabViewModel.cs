/*
 * Declares the contract for the auto-calibration tab view model over ICalibrationService. It
 * exposes a Tzero label and three commands for the view to bind. It also gives read-only access to
 * the instrument, notification, test and application services.
 */
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public interface IAutoCalibrationTabViewModel : IViewModel<ICalibrationService>
    {
        string TzeroLabel { get; }
        ICommand DefaultCommand { get; }
        ICommand SelectFilePath { get; }
        ICommand ViewLoaded { get; }

        IMercuryInstrument InstrumentService { get; }
        INotificationService NotificationService { get; }
        ITestService TestService { get; }
        IApplicationService AppService { get; }
    }
}
