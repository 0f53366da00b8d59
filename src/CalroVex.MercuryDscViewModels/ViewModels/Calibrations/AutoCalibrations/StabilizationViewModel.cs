/*
 * Prepares the manufacturing stabilization test on the DSC calibration service. The constructor
 * subscribes to the model's PropertyChanged and runs Initialize, and a ReInitialize notification
 * runs it again. Initialize returns at once when MfgStabilizationTest is already set, so it fills
 * only an empty slot with a new test.
 */
using System;
using System.ComponentModel;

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
    internal class StabilizationViewModel : AutoCalibrationBase<ICalibrationService>,
        IStabilizationViewModel
    {
        #region Fields

        private readonly IApplicationService _applicationService;
        private readonly IDscCalibrationService _dscCalibrationService;

        #endregion Fields

        #region Constructors

        public StabilizationViewModel(IApplicationService applicationService, IMercuryInstrument instrumentService,
            ITestService testService, IUnitsService unitsService) : base(instrumentService, testService, unitsService)
        {
            _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
            _dscCalibrationService = Model as IDscCalibrationService;

            Model.PropertyChanged += ModelOnPropertyChanged;
            Initialize();
        }

        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(_dscCalibrationService.ReInitialize))
            {
                Initialize();
            }
        }

        #endregion Constructors

        #region Methods

        private void Initialize()
        {
            // An existing stabilization test, with its mode and pan settings, is left as it is.
            if (_dscCalibrationService.MfgStabilizationTest != null)
            {
                return;
            }
            IDscTest tempTest = (IDscTest)TestService.CreateTest(MercuryTestStatus.Default);

            // Unlike the heat-capacity calibrations, this test uses the Tgaesc mode and asks for
            // its template to be updated.
            tempTest.TestMode = MercuryTestMode.Tgaesc;
            tempTest.UpdateTemplate = true;
            tempTest.Status = MercuryTestStatus.Ready;

            // Stored before the reference pan is cleared. The writes that follow go through
            // tempTest, and the type is then set through the service's property.
            _dscCalibrationService.MfgStabilizationTest = tempTest;

            // The reference pan number, pan mass and sample mass are zeroed, so the test starts
            // with no reference pan values.
            tempTest.ReferencePanNumber = 0;
            tempTest.ReferencePan.PanMass.DoubleValue = 0;
            tempTest.ReferencePan.SampleMass.DoubleValue = 0;
            _dscCalibrationService.MfgStabilizationTest.TestType = MercuryProcedureType.DscStabilization;
        }
        #endregion Methods
    }
}
