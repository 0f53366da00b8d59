// Replacement for the maker's DSC test service model: a DSC test, its procedure, pans and standards.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDSCTestService
{
    public class DscProcedure : IDscProcedure, INotifyPropertyChanged
    {
        private bool _useSampleA = true;
        private bool _useSampleB = true;
        private bool _useSampleC = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<ISegment> Segments { get; private set; } = new List<ISegment>();
        public KeyValuePair<int, string>[] Signals { get; set; } = new KeyValuePair<int, string>[0];

        public bool UseSampleA
        {
            get => _useSampleA;
            set => SetProperty(ref _useSampleA, value);
        }

        public bool UseSampleB
        {
            get => _useSampleB;
            set => SetProperty(ref _useSampleB, value);
        }

        public bool UseSampleC
        {
            get => _useSampleC;
            set => SetProperty(ref _useSampleC, value);
        }

        public DscProcedure Clone()
        {
            var copy = (DscProcedure)MemberwiseClone();
            copy.PropertyChanged = null;
            copy.Segments = Segments.Select(segment => (ISegment)segment.Clone()).ToList();
            copy.Signals = Signals?.ToArray();
            return copy;
        }

        private void SetProperty(ref bool field, bool value, [CallerMemberName] string propertyName = null)
        {
            if (field != value)
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class DscTest : IDscTest
    {
        // A procedure's first ramp starts from this temperature (°C) when the test time is estimated.
        private const double StartTemperature = 40;

        private static readonly List<string> MetalStandards = new List<string> { "Indium", "Tin", "Zinc", "Lead" };

        private DscProcedure _procedure = new DscProcedure();
        private TestPan _samplePan = new TestPan();
        private TestPan _referencePan = new TestPan();
        private MercuryProcedureType _testType;
        private List<string> _standardList;
        private string _standard;
        private string _procedureName;
        private string _sampleName;
        private string _operator;
        private string _project;
        private string _comments;
        private MercuryTestMode _testMode;
        private MercuryTestStatus _status;
        private bool _updateTemplate;
        private bool _checkBox2;
        private int _samplePanNumber;
        private int _referencePanNumber;
        private MercuryPanType _selectedPanType = new MercuryPanType(MercuryPanTypesEnum.NoneObject, "None");
        private float _verificationCriteriaTemperature;
        private float _verificationCriteriaEnthalpy;
        private double _estimatedMinutes;

        public DscTest()
        {
            _standardList = StandardsFor(_testType);
            _standard = _standardList[0];
            RecalculateTemplateParams = new StrongDelegateCommand<object>(parameter => RecalculateEstimatedMinutes());
            _procedure.PropertyChanged += (sender, args) => OnPropertyChanged(nameof(Procedure));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IProcedure Procedure => _procedure;

        public TestPan SamplePan => _samplePan;

        public TestPan ReferencePan => _referencePan;

        public float UpperLimit { get; } = 725;

        public float LowerLimit { get; } = -180;

        public ICommand RecalculateTemplateParams { get; private set; }

        public List<string> StandardList => _standardList;

        public MercuryProcedureType TestType
        {
            get => _testType;
            set
            {
                _testType = value;
                OnPropertyChanged(nameof(TestType));
                _standardList = StandardsFor(value);
                OnPropertyChanged(nameof(StandardList));
                Standard = _standardList[0];
            }
        }

        public string Standard
        {
            get => _standard;
            set => SetProperty(ref _standard, value);
        }

        public string ProcedureName
        {
            get => _procedureName;
            set => SetProperty(ref _procedureName, value);
        }

        public string SampleName
        {
            get => _sampleName;
            set => SetProperty(ref _sampleName, value);
        }

        public string Operator
        {
            get => _operator;
            set => SetProperty(ref _operator, value);
        }

        public string Project
        {
            get => _project;
            set => SetProperty(ref _project, value);
        }

        public string Comments
        {
            get => _comments;
            set => SetProperty(ref _comments, value);
        }

        public MercuryTestMode TestMode
        {
            get => _testMode;
            set => SetProperty(ref _testMode, value);
        }

        public MercuryTestStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public bool UpdateTemplate
        {
            get => _updateTemplate;
            set => SetProperty(ref _updateTemplate, value);
        }

        public bool CheckBox2
        {
            get => _checkBox2;
            set => SetProperty(ref _checkBox2, value);
        }

        public int SamplePanNumber
        {
            get => _samplePanNumber;
            set => SetProperty(ref _samplePanNumber, value);
        }

        public int ReferencePanNumber
        {
            get => _referencePanNumber;
            set => SetProperty(ref _referencePanNumber, value);
        }

        public MercuryPanType SelectedPanType
        {
            get => _selectedPanType;
            set => SetProperty(ref _selectedPanType, value);
        }

        public float VerificationCriteriaTemperature
        {
            get => _verificationCriteriaTemperature;
            set => SetProperty(ref _verificationCriteriaTemperature, value);
        }

        public float VerificationCriteriaEnthalpy
        {
            get => _verificationCriteriaEnthalpy;
            set => SetProperty(ref _verificationCriteriaEnthalpy, value);
        }

        public double EstimatedMinutes
        {
            get => _estimatedMinutes;
            private set => SetProperty(ref _estimatedMinutes, value);
        }

        public void TestTypeField(MercuryProcedureType procedureType)
        {
            _testType = procedureType;
        }

        public void StandardField(string standard)
        {
            _standard = standard;
        }

        public void FromInstrument(InstrumentProcedure procedure, object source = null)
        {
            if (procedure == null)
            {
                throw new ArgumentNullException(nameof(procedure));
            }

            _procedure.Segments.Clear();
            _procedure.Segments.Add(new RampSegment { Value = procedure.RampRate, Value2 = procedure.UpperLimit });
            if (procedure.IsothermMinutes.HasValue)
            {
                _procedure.Segments.Add(new IsoThermalSegment(null, null, procedure.IsothermMinutes.Value));
            }

            _procedure.Signals = procedure.Signals?.ToArray() ?? new KeyValuePair<int, string>[0];
            OnPropertyChanged(nameof(Procedure));
        }

        public object Clone()
        {
            var copy = (DscTest)MemberwiseClone();
            copy.PropertyChanged = null;
            copy._procedure = _procedure.Clone();
            copy._procedure.PropertyChanged += (sender, args) => copy.OnPropertyChanged(nameof(Procedure));
            copy._samplePan = ClonePan(_samplePan);
            copy._referencePan = ClonePan(_referencePan);
            copy._standardList = new List<string>(_standardList);
            copy.RecalculateTemplateParams = new StrongDelegateCommand<object>(parameter => copy.RecalculateEstimatedMinutes());
            return copy;
        }

        public void Dispose()
        {
            PropertyChanged = null;
        }

        private static List<string> StandardsFor(MercuryProcedureType procedureType)
        {
            switch (procedureType)
            {
                case MercuryProcedureType.Calibration_Dsc:
                case MercuryProcedureType.VerificationDsc:
                case MercuryProcedureType.TempCal_DSC:
                case MercuryProcedureType.TempVer_DSC:
                    return new List<string>(MetalStandards);
                case MercuryProcedureType.SpecificHeatCapacity:
                case MercuryProcedureType.DirectCp:
                case MercuryProcedureType.RevCp:
                    return new List<string> { "Sapphire" };
                default:
                    return new List<string> { "None" };
            }
        }

        private static TestPan ClonePan(TestPan pan)
        {
            var copy = new TestPan { PanType = pan.PanType, PanNumber = pan.PanNumber };
            copy.SampleMass.Value = pan.SampleMass.Value;
            copy.PanMass.Value = pan.PanMass.Value;
            return copy;
        }

        // Each ramp takes |end - start| / rate minutes, starting where the previous ramp ended; each isotherm its minutes.
        private void RecalculateEstimatedMinutes()
        {
            var minutes = 0d;
            var start = StartTemperature;
            foreach (var segment in _procedure.Segments)
            {
                if (segment is RampSegment ramp)
                {
                    minutes += Math.Abs(ramp.Value2 - start) / ramp.Value;
                    start = ramp.Value2;
                }
                else if (segment is IsoThermalSegment isotherm)
                {
                    minutes += isotherm.Value;
                }
            }

            EstimatedMinutes = minutes;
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
