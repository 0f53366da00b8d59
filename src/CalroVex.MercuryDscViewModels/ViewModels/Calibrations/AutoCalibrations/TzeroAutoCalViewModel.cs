/*
 * Fills the DSC calibration service with ready-made test templates for Tzero auto-calibration.
 * Initialize runs at construction and again whenever the model raises a ReInitialize property
 * change. Each run replaces TzeroTests with two clones of a Tzero test built from the instrument's
 * DSCTzero procedure. It also replaces MfgBaselineTest with a clone of a manufacturing DSCMetal
 * test. On a multi-sample cortex, both templates copy the sample A, B and C flags into their
 * procedures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Prism.Commands;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentMercuryTypes;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryDSCCalibrationService;
using CalroVex.MercuryDSCTestService;
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    internal class TzeroAutoCalViewModel : AutoCalibrationBase<ICalibrationService>, ITzeroAutoCalViewModel
    {
        #region Fields

        private readonly IDscCalibrationService _dscCalibrationService;
        private IApplicationService _applicationService;

        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException when the application service is null; the other three
        /// services go to the base constructor.
        /// </summary>
        public TzeroAutoCalViewModel(IApplicationService applicationService, IMercuryInstrument instrumentService, ITestService testService, IUnitsService unitsService)
            : base(instrumentService, testService, unitsService)
        {
            _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));

            // This must be assigned before Initialize runs, because Initialize uses it directly.
            // The as cast leaves it null when Model is not an IDscCalibrationService.
            _dscCalibrationService = Model as IDscCalibrationService;
            EditReferenceTableCommand = new DelegateCommand<object>(OnEditReferenceTableCommand);
            Initialize();
        }

        #endregion

        public ICommand EditReferenceTableCommand { get; private set; }

        public IApplicationService ApplicationService
        {
            get => _applicationService;
            // Raises PropertyChanged on every assignment, even when the value is unchanged. The
            // constructor writes the field directly, so no notification fires during construction.
            set
            {
                _applicationService = value;
                RaisePropertyChanged(nameof(ApplicationService));
            }
        }

        private void OnEditReferenceTableCommand(object arg)
        {
            // Ignores the command argument and sends the request through
            // TestService.ApplicationService rather than the injected ApplicationService.
            TestService.ApplicationService.RequestOptions("OptionsAutoSampler");
        }

        protected override void Model_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs first; a ReInitialize notification then rebuilds both
            // templates from the current instrument state.
            base.Model_OnPropertyChanged(sender, e);

            if (e.PropertyName == nameof(Model.ReInitialize))
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            var gateTest = (IDscTest)TestService.CreateTest(MercuryTestStatus.Untested);
            // Fetches the procedure using the new test's own upper and lower limits, before the
            // mode, status and type are overwritten below.
            gateTest.FromInstrument(InstrumentService.GetProcedureOfType(MercuryProcedureType.DSCTzero, gateTest.UpperLimit, gateTest.LowerLimit), null);
            gateTest.TestMode = MercuryTestMode.Import;
            gateTest.Status = MercuryTestStatus.AutoCalCal;
            gateTest.TestType = MercuryProcedureType.DSCTzero;
            gateTest.UpdateTemplate = true;
            gateTest.ReferencePanNumber = 0;

            // Only a multi-sample cortex supplies the sample A, B and C flags; with any other
            // cortex the procedure keeps the flags it already had.
            if (InstrumentService.Cortex is DSCMultiSampleCortexNode cortex)
            {
                ((IDscProcedure)gateTest.Procedure).UseSampleA = cortex.UseSampleA;
                ((IDscProcedure)gateTest.Procedure).UseSampleB = cortex.UseSampleB;
                ((IDscProcedure)gateTest.Procedure).UseSampleC = cortex.UseSampleC;
            }

            // Both entries are clones of the same template, so they start with identical settings.
            List<ITest> dscTzeroList = new List<ITest>() {(IDscTest)gateTest.Clone(), (IDscTest)gateTest.Clone()};

            // Each run replaces the whole list. Only the first entry then has its pan numbers and
            // its pan and sample masses zeroed; the second keeps the cloned values.
            _dscCalibrationService.TzeroTests = dscTzeroList;

            ((IDscTest)_dscCalibrationService.TzeroTests[0]).ReferencePanNumber = 0;
            ((IDscTest)_dscCalibrationService.TzeroTests[0]).ReferencePan.SampleMass.DoubleValue = 0;
            ((IDscTest)_dscCalibrationService.TzeroTests[0]).ReferencePan.PanMass.DoubleValue = 0;
            _dscCalibrationService.TzeroTests[0].SamplePanNumber = 0;
            _dscCalibrationService.TzeroTests[0].SamplePan.PanMass.DoubleValue = 0;
            _dscCalibrationService.TzeroTests[0].SamplePan.SampleMass.DoubleValue = 0;

            // Builds a fresh test for the manufacturing baseline, which, unlike the Tzero
            // template, is not loaded from an instrument procedure.
            gateTest = (IDscTest)TestService.CreateTest(MercuryTestStatus.Untested);
            gateTest.TestMode = MercuryTestMode.Manufacturing;
            gateTest.TestType = MercuryProcedureType.DSCMetal;
            gateTest.UpdateTemplate = true;
            gateTest.ReferencePanNumber = 0;
            gateTest.Status = MercuryTestStatus.AutoCalCal;
            gateTest.ReferencePan.SampleMass.DoubleValue = 0;
            gateTest.ReferencePan.PanMass.DoubleValue = 0;
            // Fixes the baseline's reference pan type to AluminumOpen, with every pan and sample
            // mass set to zero.
            gateTest.ReferencePan.PanType = MercuryPanTypesEnum.AluminumOpen;
            gateTest.SamplePanNumber = 0;
            gateTest.SamplePan.PanMass.DoubleValue = 0;
            gateTest.SamplePan.SampleMass.DoubleValue = 0;

            if (InstrumentService.Cortex is DSCMultiSampleCortexNode cortexMfg)
            {
                ((IDscProcedure)gateTest.Procedure).UseSampleA = cortexMfg.UseSampleA;
                ((IDscProcedure)gateTest.Procedure).UseSampleB = cortexMfg.UseSampleB;
                ((IDscProcedure)gateTest.Procedure).UseSampleC = cortexMfg.UseSampleC;
            }

            // Stores a clone rather than the working test object.
            _dscCalibrationService.MfgBaselineTest = (IDscTest)gateTest.Clone();
        }

    }
}
