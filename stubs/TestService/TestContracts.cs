// Replacement for the maker's test service contracts (tests, procedures, segments, pans).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonTestService.Enums;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.TAResourcesXAML.SupportClasses.Validators;

namespace CalroVex.MercuryCommonTestService
{
    public interface ITestService : INotifyPropertyChanged
    {
        IApplicationService ApplicationService { get; }
        IEnumerable<ISegment> SegmentSource { get; }
        ITriosPluginDelegate TriosPluginDelegate { get; }
        ITest CreateTest(MercuryTestStatus status);
        ITest CreateNew(ITest template);
        List<ITest> DeepCloneTests(List<ITest> tests);
    }

    public interface ITriosPluginDelegate
    {
        string GetTestTypeName(MercuryProcedureType procedureType);
    }

    public interface ITest : ICloneable
    {
        MercuryProcedureType TestType { get; set; }
        string ProcedureName { get; set; }
        string Standard { get; set; }
        IProcedure Procedure { get; }
        bool CheckBox2 { get; set; }
        ICommand RecalculateTemplateParams { get; }
        float VerificationCriteriaTemperature { get; set; }
        int SamplePanNumber { get; set; }
        TestPan SamplePan { get; }
        void TestTypeField(MercuryProcedureType procedureType);
        void StandardField(string standard);
        void FromInstrument(InstrumentProcedure procedure, object source = null);
    }

    public interface IProcedure
    {
        List<ISegment> Segments { get; }
        KeyValuePair<int, string>[] Signals { get; set; }
    }

    /// <summary>
    /// A pan in a test: its masses, type and autosampler slot.
    /// </summary>
    public class TestPan
    {
        public IValidatableProperty SampleMass { get; set; } = new ValidatableVariableProperty(0, 1000, 0, "Mass");
        public IValidatableProperty PanMass { get; set; } = new ValidatableVariableProperty(0, 1000, 0, "Mass");
        public MercuryPanTypesEnum PanType { get; set; }
        public int PanNumber { get; set; }
    }

    public enum MercuryTestStatus
    {
        Default,
        Untested,
        Ready,
        Setup,
        Preview,
        InQueue,
        TestUnSaved,
        AutoCalCal,
        AutoCalibrationOnly,
        DSCVerification
    }

    public enum MercuryTestMode
    {
        Heat,
        Import,
        Manufacturing,
        Tgaesc,
        QuickTest,
        DSC
    }
}

namespace CalroVex.MercuryCommonTestService.Enums
{
    public enum SegmentType
    {
        Ramp,
        Isothermal,
        IsoThermal = Isothermal
    }
}

namespace CalroVex.MercuryCommonTestService.Model
{
    public interface ISegment : ICloneable
    {
        SegmentType Type { get; }
    }
}

namespace CalroVex.MercuryDSCTestService
{
    using CalroVex.MercuryCommonTestService;

    public interface IDscTest : ITest, INotifyPropertyChanged, IDisposable
    {
        MercuryTestMode TestMode { get; set; }
        MercuryTestStatus Status { get; set; }
        bool UpdateTemplate { get; set; }
        int ReferencePanNumber { get; set; }
        TestPan ReferencePan { get; }
        MercuryPanType SelectedPanType { get; set; }
        float UpperLimit { get; }
        float LowerLimit { get; }
        float VerificationCriteriaEnthalpy { get; set; }
        List<string> StandardList { get; }
        string SampleName { get; set; }
        string Operator { get; set; }
        string Project { get; set; }
        string Comments { get; set; }
    }

    public interface IDscProcedure : IProcedure
    {
        bool UseSampleA { get; set; }
        bool UseSampleB { get; set; }
        bool UseSampleC { get; set; }
    }
}
