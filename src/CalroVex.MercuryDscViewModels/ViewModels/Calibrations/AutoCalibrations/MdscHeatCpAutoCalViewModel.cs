/*
 * Prepares the reversing heat-capacity calibration test that the DSC calibration service holds.
 * The constructor hooks the model's PropertyChanged and runs Initialize. A ReInitialize
 * notification runs Initialize again. Initialize creates a Heat-mode test in the Ready state only
 * when RevCpTest is null, so a test that is already present is kept as it stands.
 */
using System;
using System.ComponentModel;

using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryDSCCalibrationService;
using CalroVex.MercuryDSCTestService;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    internal class MdscHeatCpAutoCalViewModel : AutoCalibrationBase<ICalibrationService>,
        IMdscHeatCpAutoCalViewModel
    {
        #region Fields

        private readonly IApplicationService _applicationService;
        private readonly IDscCalibrationService _dscCalibrationService;

        #endregion Fields

        #region Constructors

        public MdscHeatCpAutoCalViewModel(IApplicationService applicationService, IMercuryInstrument instrumentService,
            ITestService testService, IUnitsService unitsService) : base(instrumentService, testService, unitsService)
        {
            _applicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
            // The as-cast leaves this field null unless the model implements
            // IDscCalibrationService, and Initialize dereferences it.
            _dscCalibrationService = Model as IDscCalibrationService;
            Model.PropertyChanged += ModelOnPropertyChanged;
            Initialize();
        }

        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only the ReInitialize notification matters here. nameof gives that name at compile
            // time without reading the field.
            if (propertyChangedEventArgs.PropertyName == nameof(_dscCalibrationService.ReInitialize))
            {
                Initialize();
            }
        }

        #endregion Constructors

        #region Methods

        private void Initialize()
        {
            // Both the constructor call and the notification call pass through this check, so a
            // repeated ReInitialize does not replace a stored test.
            if (_dscCalibrationService.RevCpTest == null)
            {
                IDscTest tempTest = (IDscTest)TestService.CreateTest(MercuryTestStatus.Default);
                tempTest.TestMode = MercuryTestMode.Heat;
                tempTest.Status = MercuryTestStatus.Ready;

                // On a multi-sample cortex node, the test's procedure takes over the node's
                // UseSampleA, UseSampleB and UseSampleC flags. This relies on the procedure being
                // an IDscProcedure.
                if (InstrumentService.Cortex is DSCMultiSampleCortexNode)
                {
                    ((IDscProcedure)tempTest.Procedure).UseSampleA = ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleA;
                    ((IDscProcedure)tempTest.Procedure).UseSampleB = ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleB;
                    ((IDscProcedure)tempTest.Procedure).UseSampleC = ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleC;
                }
                // Assigned before TestType, so the RevCp type is set on the object through the
                // service.
                _dscCalibrationService.RevCpTest = tempTest;
                _dscCalibrationService.RevCpTest.TestType = MercuryProcedureType.RevCp;
            }
        }

        #endregion Methods
    }
}
