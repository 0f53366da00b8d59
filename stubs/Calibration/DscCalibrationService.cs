// Replacement for the maker's DSC calibration service: holds the auto-calibration tests, flags and calibrations the pages share.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonPublicInterfaces.CalibrationViewInterfaces;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryDSCTestService;

namespace CalroVex.MercuryDSCCalibrationService
{
    public class DscCalibrationService : IDscCalibrationService, ICalSetManagement
    {
        private bool _reInitialize;
        private bool _lastUsedLoaded;
        private string _fileDirectory;
        private int _sensitivityFilterSetting = Constants.CalibrationConstants.DefaultFilterSetting;
        private IEnumerable<ICalibrationSummaryBase> _allCalibrations = new List<ICalibrationSummaryBase>();
        private List<ICalibrationSummaryBase> _selectedCalibrations = new List<ICalibrationSummaryBase>();
        private List<ITest> _tzeroTests;
        private List<ITest> _t1CalibrationTest;
        private List<ITest> _cellConstantCalTests;
        private List<ITest> _cellConstantVerifyTests;
        private List<ITest> _tempCalTests;
        private List<ITest> _tempVerifyTests;
        private IDscTest _mfgBaselineTest;
        private IDscTest _directCpTest;
        private IDscTest _revCpTest;
        private IDscTest _mfgStabilizationTest;
        private IDscTest _baselineTest;
        private IDscTest _cellConditioningTest;
        private bool _cellConstantCalCalibrationMode;
        private bool _tempCalCalibrationMode;
        private bool _inT4PMode;
        private bool _cellConstVerifyCalIfFail;
        private bool _cellConstCalVerifyAfterCal;
        private bool _tempVerifyCalIfFail;
        private bool _tempCalVerifyAfterCal;
        private bool _tzeroChecked;
        private bool _revCpChecked;
        private bool _directCpChecked;
        private bool _t1Checked;

        public DscCalibrationService(IMercuryInstrument instrument)
        {
            Instrument = instrument ?? throw new ArgumentNullException(nameof(instrument));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IMercuryInstrument Instrument { get; }

        // The host sets ReInitialize and LastUsedLoaded to tell the pages to re-create or restore their tests,
        // so every set raises, even with the same value.
        public bool ReInitialize
        {
            get => _reInitialize;
            set
            {
                _reInitialize = value;
                OnPropertyChanged(nameof(ReInitialize));
            }
        }

        public bool LastUsedLoaded
        {
            get => _lastUsedLoaded;
            set
            {
                _lastUsedLoaded = value;
                OnPropertyChanged(nameof(LastUsedLoaded));
            }
        }

        public string FileDirectory
        {
            get => _fileDirectory;
            set => SetProperty(ref _fileDirectory, value);
        }

        public int SensitivityFilterSetting
        {
            get => _sensitivityFilterSetting;
            set => SetProperty(ref _sensitivityFilterSetting, value);
        }

        public IEnumerable<ICalibrationSummaryBase> AllCalibrations
        {
            get => _allCalibrations;
            set => SetProperty(ref _allCalibrations, value);
        }

        public List<ICalibrationSummaryBase> SelectedCalibrations
        {
            get => _selectedCalibrations;
            set => SetProperty(ref _selectedCalibrations, value);
        }

        public List<ITest> TzeroTests
        {
            get => _tzeroTests;
            set => SetProperty(ref _tzeroTests, value);
        }

        public List<ITest> T1CalibrationTest
        {
            get => _t1CalibrationTest;
            set => SetProperty(ref _t1CalibrationTest, value);
        }

        public List<ITest> CellConstantCalTests
        {
            get => _cellConstantCalTests;
            set => SetProperty(ref _cellConstantCalTests, value);
        }

        public List<ITest> CellConstantVerifyTests
        {
            get => _cellConstantVerifyTests;
            set => SetProperty(ref _cellConstantVerifyTests, value);
        }

        public List<ITest> TempCalTests
        {
            get => _tempCalTests;
            set => SetProperty(ref _tempCalTests, value);
        }

        public List<ITest> TempVerifyTests
        {
            get => _tempVerifyTests;
            set => SetProperty(ref _tempVerifyTests, value);
        }

        public IDscTest MfgBaselineTest
        {
            get => _mfgBaselineTest;
            set => SetProperty(ref _mfgBaselineTest, value);
        }

        public IDscTest DirectCpTest
        {
            get => _directCpTest;
            set => SetProperty(ref _directCpTest, value);
        }

        public IDscTest RevCpTest
        {
            get => _revCpTest;
            set => SetProperty(ref _revCpTest, value);
        }

        public IDscTest MfgStabilizationTest
        {
            get => _mfgStabilizationTest;
            set => SetProperty(ref _mfgStabilizationTest, value);
        }

        public IDscTest BaselineTest
        {
            get => _baselineTest;
            set => SetProperty(ref _baselineTest, value);
        }

        public IDscTest CellConditioningTest
        {
            get => _cellConditioningTest;
            set => SetProperty(ref _cellConditioningTest, value);
        }

        public bool CellConstantCalCalibrationMode
        {
            get => _cellConstantCalCalibrationMode;
            set => SetProperty(ref _cellConstantCalCalibrationMode, value);
        }

        public bool TempCalCalibrationMode
        {
            get => _tempCalCalibrationMode;
            set => SetProperty(ref _tempCalCalibrationMode, value);
        }

        public bool InT4PMode
        {
            get => _inT4PMode;
            set => SetProperty(ref _inT4PMode, value);
        }

        public bool CellConstVerifyCalIfFail
        {
            get => _cellConstVerifyCalIfFail;
            set => SetProperty(ref _cellConstVerifyCalIfFail, value);
        }

        public bool CellConstCalVerifyAfterCal
        {
            get => _cellConstCalVerifyAfterCal;
            set => SetProperty(ref _cellConstCalVerifyAfterCal, value);
        }

        public bool TempVerifyCalIfFail
        {
            get => _tempVerifyCalIfFail;
            set => SetProperty(ref _tempVerifyCalIfFail, value);
        }

        public bool TempCalVerifyAfterCal
        {
            get => _tempCalVerifyAfterCal;
            set => SetProperty(ref _tempCalVerifyAfterCal, value);
        }

        public bool TzeroChecked
        {
            get => _tzeroChecked;
            set => SetProperty(ref _tzeroChecked, value);
        }

        public bool RevCpChecked
        {
            get => _revCpChecked;
            set => SetProperty(ref _revCpChecked, value);
        }

        public bool DirectCpChecked
        {
            get => _directCpChecked;
            set => SetProperty(ref _directCpChecked, value);
        }

        public bool T1Checked
        {
            get => _t1Checked;
            set => SetProperty(ref _t1Checked, value);
        }

        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
