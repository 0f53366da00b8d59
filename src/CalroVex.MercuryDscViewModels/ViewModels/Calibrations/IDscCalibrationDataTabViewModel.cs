/*
 * Declares the calibration data tab contract over ICalibrationService. It holds settable current
 * selections for six kinds of calibration and settable lists of available summaries for four of
 * them, all typed ICalibrationSummaryBase.
 */
using System.Collections.Generic;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations
{
    public interface IDscCalibrationDataTabViewModel : IViewModel<ICalibrationService>
    {
        // Current Calibrations
        ICalibrationSummaryBase SelectedT1CalData { get; set; }
        /// <summary>
        /// T1 and Tzero have a selection but no matching available list, unlike the four kinds
        /// listed below.
        /// </summary>
        ICalibrationSummaryBase SelectedTzeroCalData { get; set; }
        ICalibrationSummaryBase SelectedKcellData { get; set; }
        ICalibrationSummaryBase SelectedTempCalData { get; set; }
        ICalibrationSummaryBase SelectedDirectHeatCap { get; set; }
        ICalibrationSummaryBase SelectedRevHeatCap { get; set; }

        // Calibration Lists
        List<ICalibrationSummaryBase> AvailableKCellData { get; set; }
        List<ICalibrationSummaryBase> AvailableTempCalData { get; set; }
        List<ICalibrationSummaryBase> AvailableDirectCpData { get; set; }
        List<ICalibrationSummaryBase> AvailableRevHeatCpData { get; set; }
    }
}
