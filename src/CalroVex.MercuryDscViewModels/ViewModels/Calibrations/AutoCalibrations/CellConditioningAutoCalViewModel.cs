/*
 * Prepares the cell conditioning step of auto calibration. It creates the service's cell
 * conditioning test on construction and again on "ReInitialize" when none exists. It also exposes
 * the instrument's pan type list and maps the test's pan type onto the matching entry in that
 * list.
 */
using System;
using System.Collections.Generic;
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
    internal class CellConditioningAutoCalViewModel : AutoCalibrationBase<ICalibrationService>,
        ICellConditioningAutoCalViewModel
    {
        private IApplicationService _applicationService;
        private readonly IDscCalibrationService _dscCalibrationService;

        //CTORs *********************************************************************************

        /// <summary>
        ///     Creates the view model.
        /// </summary>
        public CellConditioningAutoCalViewModel(IApplicationService applicationService,
            IMercuryInstrument instrumentService,
            ITestService testService,
            IUnitsService unitsService)
            : base(instrumentService, testService, unitsService)
        {
            _applicationService = applicationService ??
                                  throw new ArgumentNullException("applicationService");

            _dscCalibrationService = Model as IDscCalibrationService;
            // This must run before Initialize and before any binding reads SelectedPanType,
            // because the getter searches this list.
            PanTypeList = InstrumentService.PanTypesList;
            Model.PropertyChanged += ModelOnPropertyChanged;
            Initialize();
        }

        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "ReInitialize")
            {
                Initialize();
            }
        }

        //Data elements *************************************************************************
        private List<MercuryPanType> _panTypeList = new List<MercuryPanType>();

        /// <summary>
        ///     Selected Pan Type.
        /// </summary>
        public MercuryPanType SelectedPanType
        {
            get
            {
                // With no test yet, the getter reports the "none" entry. Otherwise it returns the
                // list entry whose PanType enum equals the test's. That can be a different object
                // from the one stored on the test, and Find gives null if nothing matches.
                if (_dscCalibrationService.CellConditioningTest == null)
                {
                    return PanTypeList.Find(item => item.PanType == MercuryPanTypesEnum.NoneObject);
                }

                return PanTypeList.Find(item =>
                    item.PanType ==
                    _dscCalibrationService.CellConditioningTest.SelectedPanType
                        .PanType);
            }

            set
            {
                // The setter writes straight to the test, so it requires CellConditioningTest to
                // exist, or it throws NullReferenceException.
                _dscCalibrationService.CellConditioningTest.SelectedPanType = value;
                RaisePropertyChanged("SelectedPanType");
            }
        }

        /// <summary>
        ///     Pan type list.
        /// </summary>
        public List<MercuryPanType> PanTypeList
        {
            get { return _panTypeList; }

            set
            {
                // Replacing the list raises no change for SelectedPanType, so its binding is not
                // refreshed by this setter.
                _panTypeList = value;
                RaisePropertyChanged("PanTypeList");
            }
        }

        private void Initialize()
        {
            // A re-initialization builds a new test only when CellConditioningTest has been reset
            // to null.
            if (_dscCalibrationService.CellConditioningTest == null)
            {
                var test = (IDscTest)TestService.CreateTest(MercuryTestStatus.TestUnSaved);
                test.TestType = MercuryProcedureType.CellConditioning;
                test.Status = MercuryTestStatus.AutoCalibrationOnly;
                // The reference pan values are zeroed before FromInstrument, so any values that
                // call assigns to them take precedence. Unlike the baseline conditioning test, no
                // pan type is set here.
                test.ReferencePanNumber = 0;
                test.ReferencePan.SampleMass.DoubleValue = 0;
                test.ReferencePan.PanMass.DoubleValue = 0;

                // The cell conditioning procedure is looked up with the test's own upper and lower
                // limits.
                test.FromInstrument(InstrumentService.GetProcedureOfType(MercuryProcedureType.CellConditioning,
                        test.UpperLimit,
                        test.LowerLimit),
                    null);


                // Once stored, later calls to Initialize leave this test untouched.
                _dscCalibrationService.CellConditioningTest = test;
            }
        }
    }
}
