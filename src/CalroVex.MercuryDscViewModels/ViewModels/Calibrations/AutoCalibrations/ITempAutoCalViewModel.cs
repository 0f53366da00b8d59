/*
 * Declares a calibration-service view model contract with the same members as
 * ICellConstantAutoCalViewModel: a settable IDscTest, commands to add and remove data-grid rows,
 * and global ramp and isothermal segments.
 */
using System.Windows.Input;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryDSCTestService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    public interface ITempAutoCalViewModel : IViewModel<ICalibrationService>
    {
        IDscTest CommonTest { get; set; }

        ICommand DataGridAddCommand { get; set; }
        ICommand DataGridRemoveCommand { get; set; }

        /// <summary>
        /// Each of these five bool flags can be set on its own, and the interface does not make the
        /// radio values exclude each other.
        /// </summary>
        bool CalibrationRadioChecked { get; set; }
        bool VerificationRadioChecked { get; set; }
        bool VerifyAfterCalChecked { get; set; }
        bool CalIfVerifyFailsChecked { get; set; }
        bool IsothermChecked { get; set; }

        RampSegment GlobalRampSegment { get; set; }
        IsoThermalSegment GlobalIsoSegment { get; set; }
    }
}
