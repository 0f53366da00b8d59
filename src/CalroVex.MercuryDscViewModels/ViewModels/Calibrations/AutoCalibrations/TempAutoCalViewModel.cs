/*
 * Drives the setup of a DSC temperature calibration and verification run. It builds one template
 * test (CommonTest) from the instrument's temp-cal procedure, then keeps two lists on the DSC
 * calibration service in step with it: the calibration tests and the verification tests. The radio
 * and checkbox properties decide which lists exist. Calibration mode keeps or creates the
 * calibration list and drops verification. Verification mode does the reverse, and the two
 * checkboxes derive the other list by deep cloning and retyping each test. Edits to CommonTest, to
 * the global ramp and isothermal segments and to the cortex sample flags are copied into the
 * listed tests. Initialize must run before any setter is used, and LoadPropAndCommonWithTest
 * pauses that copying while it rebuilds state from saved tests.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Enums;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;
using CalroVex.MercuryDSCCalibrationService;
using CalroVex.MercuryDSCTestService;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
    /// <summary>
    /// Base class is typed on ICalibrationService; the DSC-specific lists and flags are reached by
    /// casting Model to IDscCalibrationService.
    /// </summary>
    internal class TempAutoCalViewModel : AutoCalibrationBase<ICalibrationService>, ITempAutoCalViewModel
    {
        /// <summary>
        /// Model as the DSC calibration service, cast once in the constructor; the calibration
        /// list, the verification list and the verify-after-cal and cal-if-verify-fails flags all
        /// live on it, so this class keeps no test list of its own.
        /// </summary>
        private readonly IDscCalibrationService _dscCalibrationService;
        /// <summary>
        /// True while LoadPropAndCommonWithTest rebuilds state, so CommonTestOnPropertyChanged does
        /// not copy half-loaded template values into the service's tests.
        /// </summary>
        private bool _haltNotifications;
        private IApplicationService _applicationService;
        /// <summary>
        /// Signals of the temp-ver procedure, captured in Initialize and given as a fresh array to
        /// every test retyped as verification.
        /// </summary>
        private List<KeyValuePair<int, string>> _verificationSignals;
        /// <summary>
        /// Signals of the temp-cal procedure, captured in Initialize and given as a fresh array to
        /// every test retyped as calibration.
        /// </summary>
        private List<KeyValuePair<int, string>> _calibrationSignals;
        /// <summary>
        /// Backs CalIfVerifyFailsChecked; the radio setters and LoadPropAndCommonWithTest also
        /// write it directly so the property setter's list rebuilding does not run.
        /// </summary>
        private bool _calIfVerifyFailsChecked;
        /// <summary>
        /// Template whose shared settings are fanned out to every listed test; replaced only
        /// through the CommonTest setter.
        /// </summary>
        private IDscTest _commonTest;
        private bool _isothermalChecked;
        /// <summary>
        /// Row selected in the calibration grid; add clones it and remove deletes it.
        /// </summary>
        private ITest _selectedItemGrid1;
        /// <summary>
        /// Row selected in the verification grid, used like SelectedItemGrid1 for the verification
        /// list.
        /// </summary>
        private ITest _selectedItemGrid2;
        private bool _verificationRadioChecked;
        private bool _verifyAfterCalChecked;

        /// <summary>
        /// Subscribes to the test service and the cortex only after Initialize, so the handlers
        /// always find CommonTest and the global segments in place.
        /// </summary>
        public TempAutoCalViewModel(IMercuryInstrument instrumentService, ITestService testService,
            IUnitsService unitsService) : base(instrumentService, testService, unitsService)
        {
            // Backing field set directly, so no list rebuild or service mode change runs before
            // Initialize has created CommonTest and the signal lists.
            _calibrationRadioChecked = true;

            _dscCalibrationService = Model as IDscCalibrationService;

            // Creates CommonTest, the global segments, the grid commands and a calibration list of
            // one template clone.
            Initialize();

            // When the segment source changes, only the limits of its first ramp and first
            // isothermal segment are copied onto the global segments; their Value is left alone.
            TestService.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "SegmentSource")
                {
                    // FirstOrDefault with an as-cast gives null when no segment of that type
                    // exists, and the matching branch below is then skipped.
                    RampSegment potentialRampSegment = TestService.SegmentSource.FirstOrDefault(x => x.Type == SegmentType.Ramp) as RampSegment;
                    IsoThermalSegment potentialIsoSegment = TestService.SegmentSource.FirstOrDefault(x => x.Type == SegmentType.IsoThermal) as IsoThermalSegment;

                    if (potentialRampSegment != null && GlobalRampSegment != null)
                    {
                        GlobalRampSegment.MinValue = potentialRampSegment.MinValue;
                        GlobalRampSegment.MaxValue = potentialRampSegment.MaxValue;
                        GlobalRampSegment.MinValue2 = potentialRampSegment.MinValue2;
                        GlobalRampSegment.MaxValue2 = potentialRampSegment.MaxValue2;
                        // Revalidated after the limits move, so the current Value is checked
                        // against the new range.
                        GlobalRampSegment.ValidateProperties();
                    }

                    if (potentialIsoSegment != null && GlobalIsoSegment != null)
                    {
                        GlobalIsoSegment.MinValue = potentialIsoSegment.MinValue;
                        GlobalIsoSegment.MaxValue = potentialIsoSegment.MaxValue;
                        GlobalIsoSegment.ValidateProperties();
                    }
                }
            };


            //For the Apply Sample A Weight in Calibration
            InstrumentService.Cortex.PropertyChanged += Cortex_PropertyChanged;
        }

        /// <summary>
        /// Backs CalibrationRadioChecked; starts true because the constructor sets it before
        /// Initialize.
        /// </summary>
        private bool _calibrationRadioChecked;

        /// <summary>
        /// Mirrors the three sample flags of a multi-sample cortex node into CommonTest's
        /// procedure; other cortex types and other property names are ignored.
        /// </summary>
        private void Cortex_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each flag is tested on its own, so one notification copies only the flag it names.
            if (e.PropertyName == "UseSampleA" && InstrumentService.Cortex is DSCMultiSampleCortexNode)
            {
                ((IDscProcedure)CommonTest.Procedure).UseSampleA =
                    ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleA;
            }

            if (e.PropertyName == "UseSampleB" && InstrumentService.Cortex is DSCMultiSampleCortexNode)
            {
                ((IDscProcedure)CommonTest.Procedure).UseSampleB =
                    ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleB;
            }

            if (e.PropertyName == "UseSampleC" && InstrumentService.Cortex is DSCMultiSampleCortexNode)
            {
                ((IDscProcedure)CommonTest.Procedure).UseSampleC =
                    ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleC;
            }
        }

        /// <summary>
        /// Raises a change on every set, even when the value is the same.
        /// </summary>
        public ITest SelectedItemGrid1
        {
            get
            {
                return _selectedItemGrid1;
            }
            set
            {
                _selectedItemGrid1 = value;
                RaisePropertyChanged("SelectedItemGrid1");
            }
        }

        public ITest SelectedItemGrid2
        {
            get
            {
                return _selectedItemGrid2;
            }
            set
            {
                _selectedItemGrid2 = value;
                RaisePropertyChanged("SelectedItemGrid2");
            }
        }

        /// <summary>
        /// Holds the template test that every listed test copies its shared settings from.
        /// </summary>
        public IDscTest CommonTest
        {
            get
            {
                return _commonTest;
            }
            set
            {
                // The old template is unsubscribed and disposed before the swap, so only one
                // template feeds the lists at a time and the setter takes ownership of what it
                // replaces.
                if (_commonTest != null)
                {
                    _commonTest.PropertyChanged -= CommonTestOnPropertyChanged;

                    _commonTest.Dispose();
                }

                _commonTest = value;

                if (_commonTest != null)
                {
                    // The first standard is assigned before the handler is attached, so this
                    // assignment is not fanned out; StandardList must have at least one entry.
                    CommonTest.Standard = CommonTest.StandardList[0];
                    _commonTest.PropertyChanged += CommonTestOnPropertyChanged;

                }
                RaisePropertyChanged("CommonTest");
            }
        }

        /// <summary>
        /// Created in Initialize; its parameter is the name of the grid whose list gets a row.
        /// </summary>
        public ICommand DataGridAddCommand { get; set; }

        public ICommand DataGridRemoveCommand { get; set; }

        /// <summary>
        /// Selecting calibration mode sets the service mode flag, keeps or creates the calibration
        /// list and clears the verification side; deselecting only records the flag.
        /// </summary>
        public bool CalibrationRadioChecked
        {
            get
            {
                return _calibrationRadioChecked;
            }
            set
            {
                // The guard stops the radio pair's repeated sets from rebuilding the lists again.
                if (_calibrationRadioChecked == value)
                {
                    return;
                }

                _calibrationRadioChecked = value;
                RaisePropertyChanged("CalibrationRadioChecked");

                var dscCalibrationService = Model as IDscCalibrationService;
                if (dscCalibrationService != null)
                {
                    dscCalibrationService.TempCalCalibrationMode = value;
                }

                // Only selecting calibration acts on the lists; clearing it leaves them for
                // VerificationRadioChecked to change.
                if (value)
                {
                    // An existing calibration list is kept, so grid rows survive toggling;
                    // otherwise one template clone is retyped as temp-cal with the calibration
                    // signals.
                    if (_dscCalibrationService.TempCalTests == null)
                    {
                        var newCalTests = new List<ITest> { (ITest)CommonTest.Clone() };
                        newCalTests[0].TestTypeField(MercuryProcedureType.TempCal_DSC);
                        newCalTests[0].ProcedureName = TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType.TempCal_DSC);
                        newCalTests[0].Standard = CommonTest.StandardList[0];
                        newCalTests[0].Procedure.Signals = _calibrationSignals.ToArray();
                        _dscCalibrationService.TempCalTests = newCalTests;
                    }

                    // Verification list dropped; calibration mode verifies only if
                    // VerifyAfterCalChecked later rebuilds it.
                    _dscCalibrationService.TempVerifyTests = null;

                    // Backing field written and raised by hand, so the CalIfVerifyFailsChecked
                    // setter does not run and null the calibration list just kept.
                    _calIfVerifyFailsChecked = false;
                    _dscCalibrationService.TempVerifyCalIfFail = false;
                    RaisePropertyChanged("CalIfVerifyFailsChecked");

                    // Only the service flag is reset here; _verifyAfterCalChecked keeps its value.
                    _dscCalibrationService.TempCalVerifyAfterCal = false;
                }
            }
        }

        /// <summary>
        /// Selecting verification mode builds a fresh verification list and clears the calibration
        /// side; deselecting only records the flag.
        /// </summary>
        public bool VerificationRadioChecked
        {
            get
            {
                return _verificationRadioChecked;
            }
            set
            {
                if (_verificationRadioChecked == value)
                {
                    return;
                }

                _verificationRadioChecked = value;
                RaisePropertyChanged("VerificationRadioChecked");
                // Unlike calibration mode, the verification list is always rebuilt from one new
                // template clone, so earlier verification rows are discarded.
                if (_verificationRadioChecked)
                {
                    _dscCalibrationService.TempVerifyTests = new List<ITest> { (ITest)CommonTest.Clone() };
                    _dscCalibrationService.TempVerifyTests[0].TestTypeField(MercuryProcedureType.TempVer_DSC);
                    _dscCalibrationService.TempVerifyTests[0].ProcedureName = TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType.TempVer_DSC);
                    _dscCalibrationService.TempVerifyTests[0].Standard = CommonTest.StandardList[0];
                    _dscCalibrationService.TempVerifyTests[0].Procedure.Signals = _verificationSignals.ToArray();


                    // The calibration list comes back only through CalIfVerifyFailsChecked or by
                    // switching to calibration mode.
                    _dscCalibrationService.TempCalTests = null;

                    // Field set directly so the VerifyAfterCalChecked setter does not run and
                    // clear the verification list just built.
                    _verifyAfterCalChecked = false;
                    RaisePropertyChanged("VerifyAfterCalChecked");

                    _dscCalibrationService.TempCalVerifyAfterCal = false;
                    
                }
            }
        }

        /// <summary>
        /// Has no equality guard, so every set rebuilds or clears the verification list.
        /// </summary>
        public bool VerifyAfterCalChecked
        {
            get
            {
                return _verifyAfterCalChecked;
            }
            set
            {
                _verifyAfterCalChecked = value;

                if (_verifyAfterCalChecked)
                {
                    // The verification list is derived one-for-one from the calibration list: each
                    // deep clone is retyped as temp-ver, gets the verification signals and keeps
                    // the standard of the calibration test at its index. For example, calibration
                    // tests using S1, S2 and S3 yield three verification tests using S1, S2 and
                    // S3. Outside calibration mode the existing list is left unchanged.
                    if (_dscCalibrationService.TempCalTests != null && CalibrationRadioChecked)
                    {
                        _dscCalibrationService.TempVerifyTests = TestService.DeepCloneTests(_dscCalibrationService.TempCalTests);

                        for (int i = 0; i < _dscCalibrationService.TempCalTests.Count; i++)
                        {
                            _dscCalibrationService.TempVerifyTests[i].TestTypeField(MercuryProcedureType.TempVer_DSC);
                            _dscCalibrationService.TempVerifyTests[i].ProcedureName = TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType.TempVer_DSC);
                            _dscCalibrationService.TempVerifyTests[i].StandardField(_dscCalibrationService.TempCalTests[i].Standard);
                            _dscCalibrationService.TempVerifyTests[i].Procedure.Signals = _verificationSignals.ToArray();
                        }
                    }
                }
                else
                {
                    // Unchecking drops the whole verification list.
                    _dscCalibrationService.TempVerifyTests = null;
                }

                // The service flag follows the checkbox whether or not a list was derived.
                _dscCalibrationService.TempCalVerifyAfterCal = value;

                RaisePropertyChanged("VerifyAfterCalChecked");
            }
        }

        /// <summary>
        /// Mirrors VerifyAfterCalChecked in the other direction: the calibration list is derived
        /// from the verification list.
        /// </summary>
        public bool CalIfVerifyFailsChecked
        {
            get
            {
                return _calIfVerifyFailsChecked;
            }
            set
            {
                _calIfVerifyFailsChecked = value;
                _dscCalibrationService.TempVerifyCalIfFail = value;

                // Derivation happens only in verification mode; each deep clone is retyped as
                // temp-cal, gets the calibration signals and keeps the standard at the same index.
                if (_calIfVerifyFailsChecked)
                {
                    if (VerificationRadioChecked)
                    {
                        _dscCalibrationService.TempCalTests = TestService.DeepCloneTests(_dscCalibrationService.TempVerifyTests);

                        for (int i = 0; i < _dscCalibrationService.TempVerifyTests.Count; i++)
                        {
                            _dscCalibrationService.TempCalTests[i].TestTypeField(MercuryProcedureType.TempCal_DSC);
                            _dscCalibrationService.TempCalTests[i].ProcedureName = TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType.TempCal_DSC);
                            _dscCalibrationService.TempCalTests[i].StandardField(_dscCalibrationService.TempVerifyTests[i].Standard);
                            _dscCalibrationService.TempCalTests[i].Procedure.Signals = _calibrationSignals.ToArray();
                        }
                    }
                }
                else
                {
                    // Unchecking removes the calibration list whichever radio is selected, which
                    // is why the radio setters write the backing field instead of this property.
                    _dscCalibrationService.TempCalTests = null;
                }

                RaisePropertyChanged("CalIfVerifyFailsChecked");
            }
        }

        /// <summary>
        /// The isothermal option is stored as CheckBox2 on the template and on every test in both
        /// lists.
        /// </summary>
        public bool IsothermChecked
        {
            get
            {
                return _isothermalChecked;
            }
            set
            {
                _isothermalChecked = value;
                RaisePropertyChanged("IsothermChecked");

                CommonTest.CheckBox2 = value;

                if (_dscCalibrationService.TempCalTests != null)
                {
                    foreach (var test in _dscCalibrationService.TempCalTests)
                    {
                        test.CheckBox2 = value;
                    }
                }

                if (_dscCalibrationService.TempVerifyTests != null)
                {
                    foreach (var test in _dscCalibrationService.TempVerifyTests)
                    {
                        test.CheckBox2 = value;
                    }
                }

                // Checking pushes the global isothermal value at once; unchecking leaves the
                // segment values as they are.
                if (value)
                {
                    GlobalIsoSegmentOnPropertyChanged(null, null);
                }
            }
        }

        private RampSegment _globalRampSegment;
        /// <summary>
        /// Holds the ramp value edited once for all tests; the subscription moves from the old
        /// object to the new one, so edits to a replaced segment no longer spread.
        /// </summary>
        public RampSegment GlobalRampSegment
        {
            get
            {
                return _globalRampSegment;
            }
            //Propgrid might set this to null, not a good thing
            set
            {
                if (_globalRampSegment != null)
                {
                    _globalRampSegment.PropertyChanged -= GlobalRampSegmentOnPropertyChanged;
                }

                _globalRampSegment = value;

                _globalRampSegment.PropertyChanged += GlobalRampSegmentOnPropertyChanged;

                // PropertyGrid forces re-creation of objects, which
                // bypasses the code that sets the tests segments to 
                // the global ramp segment.
                //
                // Unfortunately, we have to force the issue since
                // we can't trust the PropertyGrid not to lose this
                // reference (TFS #8466).
                GlobalRampSegmentOnPropertyChanged(null, null);

                // Raised after the forced push, so bound views see a segment whose value already
                // matches the tests.
                RaisePropertyChanged("GlobalRampSegment");
            }
        }

        private IsoThermalSegment _globalIsoSegment;
        /// <summary>
        /// Holds the isothermal value edited once for all tests, with the same handler hand-over
        /// and forced push as GlobalRampSegment.
        /// </summary>
        public IsoThermalSegment GlobalIsoSegment
        {
            get
            {
                return _globalIsoSegment;
            }
            //Propgrid might set this to null, not a good thing
            set
            {
                if (_globalIsoSegment != null)
                {
                    _globalIsoSegment.PropertyChanged -= GlobalIsoSegmentOnPropertyChanged;
                }

                _globalIsoSegment = value;

                _globalIsoSegment.PropertyChanged += GlobalIsoSegmentOnPropertyChanged;

                // PropertyGrid forces re-creation of objects, which
                // bypasses the code that sets the tests segments to 
                // the global ramp segment.
                //
                // Unfortunately, we have to force the issue since
                // we can't trust the PropertyGrid not to lose this
                // reference (TFS #8466).
                GlobalIsoSegmentOnPropertyChanged(null, null);

                // Raised after the forced push, so bound views see a segment whose value already
                // matches the tests.
                RaisePropertyChanged("GlobalIsoSegment");
            }
        }

        /// <summary>
        /// Null arguments mean a forced push from a setter; for real notifications only Value
        /// changes are copied, and any other property name is ignored.
        /// </summary>
        private void GlobalIsoSegmentOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs != null && propertyChangedEventArgs.PropertyName != "Value")
            {
                return;
            }

            // The template gets the value whenever it has an isothermal segment, whatever its own
            // CheckBox2 holds.
            if (CommonTest.Procedure.Segments.OfType<IsoThermalSegment>().Any())
            {
                CommonTest.Procedure.Segments.OfType<IsoThermalSegment>().First().Value =
                    GlobalIsoSegment.Value;
            }

            if (_dscCalibrationService.TempCalTests != null)
            {
                // In the lists, only tests with CheckBox2 set that also have an isothermal segment
                // are updated; the others keep their own value.
                foreach (var test in _dscCalibrationService.TempCalTests.Where(
                    test => test.CheckBox2).Where(
                        test => test.Procedure.Segments.OfType<IsoThermalSegment>().Any()))
                {
                    test.Procedure.Segments.OfType<IsoThermalSegment>().First().Value =
                        GlobalIsoSegment.Value;
                }
            }

            if (_dscCalibrationService.TempVerifyTests != null)
            {
                foreach (var test in _dscCalibrationService.TempVerifyTests.Where(
                    test => test.CheckBox2).Where(test => test.Procedure.Segments.OfType<IsoThermalSegment>().Any()))
                {
                    test.Procedure.Segments.OfType<IsoThermalSegment>().First().Value =
                        GlobalIsoSegment.Value;
                }
            }
        }

        /// <summary>
        /// Copies the global ramp value into the first ramp segment of the template and of every
        /// listed test, with no CheckBox2 filter.
        /// </summary>
        private void GlobalRampSegmentOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs != null && propertyChangedEventArgs.PropertyName != "Value")
            {
                return;
            }

            // First requires a ramp segment in each procedure and throws when a procedure has
            // none.
            CommonTest.Procedure.Segments.OfType<RampSegment>().First().Value =
                GlobalRampSegment.Value;

            if (_dscCalibrationService.TempCalTests != null)
            {
                foreach (var test in _dscCalibrationService.TempCalTests)
                {
                    test.Procedure.Segments.OfType<RampSegment>().First().Value = GlobalRampSegment.Value;
                    // Only the listed tests run RecalculateTemplateParams; the template itself is
                    // not recalculated here.
                    test.RecalculateTemplateParams.Execute(null);
                }
            }

            if (_dscCalibrationService.TempVerifyTests != null)
            {
                foreach (var test in _dscCalibrationService.TempVerifyTests)
                {
                    test.Procedure.Segments.OfType<RampSegment>().First().Value = GlobalRampSegment.Value;
                    test.RecalculateTemplateParams.Execute(null);
                }
            }
        }

        /// <summary>
        /// Appends a row to the grid named by the argument; either calibration grid name picks the
        /// calibration list and Grid1, and any other string picks verification and Grid2.
        /// </summary>
        private void OnDataGridAddCommand(object arg)
        {
            if (!(arg is string))
            {
                return;
            }

            var isCal = (string)arg == "CalibrationRadioDataGrid" || (string)arg == "CalibrationCheckBoxDataGrid";

            var testList = isCal ? _dscCalibrationService.TempCalTests : _dscCalibrationService.TempVerifyTests;
            var selectedItem = isCal ? SelectedItemGrid1 : SelectedItemGrid2;

            var localList = new List<ITest>();
            // For an empty list, testList becomes a template clone used only as the clone source
            // while localList stays empty. An empty list with no selection ends as one clone of
            // that clone. [A, B] with A selected becomes [A, B, copy of A].
            if (testList.Count == 0)
            {
                testList = new List<ITest> { (ITest)CommonTest.Clone() };
            }
            else
            {
                localList = new List<ITest>(testList);
            }

            // The new row is a plain clone, so it keeps the type, signals and standard of its
            // source.
            localList.Add(selectedItem != null ? (ITest)selectedItem.Clone() : (ITest)testList.Last().Clone());

            // A new list is assigned to the service property instead of the existing list being
            // changed in place.
            if (isCal)
            {
                _dscCalibrationService.TempCalTests = localList;
            }
            else
            {
                _dscCalibrationService.TempVerifyTests = localList;
            }
        }

        /// <summary>
        /// Removes the selected row, or the last row when nothing is selected; [A, B, C] with no
        /// selection becomes [A, B].
        /// </summary>
        private void OnDataGridRemoveCommand(object arg)
        {
            if (!(arg is string))
            {
                return;
            }

            var isCal = (string)arg == "CalibrationRadioDataGrid" || (string)arg == "CalibrationCheckBoxDataGrid";

            var testList = isCal ? _dscCalibrationService.TempCalTests : _dscCalibrationService.TempVerifyTests;
            var selectedItem = isCal ? SelectedItemGrid1 : SelectedItemGrid2;

            var localList = new List<ITest>(testList);
            if (localList.Count != 0)
            {
                // List.Remove does nothing when the selected item is not in this list, and the
                // list is still reassigned.
                localList.Remove(selectedItem ?? testList.Last());
            }

            if (isCal)
            {
                _dscCalibrationService.TempCalTests = localList;
            }
            else
            {
                _dscCalibrationService.TempVerifyTests = localList;
            }
        }

        /// <summary>
        /// Runs the base handling first, then reloads UI state after saved tests load or rebuilds
        /// everything on reinitialize.
        /// </summary>
        protected override void Model_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Model_OnPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "LastUsedLoaded":
                    LoadInTests();
                    break;
            }

            if (e.PropertyName == "ReInitialize")
            {
                // Initialize replaces CommonTest and resets the calibration list to a single
                // template clone.
                Initialize();
            }
        }

        /// <summary>
        /// On any template change, the whole shared set is copied into every test of both lists,
        /// whichever property changed; every entry is cast to IDscTest.
        /// </summary>
        private void CommonTestOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (_haltNotifications)
            {
                return;
            }

            //Common properties
            if (_dscCalibrationService.TempCalTests != null)
            {
                foreach (IDscTest test in _dscCalibrationService.TempCalTests)
                {
                    test.SampleName = CommonTest.SampleName;
                    test.Operator = CommonTest.Operator;
                    test.Project = CommonTest.Project;
                    test.Comments = CommonTest.Comments;

                    test.SelectedPanType = CommonTest.SelectedPanType;
                    test.ReferencePanNumber = CommonTest.ReferencePanNumber;
                    // Reference pan details are copied only when the autosampler is disabled and
                    // the template has a reference pan; verification tests do not get them.
                    if (!InstrumentService.AutoSampler.IsEnabled && CommonTest.ReferencePan != null)
                    {
                        test.ReferencePan.PanNumber = CommonTest.ReferencePan.PanNumber;
                        test.ReferencePan.SampleMass = CommonTest.ReferencePan.SampleMass;
                        test.ReferencePan.PanMass = CommonTest.ReferencePan.PanMass;
                    }

                    test.VerificationCriteriaEnthalpy = CommonTest.VerificationCriteriaEnthalpy;
                    test.VerificationCriteriaTemperature = CommonTest.VerificationCriteriaTemperature;

                    // The ramp value is copied only when the template reports its Procedure as
                    // changed.
                    if (propertyChangedEventArgs.PropertyName == "Procedure")
                    {
                        test.Procedure.Segments.OfType<RampSegment>().First().Value =
                            CommonTest.Procedure.Segments.OfType<RampSegment>().First().Value;
                    }

                    ((IDscProcedure)test.Procedure).UseSampleA = ((IDscProcedure)CommonTest.Procedure).UseSampleA;
                    ((IDscProcedure)test.Procedure).UseSampleB = ((IDscProcedure)CommonTest.Procedure).UseSampleB;
                    ((IDscProcedure)test.Procedure).UseSampleC = ((IDscProcedure)CommonTest.Procedure).UseSampleC;
                }
            }

            if (_dscCalibrationService.TempVerifyTests != null)
            {
                foreach (IDscTest test in _dscCalibrationService.TempVerifyTests)
                {
                    test.SampleName = CommonTest.SampleName;
                    test.Operator = CommonTest.Operator;
                    test.Project = CommonTest.Project;
                    test.Comments = CommonTest.Comments;

                    test.SelectedPanType = CommonTest.SelectedPanType;
                    test.ReferencePanNumber = CommonTest.ReferencePanNumber;

                    test.VerificationCriteriaEnthalpy = CommonTest.VerificationCriteriaEnthalpy;
                    test.VerificationCriteriaTemperature = CommonTest.VerificationCriteriaTemperature;

                    if (propertyChangedEventArgs.PropertyName == "Procedure")
                    {
                        test.Procedure.Segments.OfType<RampSegment>().First().Value =
                            CommonTest.Procedure.Segments.OfType<RampSegment>().First().Value;
                    }

                    ((IDscProcedure)test.Procedure).UseSampleA = ((IDscProcedure)CommonTest.Procedure).UseSampleA;
                    ((IDscProcedure)test.Procedure).UseSampleB = ((IDscProcedure)CommonTest.Procedure).UseSampleB;
                    ((IDscProcedure)test.Procedure).UseSampleC = ((IDscProcedure)CommonTest.Procedure).UseSampleC;
                }
            }
        }


        /// <summary>
        /// Builds the template from a preview test given DSC mode, verification criteria and queued
        /// status, then loads the instrument's temp-cal procedure for the test's limits.
        /// </summary>
        private void Initialize()
        {
            _applicationService = Resolve<IApplicationService>();

            IDscTest test = (IDscTest)TestService.CreateTest(MercuryTestStatus.Preview);
            test.TestMode = MercuryTestMode.DSC;
            test.VerificationCriteriaTemperature = 0.1f;
            test.VerificationCriteriaEnthalpy = 2f;
            test.Status = MercuryTestStatus.InQueue;

            test.FromInstrument(
                InstrumentService.GetProcedureOfType(MercuryProcedureType.TempCal_DSC, test.UpperLimit,
                    test.LowerLimit), null);
            test.TestType = MercuryProcedureType.TempCal_DSC;
            // Replaces the 2 set above, so the template starts with an enthalpy criterion of
            // -0.01.
            test.VerificationCriteriaEnthalpy = -0.01f;

            // Goes through the setter, which subscribes the handler and picks the first standard.
            CommonTest = test;

            // Gets initial values from cortex for pre-calibration checkboxes
            if (InstrumentService.Cortex is DSCMultiSampleCortexNode)
            {
                ((IDscProcedure)CommonTest.Procedure).UseSampleA =
                    ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleA;
                ((IDscProcedure)CommonTest.Procedure).UseSampleB =
                    ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleB;
                ((IDscProcedure)CommonTest.Procedure).UseSampleC =
                    ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleC;
            }

            // Its setter pushes Value into the template and the tests already listed.
            GlobalIsoSegment = new IsoThermalSegment(UnitsService, InstrumentService, 1d);

            // The global ramp is a clone, so the template's segment changes only through the
            // handler; without a ramp the previous global ramp stays.
            ISegment segment = CommonTest.Procedure.Segments.FirstOrDefault(x => x is RampSegment);
            if (segment != null)
            {
                GlobalRampSegment = (RampSegment)segment.Clone();
            }

            // Calibration signals are read from a clone of the template, so later edits to the
            // template do not change them.
            _calibrationSignals = new List<KeyValuePair<int, string>>(((ITest)test.Clone()).Procedure.Signals);

            DataGridAddCommand = new DelegateCommand<object>(OnDataGridAddCommand);
            DataGridRemoveCommand = new DelegateCommand<object>(OnDataGridRemoveCommand);

            // Resets the calibration list to one template clone, matching the default calibration
            // mode.
            _dscCalibrationService.TempCalTests = new List<ITest> { (ITest)CommonTest.Clone() };

            // A throwaway test loaded with the temp-ver procedure supplies the verification
            // signals and is not kept.
            var verifyTest = TestService.CreateNew(null);
            verifyTest.FromInstrument(
                InstrumentService.GetProcedureOfType(MercuryProcedureType.TempVer_DSC, test.UpperLimit,
                    test.LowerLimit), null);

            _verificationSignals = new List<KeyValuePair<int, string>>(verifyTest.Procedure.Signals);
        }

        /// <summary>
        /// Restores UI state from the first calibration test, or else from the first verification
        /// test; nothing happens when both lists are null or empty.
        /// </summary>
        private void LoadInTests()
        {
            if (_dscCalibrationService.TempCalTests != null && _dscCalibrationService.TempCalTests.Count != 0)
            {
                LoadPropAndCommonWithTest((IDscTest)_dscCalibrationService.TempCalTests[0]);
            }
            else if (_dscCalibrationService.TempVerifyTests != null &&
                     _dscCalibrationService.TempVerifyTests.Count != 0)
            {
                LoadPropAndCommonWithTest((IDscTest)_dscCalibrationService.TempVerifyTests[0]);
            }
        }

        /// <summary>
        /// Rebuilds the checkboxes, radios, global segments and template from a saved test without
        /// running the property setters that rewrite the lists.
        /// </summary>
        private void LoadPropAndCommonWithTest(IDscTest test)
        {
            _haltNotifications = true;

            // Backing field set directly so CheckBox2 is not pushed into every test; the getter
            // below reads this value back.
            _isothermalChecked = test.CheckBox2;

            if (IsothermChecked)
            {
                // A checked test must contain an isothermal segment, since First throws otherwise.
                IsoThermalSegment isoSeg = test.Procedure.Segments.OfType<IsoThermalSegment>().First();
                GlobalIsoSegment = (IsoThermalSegment)isoSeg.Clone();
            }

            RampSegment segment = test.Procedure.Segments.OfType<RampSegment>().First();

            GlobalRampSegment = (RampSegment)segment.Clone();

            // Calibration counts as selected only when calibration tests exist and cal-if-fail is
            // off. For example, verification tests [V] and calibration tests [C] with cal-if-fail
            // on restore as verification selected with cal-if-fails checked.
            _calibrationRadioChecked = _dscCalibrationService.TempCalTests != null && !_dscCalibrationService.TempVerifyCalIfFail
                && _dscCalibrationService.TempCalTests.Count != 0;

            _verifyAfterCalChecked = _dscCalibrationService.TempCalVerifyAfterCal;

            _verificationRadioChecked = _dscCalibrationService.TempVerifyTests != null && !_dscCalibrationService.TempCalVerifyAfterCal
                && _dscCalibrationService.TempVerifyTests.Count != 0;

            _calIfVerifyFailsChecked = _dscCalibrationService.TempVerifyCalIfFail;

            // Criteria come from the first verification test when there is one; otherwise
            // temperature resets to 0.1 and the saved enthalpy stays.
            if (_dscCalibrationService.TempVerifyTests != null && _dscCalibrationService.TempVerifyTests.Count > 0)
            {
                test.VerificationCriteriaTemperature = _dscCalibrationService.TempVerifyTests[0].VerificationCriteriaTemperature;
                test.VerificationCriteriaEnthalpy = ((IDscTest)_dscCalibrationService.TempVerifyTests[0]).VerificationCriteriaEnthalpy;
            }
            else
            {
                test.VerificationCriteriaTemperature = 0.1f;
            }

            // A clone is used so later edits do not alter the saved test; the setter disposes the
            // previous template.
            CommonTest = (IDscTest)test.Clone();

            CommonTest.UpdateTemplate = true;

            // Copying resumes before the cortex sample flags are applied below.
            _haltNotifications = false;

            // Gets initial values from cortex for pre-calibration checkboxes
            if (InstrumentService.Cortex is DSCMultiSampleCortexNode)
            {
                ((IDscProcedure)CommonTest.Procedure).UseSampleA =
                    ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleA;
                ((IDscProcedure)CommonTest.Procedure).UseSampleB =
                    ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleB;
                ((IDscProcedure)CommonTest.Procedure).UseSampleC =
                    ((DSCMultiSampleCortexNode)InstrumentService.Cortex).UseSampleC;
            }

            // The backing fields were set directly, so change notifications are raised by hand to
            // refresh the bindings.
            RaisePropertyChanged("IsothermChecked");
            RaisePropertyChanged("CalibrationRadioChecked");
            RaisePropertyChanged("VerifyAfterCalChecked");
            RaisePropertyChanged("VerificationRadioChecked");
            RaisePropertyChanged("CalIfVerifyFailsChecked");
            RaisePropertyChanged("CommonTest");
        }
    }
}
