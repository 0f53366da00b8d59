// Replacement for the maker's calibration service contracts (common and DSC).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryDSCTestService;

namespace CalroVex.MercuryCommonCalibrationService
{
    public interface ICalibrationService : INotifyPropertyChanged
    {
        bool ReInitialize { get; set; }
        bool LastUsedLoaded { get; set; }
        string FileDirectory { get; set; }
        int SensitivityFilterSetting { get; set; }
        IEnumerable<ICalibrationSummaryBase> AllCalibrations { get; }
        IMercuryInstrument Instrument { get; }
    }

    public interface ICalibrationSummaryBase
    {
        IMercuryCalibration InstrumentResponse { get; }
        IDictionary<CalibrationTypes, Guid> Dependencies { get; }
    }

    /// <summary>
    /// A saved calibration: the instrument's calibration and the calibrations it was made on.
    /// </summary>
    public class CalibrationSummary : ICalibrationSummaryBase
    {
        public CalibrationSummary(IMercuryCalibration instrumentResponse)
        {
            InstrumentResponse = instrumentResponse;
        }

        public IMercuryCalibration InstrumentResponse { get; }
        public IDictionary<CalibrationTypes, Guid> Dependencies { get; } = new Dictionary<CalibrationTypes, Guid>();
    }

    /// <summary>
    /// A named set of calibrations, one of each type.
    /// </summary>
    public class CalibrationSet
    {
        public string Name { get; set; }
        public Dictionary<CalibrationTypes, Guid> Calibrations { get; } = new Dictionary<CalibrationTypes, Guid>();
    }
}

namespace CalroVex.MercuryCommonPublicInterfaces.CalibrationViewInterfaces
{
    using CalroVex.MercuryCommonCalibrationService;

    public interface ICalSetManagement
    {
        List<ICalibrationSummaryBase> SelectedCalibrations { get; set; }
    }
}

namespace CalroVex.MercuryDSCCalibrationService
{
    using CalroVex.MercuryCommonCalibrationService;

    public interface IDscCalibrationService : ICalibrationService
    {
        List<ITest> TzeroTests { get; set; }
        List<ITest> T1CalibrationTest { get; set; }
        List<ITest> CellConstantCalTests { get; set; }
        List<ITest> CellConstantVerifyTests { get; set; }
        List<ITest> TempCalTests { get; set; }
        List<ITest> TempVerifyTests { get; set; }
        IDscTest MfgBaselineTest { get; set; }
        IDscTest DirectCpTest { get; set; }
        IDscTest RevCpTest { get; set; }
        IDscTest MfgStabilizationTest { get; set; }
        IDscTest BaselineTest { get; set; }
        IDscTest CellConditioningTest { get; set; }
        bool CellConstantCalCalibrationMode { get; set; }
        bool TempCalCalibrationMode { get; set; }
        bool InT4PMode { get; set; }
        bool CellConstVerifyCalIfFail { get; set; }
        bool CellConstCalVerifyAfterCal { get; set; }
        bool TempVerifyCalIfFail { get; set; }
        bool TempCalVerifyAfterCal { get; set; }
        bool TzeroChecked { get; set; }
        bool RevCpChecked { get; set; }
        bool DirectCpChecked { get; set; }
        bool T1Checked { get; set; }
    }

    public static class Constants
    {
        public static class CalibrationConstants
        {
            public const int DefaultFilterSetting = 2;
            public const int DefaultT4PlusFilterSetting = 4;
        }
    }
}
