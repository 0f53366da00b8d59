/*
 * Backs the cell-constant auto-calibration screen. It keeps one editable template test,
 * CommonTest, and copies its fields, the global ramp value and the optional isothermal value onto
 * the calibration and verification test lists held by the DSC calibration service. The radio and
 * check box properties decide which of those lists exist, building them by cloning the template or
 * the other list and swapping in the matching test type, procedure name and signal set. Initialize
 * builds the template and caches both signal sets, and must run before any setter, since they all
 * read CommonTest and the service. When the service reports stored tests loaded,
 * LoadPropAndCommonWithTest rebuilds the template and the UI flags from the first stored test,
 * with copying paused.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Enums;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;
using CalroVex.MercuryDSCCalibrationService;
using CalroVex.MercuryDSCTestService;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations
{
	internal class CellConstantAutoCalViewModel : AutoCalibrationBase<ICalibrationService>,
		ICellConstantAutoCalViewModel
	{
		/// <summary>
		/// Signal set of a VerificationDsc procedure, cached once in Initialize and stamped onto
		/// every test turned into a verification test.
		/// </summary>
		private List<KeyValuePair<int, string>> _verificationSignals = null;
		/// <summary>
		/// Signal set of the template's Calibration_Dsc procedure, stamped onto every test turned
		/// into a calibration test.
		/// </summary>
		private List<KeyValuePair<int, string>> _calibrationSignals = null;
		private readonly IDscCalibrationService _dscCalibrationService;
		/// <summary>
		/// While true, CommonTestOnPropertyChanged does nothing, so loading stored tests does not
		/// copy half-built template values over them.
		/// </summary>
		private bool _haltNotifications = false;
		private bool _calIfVerifyFailsChecked = false;
		private IDscTest _commonTest;
		private bool _isothermalChecked = false;
		private ITest _selectedItemGrid1;
		private ITest _selectedItemGrid2;
		private bool _verificationRadioChecked = false;
		private bool _verifyAfterCalChecked = false;
		private RampSegment _globalRampSegment;
		private IsoThermalSegment _globalIsoSegment;

		/// <summary>
		/// The backing field is set directly rather than through the setter, so construction does
		/// not clear the service's verify list or flags; Initialize then seeds one calibration
		/// test. The handler on the test service refreshes only the allowed limits of the global
		/// segments from its first ramp and isothermal segments, then revalidates them, leaving
		/// their values alone.
		/// </summary>
		public CellConstantAutoCalViewModel(IMercuryInstrument instrumentService, ITestService testService, CalroVex.MercuryCommonUnitsService.IUnitsService unitsService) : base(instrumentService, testService, unitsService)
		{
			_calibrationRadioChecked = true;
			_dscCalibrationService = Model as IDscCalibrationService; 
			Initialize();
			TestService.PropertyChanged += delegate (object sender, PropertyChangedEventArgs args)
			{
				if (args.PropertyName == "SegmentSource")
				{
					RampSegment globalRamp = (RampSegment)TestService.SegmentSource.FirstOrDefault(x => x.Type == SegmentType.Ramp);
					IsoThermalSegment globalIso = (IsoThermalSegment)TestService.SegmentSource.FirstOrDefault(x => x.Type == SegmentType.Isothermal);
					if (globalRamp != null && GlobalRampSegment != null)
					{
						GlobalRampSegment.MinValue = globalRamp.MinValue;
						GlobalRampSegment.MaxValue = globalRamp.MaxValue;
						GlobalRampSegment.MinValue2 = globalRamp.MinValue2;
						GlobalRampSegment.MaxValue2 = globalRamp.MaxValue2;
						GlobalRampSegment.ValidateProperties();
					}

					if (globalIso != null && GlobalIsoSegment != null)
					{
						GlobalIsoSegment.MinValue = globalIso.MinValue;
						GlobalIsoSegment.MaxValue = globalIso.MaxValue;
						GlobalIsoSegment.ValidateProperties();
					}
				}
			};

			instrumentService.Cortex.PropertyChanged += Cortex_PropertyChanged;
		}

		/// <summary>
		/// Backing field for CalibrationRadioChecked, written directly in the constructor and in
		/// LoadPropAndCommonWithTest to skip the setter's list rebuilding.
		/// </summary>
		private bool _calibrationRadioChecked;
		/// <summary>
		/// Copies a changed sample-position flag from a multi-sample instrument node into the
		/// template procedure; on other node types nothing happens.
		/// </summary>
		private void Cortex_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "UseSampleA" && _instrumentService.Cortex is  CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)
			{
				((IDscProcedure)CommonTest.Procedure).UseSampleA = ((CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)_instrumentService.Cortex).UseSampleA;
			}
			if (e.PropertyName == "UseSampleB" && _instrumentService.Cortex is CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)
			{
				((IDscProcedure)CommonTest.Procedure).UseSampleB = ((CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)_instrumentService.Cortex).UseSampleB;
			}
			if (e.PropertyName == "UseSampleC" && _instrumentService.Cortex is CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)
			{
				((IDscProcedure)CommonTest.Procedure).UseSampleC = ((CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)_instrumentService.Cortex).UseSampleC;
			}
		}


		/// <summary>
		/// Also runs again when the service raises "ReInitialize". The template is a test created
		/// with DSCVerification status but switched to Setup and Calibration_Dsc type, with
		/// verification defaults of 0.1 for temperature and 2 for enthalpy. Assigning CommonTest
		/// disposes any previous template.
		/// </summary>
		private void Initialize()
		{
			var verificationTest = (IDscTest)TestService.CreateTest(MercuryTestStatus.DSCVerification);
			verificationTest.TestMode = MercuryTestMode.QuickTest;
			verificationTest.VerificationCriteriaTemperature = 0.1f;
			verificationTest.VerificationCriteriaEnthalpy = 2f;
			verificationTest.Status = MercuryTestStatus.Setup;
			verificationTest.FromInstrument(InstrumentService.GetProcedureOfType(MercuryProcedureType.Calibration_Dsc,
				verificationTest.UpperLimit, verificationTest.LowerLimit), null);
			verificationTest.TestType = MercuryProcedureType.Calibration_Dsc;
			CommonTest = verificationTest;
			// Sample-position flags start out matching the instrument node, and
			// Cortex_PropertyChanged keeps them in step afterwards.
			if (_instrumentService.Cortex is CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)
			{
				((IDscProcedure)CommonTest.Procedure).UseSampleA = ((CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode) _instrumentService.Cortex).UseSampleA;
				((IDscProcedure)CommonTest.Procedure).UseSampleB = ((CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)_instrumentService.Cortex).UseSampleB;
				((IDscProcedure)CommonTest.Procedure).UseSampleC = ((CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)_instrumentService.Cortex).UseSampleC;
			}


			// The isothermal segment is always new, and its setter at once pushes its value into
			// the template's first isothermal segment.
			GlobalIsoSegment = new IsoThermalSegment(UnitsService, InstrumentService, 1d);
			// The ramp is cloned so edits reach the tests only through
			// GlobalRampSegmentOnPropertyChanged; with no ramp segment the previous
			// GlobalRampSegment is kept.
			var globalRamp = CommonTest.Procedure.Segments.FirstOrDefault(x => x is RampSegment);
			if (globalRamp != null)
			{
				GlobalRampSegment = (RampSegment) globalRamp.Clone();
			}
			
			_calibrationSignals = new List<KeyValuePair<int, string>>(((CalroVex.MercuryCommonTestService.ITest)CommonTest.Clone()).Procedure.Signals);
			DataGridAddCommand  = new DelegateCommand<object>(OnDataGridAddCommand);
			DataGridRemoveCommand =  new DelegateCommand<object>(OnDataGridRemoveCommand);
			// The service starts with exactly one calibration test, a copy of the template.
			_dscCalibrationService.CellConstantCalTests = new List<ITest>(){(ITest)CommonTest.Clone() };


			// A throwaway test built from the VerificationDsc procedure exists only to read that
			// procedure's signal list.
			var verificationTest2 = TestService.CreateNew(null);
			verificationTest2.FromInstrument(InstrumentService.GetProcedureOfType(MercuryProcedureType.VerificationDsc,
				verificationTest.UpperLimit, verificationTest.LowerLimit), null);
			_verificationSignals = new List<KeyValuePair<int, string>>(verificationTest2.Procedure.Signals);
		}

		public ITest SelectedItemGrid1
		{
			get => _selectedItemGrid1;
			set
			{
				_selectedItemGrid1 = value;
				RaisePropertyChanged("SelectedItemGrid1");
			}
		}

		public ITest SelectedItemGrid2
		{
			get => _selectedItemGrid2;
			set
			{
				_selectedItemGrid2 = value;
				RaisePropertyChanged("SelectedItemGrid2");
			}
		}

		/// <summary>
		/// Replacing the template unhooks and disposes the old one. The new one gets the first
		/// entry of its StandardList before the handler is attached, so that choice is not copied
		/// to the lists; StandardList must not be empty.
		/// </summary>
		public IDscTest CommonTest
		{
			get => _commonTest;
			set
			{
				if (_commonTest != null)
				{
					_commonTest.PropertyChanged -= CommonTestOnPropertyChanged;
					_commonTest.Dispose();
				}

				_commonTest = value;
				if (_commonTest != null)
				{
					CommonTest.Standard = CommonTest.StandardList[0];
					_commonTest.PropertyChanged += CommonTestOnPropertyChanged;
				}

				RaisePropertyChanged("CommonTest");
			}
		}

		public ICommand DataGridAddCommand { get; set; }

		public ICommand DataGridRemoveCommand { get; set; }

		/// <summary>
		/// Turning calibration mode on keeps an existing calibration list, or builds one from the
		/// template when it is null or empty, then drops the verify list and clears both follow-up
		/// options. Turning it off only records the mode in the service.
		/// </summary>
		public bool CalibrationRadioChecked
		{
			get => _calibrationRadioChecked;
			set
			{
				if (_calibrationRadioChecked == value)
				{
					return;
				}

				_calibrationRadioChecked = value;
				RaisePropertyChanged("CalibrationRadioChecked");

				if (Model is IDscCalibrationService calibrationService)
				{
					calibrationService.CellConstantCalCalibrationMode = value;
				}

				// Example: with CellConstantCalTests empty, setting true yields one template copy
				// typed Calibration_Dsc with calibration signals, and CellConstantVerifyTests
				// becomes null.
				if (value)
				{
					if (_dscCalibrationService.CellConstantCalTests == null ||
					    _dscCalibrationService.CellConstantCalTests.Count == 0)
					{
						var newCalTests = new List<ITest>() {(ITest) CommonTest.Clone()};
						newCalTests[0].TestTypeField(MercuryProcedureType.Calibration_Dsc);
						newCalTests[0].ProcedureName =
							TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType
								.Calibration_Dsc);
						newCalTests[0].Standard = CommonTest.StandardList[0];
						newCalTests[0].Procedure.Signals = _calibrationSignals.ToArray();
						_dscCalibrationService.CellConstantCalTests = newCalTests;
					}

					_dscCalibrationService.CellConstantVerifyTests = null;
					_calIfVerifyFailsChecked = false;
					_dscCalibrationService.CellConstVerifyCalIfFail = false;
					RaisePropertyChanged("CalIfVerifyFailsChecked");
					_dscCalibrationService.CellConstCalVerifyAfterCal = false;
				}
			}
		}

		/// <summary>
		/// Turning verification mode on always rebuilds the verify list as one fresh template copy,
		/// discarding earlier verify rows, and sets the calibration list to null. Turning it off
		/// changes nothing in the service.
		/// </summary>
		public bool VerificationRadioChecked
		{
			get => _verificationRadioChecked;
			set
			{
				if (_verificationRadioChecked == value)
				{
					return;
				}

				_verificationRadioChecked = value;
				RaisePropertyChanged("VerificationRadioChecked");
				if (value)
				{
					_dscCalibrationService.CellConstantVerifyTests = new List<ITest> {(ITest) CommonTest.Clone() };
					_dscCalibrationService.CellConstantVerifyTests[0].TestTypeField(MercuryProcedureType.VerificationDsc);
					_dscCalibrationService.CellConstantVerifyTests[0].ProcedureName =
						TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType.VerificationDsc);
					_dscCalibrationService.CellConstantVerifyTests[0].Standard = CommonTest.StandardList[0];
					_dscCalibrationService.CellConstantVerifyTests[0].Procedure.Signals =
						_verificationSignals.ToArray();
					_dscCalibrationService.CellConstantCalTests = null;
					_verifyAfterCalChecked = false;
					RaisePropertyChanged("VerifyAfterCalChecked");
					_dscCalibrationService.CellConstCalVerifyAfterCal = false;
				}
			}
		}

		/// <summary>
		/// When checked in calibration mode, the verify list becomes one clone per calibration
		/// test, retyped to VerificationDsc with verification signals; for three calibration rows
		/// there are three verify rows in the same order. Unchecking sets the verify list to null.
		/// </summary>
		public bool VerifyAfterCalChecked
		{
			get => _verifyAfterCalChecked;
			set
			{
				_verifyAfterCalChecked = value;
				if (_verifyAfterCalChecked)
				{
					if (_dscCalibrationService.CellConstantCalTests != null && CalibrationRadioChecked)
					{
						_dscCalibrationService.CellConstantVerifyTests = new List<ITest>();

						for (var i = 0; i < _dscCalibrationService.CellConstantCalTests.Count; i++)
						{
							_dscCalibrationService.CellConstantVerifyTests.Add(
								(ITest) _dscCalibrationService.CellConstantCalTests[i].Clone());
							_dscCalibrationService.CellConstantVerifyTests[i]
								.TestTypeField(MercuryProcedureType.VerificationDsc);
							_dscCalibrationService.CellConstantVerifyTests[i].ProcedureName =
								TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType.VerificationDsc);
							_dscCalibrationService.CellConstantVerifyTests[i].Procedure.Signals =
								_verificationSignals.ToArray();
						}
					}
				}
				else
				{
					_dscCalibrationService.CellConstantVerifyTests = null;
				}


				_dscCalibrationService.CellConstCalVerifyAfterCal = value;
				RaisePropertyChanged("VerifyAfterCalChecked");
			}
		}

		/// <summary>
		/// Mirror of VerifyAfterCalChecked for verification mode: each verify test is cloned into a
		/// calibration test with calibration type, name and signals. Unchecking sets the
		/// calibration list to null whatever the mode.
		/// </summary>
		public bool CalIfVerifyFailsChecked
		{
			get => _calIfVerifyFailsChecked;
			set
			{
				_calIfVerifyFailsChecked = value;
				_dscCalibrationService.CellConstVerifyCalIfFail = value;

				if (_calIfVerifyFailsChecked)
				{
					if (VerificationRadioChecked)
					{
						_dscCalibrationService.CellConstantCalTests = new List<ITest>();
						for (var i = 0; i < _dscCalibrationService.CellConstantVerifyTests.Count; i++)
						{
							_dscCalibrationService.CellConstantCalTests.Add(
								(ITest) _dscCalibrationService.CellConstantVerifyTests[i].Clone());
							_dscCalibrationService.CellConstantCalTests[i]
								.TestTypeField(MercuryProcedureType.Calibration_Dsc);
							_dscCalibrationService.CellConstantCalTests[i].ProcedureName =
								TestService.TriosPluginDelegate.GetTestTypeName(MercuryProcedureType
									.Calibration_Dsc);
							_dscCalibrationService.CellConstantCalTests[i].Procedure.Signals =
								_calibrationSignals.ToArray();
						}
					}
				}
				else
				{
					_dscCalibrationService.CellConstantCalTests = null;
				}

				RaisePropertyChanged("CalIfVerifyFailsChecked");
			}
		}

		/// <summary>
		/// Stores the flag on the template and on every test in both lists through CheckBox2; the
		/// isothermal push in GlobalIsoSegmentOnPropertyChanged only reaches tests whose CheckBox2
		/// is set.
		/// </summary>
		public bool IsothermChecked
		{
			get => _isothermalChecked;
			set
			{
				_isothermalChecked = value;
				RaisePropertyChanged("IsothermChecked");
				CommonTest.CheckBox2 = value;
				if (_dscCalibrationService.CellConstantCalTests != null)
				{
					foreach (var test in _dscCalibrationService.CellConstantCalTests)
					{
						test.CheckBox2 = value;
					}
				}

				if (_dscCalibrationService.CellConstantVerifyTests != null)
				{
					foreach (var test in _dscCalibrationService.CellConstantVerifyTests)
					{
						test.CheckBox2 = value;
					}
				}

				if (value)
				{
					GlobalIsoSegmentOnPropertyChanged(null, null);
				}
			}
		}

		/// <summary>
		/// The new segment must not be null, since it is subscribed unconditionally; the handler is
		/// then called with null arguments to push its value into all tests at once.
		/// </summary>
		public RampSegment GlobalRampSegment
		{
			get => _globalRampSegment;
			set
			{
				if (_globalRampSegment != null)
				{
					_globalRampSegment.PropertyChanged -= GlobalRampSegmentOnPropertyChanged;
				}

				_globalRampSegment = value;
				_globalRampSegment.PropertyChanged += GlobalRampSegmentOnPropertyChanged;
				GlobalRampSegmentOnPropertyChanged(null, null);
				RaisePropertyChanged("GlobalRampSegment");
			}
		}

		/// <summary>
		/// Same pattern as GlobalRampSegment: a non-null value is required, and its value is pushed
		/// at once.
		/// </summary>
		public IsoThermalSegment GlobalIsoSegment
		{
			get => _globalIsoSegment;
			set
			{
				if (_globalIsoSegment != null)
				{
					_globalIsoSegment.PropertyChanged -= GlobalIsoSegmentOnPropertyChanged;
				}

				_globalIsoSegment = value;
				_globalIsoSegment.PropertyChanged += GlobalIsoSegmentOnPropertyChanged;
				GlobalIsoSegmentOnPropertyChanged(null, null);
				RaisePropertyChanged("GlobalIsoSegment");
			}
		}

		/// <summary>
		/// Null arguments mean a forced push; otherwise only a "Value" change is acted on. The
		/// template always receives the value if it has an isothermal segment, while listed tests
		/// receive it only when CheckBox2 is set, and only into their first isothermal segment.
		/// </summary>
		private void GlobalIsoSegmentOnPropertyChanged(object sender,
			PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs != null && propertyChangedEventArgs.PropertyName != "Value") return;

			if (CommonTest.Procedure.Segments.OfType<IsoThermalSegment>()
				.Any())
			{
				CommonTest.Procedure.Segments.OfType<IsoThermalSegment>().First().Value = GlobalIsoSegment.Value;
			}

			if (_dscCalibrationService.CellConstantCalTests != null)
			{
				foreach (var test in _dscCalibrationService.CellConstantCalTests.Where(test => test.CheckBox2)
					.Where(test => test.Procedure.Segments.OfType<IsoThermalSegment>().Any()))
				{
					test.Procedure.Segments.OfType<IsoThermalSegment>().First().Value = GlobalIsoSegment.Value;
				}
			}

			if (_dscCalibrationService.CellConstantVerifyTests == null) return;
			foreach (var test in _dscCalibrationService.CellConstantVerifyTests.Where(test => test.CheckBox2)
				.Where(test => test.Procedure.Segments.OfType<IsoThermalSegment>().Any()))
			{
				test.Procedure.Segments.OfType<IsoThermalSegment>().First().Value = GlobalIsoSegment.Value;
			}
		}

		/// <summary>
		/// Every test, template included, must hold a RampSegment, because First throws otherwise.
		/// After each listed test receives the ramp value, its RecalculateTemplateParams command
		/// runs so values derived from the ramp follow it.
		/// </summary>
		private void GlobalRampSegmentOnPropertyChanged(object sender,
			PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs != null && propertyChangedEventArgs.PropertyName != "Value") return;

			CommonTest.Procedure.Segments.OfType<RampSegment>().First().Value = GlobalRampSegment.Value;
			if (_dscCalibrationService.CellConstantCalTests != null)
			{
				foreach (var test in _dscCalibrationService.CellConstantCalTests)
				{
					test.Procedure.Segments.OfType<RampSegment>().First().Value = GlobalRampSegment.Value;
					test.RecalculateTemplateParams.Execute(null);
				}
			}

			if (_dscCalibrationService.CellConstantVerifyTests == null) return;
			foreach (var test in _dscCalibrationService.CellConstantVerifyTests)
			{
				test.Procedure.Segments.OfType<RampSegment>().First().Value = GlobalRampSegment.Value;
				test.RecalculateTemplateParams.Execute(null);
			}
		}

		/// <summary>
		/// The argument names the grid: the two calibration grid names target the calibration list
		/// and SelectedItemGrid1, any other string the verify list and SelectedItemGrid2. The new
		/// row is a clone of the selected row or of the last row. Example: rows A, B with nothing
		/// selected give A, B, copy of B; with A selected, A, B, copy of A.
		/// </summary>
		private void OnDataGridAddCommand(object arg)
		{
			if (!(arg is string)) return;
			List<ITest> tests;
			ITest tempTest;
			if ((string) arg == "CalibrationRadioDataGrid" || (string) arg == "CalibrationCheckBoxDataGrid")
			{
				tests = _dscCalibrationService.CellConstantCalTests;
				tempTest = SelectedItemGrid1;
			}
			else
			{
				tests = _dscCalibrationService.CellConstantVerifyTests;
				tempTest = SelectedItemGrid2;
			}

			var testList = new List<ITest>();
			// For an empty list the template copy serves only as the source to clone, so the
			// result is a single row, a copy of that template copy.
			if (tests.Count == 0)
			{
				tests = new List<ITest>() {(ITest) CommonTest.Clone()};
			}
			else
			{
				testList = new List<ITest>(tests);
			}

			// The service always receives a new list instance rather than the existing list
			// changed in place.
			testList.Add(tempTest != null ? (ITest) tempTest.Clone() : (ITest) tests.Last().Clone());
			if ((string) arg == "CalibrationRadioDataGrid" || (string) arg == "CalibrationCheckBoxDataGrid")
			{
				_dscCalibrationService.CellConstantCalTests = testList;
			}
			else
			{
				_dscCalibrationService.CellConstantVerifyTests = testList;
			}
		}

		/// <summary>
		/// Removes the selected row, or the last one when nothing is selected. Example: rows A, B,
		/// C with B selected give A, C; with nothing selected, A, B. An empty list stays empty, and
		/// a selected row not in the list leaves the copy unchanged.
		/// </summary>
		private void OnDataGridRemoveCommand(object arg)
		{
			if (!(arg is string)) return;
			List<ITest> tests;
			ITest tempTest;
			if ((string) arg == "CalibrationRadioDataGrid" || (string) arg == "CalibrationCheckBoxDataGrid")
			{
				tests = _dscCalibrationService.CellConstantCalTests;
				tempTest = SelectedItemGrid1;
			}
			else
			{
				tests = _dscCalibrationService.CellConstantVerifyTests;
				tempTest = SelectedItemGrid2;
			}

			var testList = new List<ITest>(tests);
			if (testList.Count != 0)
			{
				testList.Remove(tempTest ?? tests.Last());
			}

			if ((string) arg == "CalibrationRadioDataGrid" || (string) arg == "CalibrationCheckBoxDataGrid")
			{
				_dscCalibrationService.CellConstantCalTests = testList;
			}
			else
			{
				_dscCalibrationService.CellConstantVerifyTests = testList;
			}
		}

		/// <summary>
		/// The base handling runs first, then the service's "LastUsedLoaded" reloads the screen
		/// from stored tests and "ReInitialize" rebuilds the template.
		/// </summary>
		protected override void Model_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.Model_OnPropertyChanged(sender, e);
			switch (e.PropertyName)
			{
				case "LastUsedLoaded":
					LoadInTests();
					break;
				case "ReInitialize":
					Initialize();
					break;
			}
		}

		/// <summary>
		/// Any template property change copies sample details, pan choice and verification criteria
		/// onto every test in both lists, each of which must be an IDscTest. Reference pan masses
		/// go only to calibration tests, and only without an enabled autosampler. The ramp value is
		/// copied only when the change is "Procedure".
		/// </summary>
		private void CommonTestOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (_haltNotifications) return;
			if (_dscCalibrationService.CellConstantCalTests != null)
			{
				foreach (IDscTest test in _dscCalibrationService.CellConstantCalTests)
				{
					test.SampleName = CommonTest.SampleName;
					test.Operator = CommonTest.Operator;
					test.Project = CommonTest.Project;
					test.Comments = CommonTest.Comments;
					test.SelectedPanType = CommonTest.SelectedPanType;
					test.ReferencePanNumber = CommonTest.ReferencePanNumber;
					if (!InstrumentService.AutoSampler.IsEnabled && CommonTest.ReferencePan != null)
					{
						test.ReferencePan.SampleMass = CommonTest.ReferencePan.SampleMass;
						test.ReferencePan.PanMass = CommonTest.ReferencePan.PanMass;
					}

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

			if (_dscCalibrationService.CellConstantVerifyTests != null)
			{
				foreach (IDscTest test in _dscCalibrationService.CellConstantVerifyTests)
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
		/// The first calibration test wins; the first verify test is used only when the calibration
		/// list is null or empty, and with both empty nothing is loaded.
		/// </summary>
		private void LoadInTests()
		{
			if (_dscCalibrationService.CellConstantCalTests != null &&
			    _dscCalibrationService.CellConstantCalTests.Count != 0)
			{
				LoadPropAndCommonWithTest((IDscTest) _dscCalibrationService.CellConstantCalTests[0]);
			}
			else if (_dscCalibrationService.CellConstantVerifyTests != null &&
			         _dscCalibrationService.CellConstantVerifyTests.Count != 0)
			{
				LoadPropAndCommonWithTest((IDscTest) _dscCalibrationService.CellConstantVerifyTests[0]);
			}
		}

		/// <summary>
		/// Writes backing fields directly so the setters do not rebuild or null the service's
		/// lists, and pauses template-to-list copying until the new template is in place.
		/// Calibration mode counts as on only when calibration tests exist and
		/// calibrate-if-verify-fails is off. Example: verify list V, calibration list C,
		/// calibrate-if-fails on, verify-after-calibration off gives verification mode and the
		/// calibrate-if-fails box checked, not calibration mode.
		/// </summary>
		private void LoadPropAndCommonWithTest(IDscTest test)
		{
			_haltNotifications = true;

			_isothermalChecked = test.CheckBox2;

			// Reads the field just set, so the isothermal segment is restored only for a test
			// stored with CheckBox2 on; that test must then contain an isothermal segment.
			if (IsothermChecked)
			{
				var iso = test.Procedure.Segments.OfType<IsoThermalSegment>().First();
				GlobalIsoSegment = (IsoThermalSegment) iso.Clone();
			}

			var ramp = test.Procedure.Segments.OfType<RampSegment>().First();
			GlobalRampSegment = (RampSegment) ramp.Clone();

			_calibrationRadioChecked = _dscCalibrationService.CellConstantCalTests != null &&
			                           !_dscCalibrationService.CellConstVerifyCalIfFail &&
			                           _dscCalibrationService.CellConstantCalTests.Count != 0;
			_verifyAfterCalChecked = _dscCalibrationService.CellConstCalVerifyAfterCal;
			_verificationRadioChecked = _dscCalibrationService.CellConstantVerifyTests != null &&
			                            !_dscCalibrationService.CellConstCalVerifyAfterCal &&
			                            _dscCalibrationService.CellConstantVerifyTests.Count != 0;


			_calIfVerifyFailsChecked = _dscCalibrationService.CellConstVerifyCalIfFail;
			// The criteria are written onto the stored test before it is cloned, taking them from
			// the first verify test or else the defaults 0.1 and 2.
			if (_dscCalibrationService.CellConstantVerifyTests != null &&
			    _dscCalibrationService.CellConstantVerifyTests.Count > 0)
			{
				test.VerificationCriteriaTemperature =
					_dscCalibrationService.CellConstantVerifyTests[0].VerificationCriteriaTemperature;
				test.VerificationCriteriaEnthalpy =
					((IDscTest) _dscCalibrationService.CellConstantVerifyTests[0]).VerificationCriteriaEnthalpy;
			}
			else
			{
				test.VerificationCriteriaTemperature = 0.1f;
				test.VerificationCriteriaEnthalpy = 2f;
			}

			// The template is a clone, so later edits reach stored tests only through
			// CommonTestOnPropertyChanged.
			CommonTest = (IDscTest) test.Clone();
			CommonTest.UpdateTemplate = true;
			_haltNotifications = false;
			// Instrument sample flags override the loaded ones, and this happens after copying
			// resumes.
			if (_instrumentService.Cortex is CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)
			{
				((IDscProcedure)CommonTest.Procedure).UseSampleA = ((CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)_instrumentService.Cortex).UseSampleA;
				((IDscProcedure)CommonTest.Procedure).UseSampleB = ((CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)_instrumentService.Cortex).UseSampleB;
				((IDscProcedure)CommonTest.Procedure).UseSampleC = ((CalroVex.InstrumentMercuryDsc.Nodes.DSCMultiSampleCortexNode)_instrumentService.Cortex).UseSampleC;
			}
			// Raised together because the fields above were written without their setters, so
			// bound controls re-read every value.
			RaisePropertyChanged("IsothermValue");
			RaisePropertyChanged("RampRate");
			RaisePropertyChanged("PreMeltChecked");
			RaisePropertyChanged("IsothermChecked");
			RaisePropertyChanged("CalibrationRadioChecked");
			RaisePropertyChanged("VerifyAfterCalChecked");
			RaisePropertyChanged("VerificationRadioChecked");
			RaisePropertyChanged("CalIfVerifyFailsChecked");
			RaisePropertyChanged("CommonTest");
		}
	}
}
