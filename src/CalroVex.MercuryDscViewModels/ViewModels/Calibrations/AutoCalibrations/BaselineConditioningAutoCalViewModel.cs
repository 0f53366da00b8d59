/*
 * Prepares the baseline conditioning step of auto calibration. The constructor stores the
 * application service, listens for the model's "ReInitialize" notification and calls Initialize.
 * Initialize creates a baseline conditioning test only when the DSC calibration service holds
 * none. The test is created unsaved and marked auto calibration only. It is filled from the
 * instrument's baseline conditioning procedure and then given zeroed reference pan values and the
 * "none" pan type.
 */
using System;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryDSCCalibrationService;
using CalroVex.MercuryDSCTestService;
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;
using System.ComponentModel;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    internal class BaselineConditioningAutoCalViewModel : AutoCalibrationBase<ICalibrationService>,
        IBaselineConditioningAutoCalViewModel
    {
        //Data elements *************************************************************************
        private IApplicationService _applicationService;
        private readonly IDscCalibrationService _dscCalibrationService;

        //CTORs *********************************************************************************

        /// <summary>
        ///     Creates the view model.
        /// </summary>
        public BaselineConditioningAutoCalViewModel(IApplicationService applicationService,
            IMercuryInstrument instrumentService,
            ITestService testService,
            IUnitsService unitsService)
            : base(instrumentService, testService, unitsService)
        {
            // A null application service throws ArgumentNullException before any handler is
            // attached.
            _applicationService = applicationService ??
                                  throw new ArgumentNullException("applicationService");

            // If the model is not a DSC calibration service, this is null and Initialize throws on
            // its first line.
            _dscCalibrationService = Model as IDscCalibrationService;
            Model.PropertyChanged += ModelOnPropertyChanged;
            Initialize();
        }

        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // A re-initialization builds a new test only if BaselineTest has been reset to null.
            // Otherwise the existing test is kept as it is.
            if (propertyChangedEventArgs.PropertyName == "ReInitialize")
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            if (_dscCalibrationService.BaselineTest == null)
            {
                var test = (IDscTest)TestService.CreateTest(MercuryTestStatus.TestUnSaved);
                test.TestType = MercuryProcedureType.BaselineConditioning;
                test.Status = MercuryTestStatus.AutoCalibrationOnly;
                // The procedure is looked up with the new test's own upper and lower limits.
                test.FromInstrument(InstrumentService.GetProcedureOfType(MercuryProcedureType.BaselineConditioning,
                        test.UpperLimit,
                        test.LowerLimit),
                    null);

                // These zeros are set after FromInstrument, so the test holds them whatever the
                // procedure supplied.
                test.ReferencePan.PanMass.DoubleValue = 0;
                test.ReferencePanNumber = 0;
                test.ReferencePan.SampleMass.DoubleValue = 0;
                // Find returns null if the instrument's list has no NoneObject entry.
                test.SelectedPanType =
                    InstrumentService.PanTypesList.Find(x =>
                        x.PanType == MercuryPanTypesEnum
                            .NoneObject);
                // The test is handed to the service only after it is fully prepared.
                _dscCalibrationService.BaselineTest = test;
            }
        }
    }
}
