/*
 * Prepares the T1 calibration, which is a list of specific-heat-capacity tests on the DSC
 * calibration service, and shows whether the verify option is selected. Initialize runs from the
 * constructor and runs again from the model-change override on ReInitialize or LastUsedLoaded.
 * When the list is null or empty, it creates one test with zeroed aluminum pans. Otherwise it
 * derives VerifyCheckBox from the list length and notifies the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryDSCCalibrationService;
using CalroVex.MercuryDSCTestService;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    internal class T1AutoCalViewModel : AutoCalibrationBase<ICalibrationService>,
        IT1AutoCalViewModel
    {
        #region Fields

        private readonly IApplicationService _applicationService;
        private readonly IDscCalibrationService _dscCalibrationService;

        /// <summary>
        /// True when the stored T1 list holds exactly two tests. It is set by Initialize or by the
        /// bound view.
        /// </summary>
        private bool _verifyCheckBox;

        #endregion Fields

        #region Constructors

        public T1AutoCalViewModel(IApplicationService applicationService, IMercuryInstrument instrumentService,
           ITestService testService, IUnitsService unitsService) : base(instrumentService, testService, unitsService)
        {
            _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
            _dscCalibrationService = Model as IDscCalibrationService;

            Initialize();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The setter raises no change notification, so Initialize raises it itself after it
        /// updates the field.
        /// </summary>
        public bool VerifyCheckBox
        {
            get { return _verifyCheckBox; }
            set { _verifyCheckBox = value; }
        }

        /// <summary>
        /// Base handling runs first. Either notification then reruns Initialize, which rebuilds an
        /// empty list or refreshes VerifyCheckBox from the list length.
        /// </summary>
        protected override void Model_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Model_OnPropertyChanged(sender, e);

            if ((e.PropertyName == nameof(Model.ReInitialize)) ||
                (e.PropertyName == nameof(Model.LastUsedLoaded)))
            {
                Initialize();
            }
        }

        #endregion Properties

        #region Methods

        private void Initialize()
        {
            // A null list and an empty list are treated alike: both get a new list with a single
            // test.
            if (_dscCalibrationService.T1CalibrationTest == null ||
                _dscCalibrationService.T1CalibrationTest.Count == 0)
            {
                IDscTest tempTest =  (IDscTest)TestService.CreateTest(MercuryTestStatus.Default);
                tempTest.TestType = MercuryProcedureType.SpecificHeatCapacity;
                tempTest.Status = MercuryTestStatus.Ready;
                // FirstOrDefault yields null when PanTypesList has no aluminum entry.
                tempTest.SelectedPanType =
                    InstrumentService.PanTypesList.FirstOrDefault(x => x.PanType == CalroVex.InstrumentSupport.TrayAndPans.MercuryPanTypesEnum.Aluminum);

                // Loads into the new test the instrument's specific-heat-capacity procedure,
                // looked up with the test's own upper and lower limits.
                tempTest.FromInstrument(InstrumentService.GetProcedureOfType(MercuryProcedureType.SpecificHeatCapacity,
                    tempTest.UpperLimit, tempTest.LowerLimit));

                // Both pans are cleared to number 0 with zero pan and sample masses, and both are
                // set to aluminum.
                tempTest.ReferencePanNumber = 0;
                tempTest.ReferencePan.SampleMass.DoubleValue = 0;
                tempTest.ReferencePan.PanMass.DoubleValue = 0;

                tempTest.SamplePanNumber = 0;
                tempTest.SamplePan.PanMass.DoubleValue = 0;
                tempTest.SamplePan.SampleMass.DoubleValue = 0;
                tempTest.SamplePan.PanType = CalroVex.InstrumentSupport.TrayAndPans.MercuryPanTypesEnum.Aluminum;

                tempTest.ReferencePan.PanType = CalroVex.InstrumentSupport.TrayAndPans.MercuryPanTypesEnum.Aluminum;
                tempTest.SelectedPanType =
                    InstrumentService.PanTypesList.FirstOrDefault(x => x.PanType == tempTest.ReferencePan.PanType);

                // Mode, type and template flag are written after FromInstrument, so these are the
                // values the test ends with.
                tempTest.TestMode = MercuryTestMode.Heat;
                tempTest.TestType = MercuryProcedureType.SpecificHeatCapacity;
                tempTest.UpdateTemplate = true;
                _dscCalibrationService.T1CalibrationTest = new List<ITest>() { tempTest };
            }
            else
            {
                // Example: a loaded list of two tests sets the checkbox to true, and a list of one
                // test sets it to false.
                _verifyCheckBox = _dscCalibrationService.T1CalibrationTest.Count == 2;
                RaisePropertyChanged(nameof(VerifyCheckBox));
            }
        }
        #endregion Methods
    }
}
