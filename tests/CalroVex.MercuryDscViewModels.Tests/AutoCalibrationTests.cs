/*
 * Tests the auto-calibration tab and the page view models a ModuleHost container resolves,
 * checking what each page builds on the shared calibration service: which tests it creates, how
 * radio buttons and check boxes rebuild the service's test lists, and how heat flow type,
 * connection state and cortex sample flags reach the pages. Each test builds its own ModuleHost,
 * so no state carries from one test to another. Within a test, setting the service's ReInitialize
 * or LastUsedLoaded flag is what makes already resolved pages react. The private Page class hides
 * whether the cell constant or the temperature page is under test, so each J31_J32 theory runs the
 * same steps against both. Small helpers pick a procedure's first segment of a given type, read
 * its three sample flags, and answer a folder browser dialog from a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryDSCCalibrationService;
using CalroVex.MercuryDSCTestService;
using CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations;
using CalroVex.ThermalResources.Properties;
using Unity;
using Xunit;

namespace CalroVex.MercuryDscViewModels.Tests
{
    public class AutoCalibrationTests
    {
        [Fact]
        public void J23_DefaultAndSelectFilePathSetTheFileDirectory()
        {
            var host = new ModuleHost();
            var tab = host.Resolve<IAutoCalibrationTabViewModel>();

            // The default command must set the file directory to the application service's default
            // save path; the next steps then check the folder browser against that starting value.
            tab.DefaultCommand.Execute(null);
            Assert.Equal(host.ApplicationService.DefaultSavePath, host.Calibration.FileDirectory);

            // Cancel must leave the directory at the default save path. Only OK, with the Personal
            // node that AnswerFolderBrowser selects, replaces it with the Personal special folder.
            AnswerFolderBrowser("Cancel", () => tab.SelectFilePath.Execute(null));
            Assert.Equal(host.ApplicationService.DefaultSavePath, host.Calibration.FileDirectory);

            AnswerFolderBrowser("OK", () => tab.SelectFilePath.Execute(null));
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), host.Calibration.FileDirectory);
        }

        /// <summary>
        /// Each row gives whether the instrument is multi-sample, whether it is connected, its heat
        /// flow type, and the view expected in the TZero region. A single-sample DSC gets
        /// T1AutoCalView, a multi-sample DSC gets MultiTzeroAutoCalView, and the T4P single cell
        /// gets TzeroAutoCalView whether or not it starts connected.
        /// </summary>
        [Theory]
        [InlineData(false, true, MercuryHeatFlowType.DSC, "T1AutoCalView")]
        [InlineData(false, true, MercuryHeatFlowType.DscT4PCellSingle, "TzeroAutoCalView")]
        [InlineData(true, true, MercuryHeatFlowType.DSC, "MultiTzeroAutoCalView")]
        [InlineData(false, false, MercuryHeatFlowType.DscT4PCellSingle, "TzeroAutoCalView")]
        public void J23_ViewLoadedNavigatesTheEightRegionsOnceWhenConnected(bool multiSample, bool connected,
            MercuryHeatFlowType heatFlowType, string tzeroView)
        {
            var host = new ModuleHost(multiSample, connected, heatFlowType);
            var tab = host.Resolve<IAutoCalibrationTabViewModel>();
            var expected = new Dictionary<string, string>
            {
                ["CellConditioningRegion"] = "CellConditioningAutoCalView",
                ["BaselineConditioningRegion"] = "BaselineConditioningAutoCalView",
                ["CellConstantRegion"] = "CellConstantAutoCalView",
                ["TemperatureRegion"] = "TempAutoCalView",
                ["DirectCpRegion"] = "DirectHeatCpAutoCalView",
                ["MdscCpRegion"] = "MdscHeatCpAutoCalView",
                ["TZeroRegion"] = tzeroView,
                ["StabilizationRegion"] = "StabilizationView",
            };

            // While disconnected, ViewLoaded must navigate nothing. Once connected, it fills all
            // eight regions.
            tab.ViewLoaded.Execute(null);
            Assert.Equal(connected ? expected : new Dictionary<string, string>(), host.Regions.Views);

            host.Instrument.IsConnected = true;
            tab.ViewLoaded.Execute(null);
            Assert.Equal(expected, host.Regions.Views);
            // After the record is cleared, another ViewLoaded must add nothing, so the regions are
            // navigated only once however often the view loads.
            host.Regions.Views.Clear();
            tab.ViewLoaded.Execute(null);
            Assert.Empty(host.Regions.Views);
        }

        /// <summary>
        /// Switching from the T4P single cell to DSC must leave T4P mode off and set filter 2.
        /// Switching from DSC to DSCSC or DSCS4Plus must turn T4P mode on, with filter 2 or 4
        /// respectively.
        /// </summary>
        [Theory]
        [InlineData(MercuryHeatFlowType.DscT4PCellSingle, MercuryHeatFlowType.DSC, 2, false)]
        [InlineData(MercuryHeatFlowType.DSC, MercuryHeatFlowType.DSCSC, 2, true)]
        [InlineData(MercuryHeatFlowType.DSC, MercuryHeatFlowType.DSCS4Plus, 4, true)]
        public void J23_HeatFlowTypeChangeSetsFilterT4PModeAndLabel(MercuryHeatFlowType from, MercuryHeatFlowType to,
            int filter, bool t4PMode)
        {
            var host = new ModuleHost(connected: false, heatFlowType: from);
            var tab = host.Resolve<IAutoCalibrationTabViewModel>();
            // The starting mode is the opposite of the expected end mode: a host created as
            // DscT4PCellSingle starts in T4P mode, and one created as DSC starts outside it.
            Assert.Equal(!t4PMode, host.Calibration.InT4PMode);
            // Zeroing the filter first shows that the heat flow change, not the initial setup,
            // writes the expected filter value.
            host.Calibration.SensitivityFilterSetting = 0;

            try
            {
                ((DSCCortexNode)host.Instrument.DscCortex).HeatFlowType = to;
            }
            catch (NotImplementedException)
            {
                // Mono's WindowsBase does not implement Dispatcher.BeginInvoke(Delegate, params object[]), so the handler stops there.
            }

            // The filter, mode and label are expected to be set even when the catch above has
            // swallowed an exception from the change handler. The label is T1Baseline only for
            // plain DSC and Tzero for every other type.
            Assert.Equal(filter, host.Calibration.SensitivityFilterSetting);
            Assert.Equal(t4PMode, host.Calibration.InT4PMode);
            Assert.Equal(to == MercuryHeatFlowType.DSC ? Resources.T1Baseline : Resources.Tzero, tab.TzeroLabel);
        }

        [Theory]
        [InlineData(MercuryHeatFlowType.DSC, false, true)]
        [InlineData(MercuryHeatFlowType.DscT4PCellSingle, true, false)]
        public void J23_LastUsedLoadedUnchecksWhatTheHeatFlowTypeCannotRun(MercuryHeatFlowType heatFlowType,
            bool tzeroAndCpKept, bool t1Kept)
        {
            var host = new ModuleHost(connected: false, heatFlowType: heatFlowType);
            host.Resolve<IAutoCalibrationTabViewModel>();
            var service = host.Calibration;
            // All four boxes start checked, so each box that ends unchecked was cleared by the
            // load.
            service.TzeroChecked = service.RevCpChecked = service.DirectCpChecked = service.T1Checked = true;

            // On plain DSC, loading last-used settings must uncheck Tzero, reversing Cp and direct
            // Cp and keep T1. On the T4P cell it must do the reverse, unchecking only T1.
            service.LastUsedLoaded = true;

            Assert.Equal((tzeroAndCpKept, tzeroAndCpKept, tzeroAndCpKept, t1Kept),
                (service.TzeroChecked, service.RevCpChecked, service.DirectCpChecked, service.T1Checked));
        }

        [Fact]
        public void J24_CellConditioningOffersThePanTypesAndTheTestsPanType()
        {
            var host = new ModuleHost();
            var page = host.Resolve<ICellConditioningAutoCalViewModel>();
            var pans = host.Instrument.PanTypesList;
            // The page must expose the instrument's own pan list instance, not a copy, and start
            // on the NoneObject pan.
            Assert.Same(pans, page.PanTypeList);
            Assert.Equal(MercuryPanTypesEnum.NoneObject, page.SelectedPanType.PanType);

            ((CellConditioningAutoCalViewModel)page).SelectedPanType = pans[3];

            Assert.Same(pans[3], host.Calibration.CellConditioningTest.SelectedPanType);
            Assert.Same(pans[3], page.SelectedPanType);
        }

        /// <summary>
        /// Each row gives the view model to resolve, the name of the service property that holds
        /// its test, and the expected procedure type, status, mode and segment count. The last
        /// column says whether UseSampleB follows the cortex.
        /// </summary>
        [Theory]
        [InlineData(typeof(ICellConditioningAutoCalViewModel), nameof(IDscCalibrationService.CellConditioningTest),
            MercuryProcedureType.CellConditioning, MercuryTestStatus.AutoCalibrationOnly, MercuryTestMode.Heat, 2, false)]
        [InlineData(typeof(IBaselineConditioningAutoCalViewModel), nameof(IDscCalibrationService.BaselineTest),
            MercuryProcedureType.BaselineConditioning, MercuryTestStatus.AutoCalibrationOnly, MercuryTestMode.Heat, 1, false)]
        [InlineData(typeof(IDirectHeatCpAutoCalViewModel), nameof(IDscCalibrationService.DirectCpTest),
            MercuryProcedureType.DirectCp, MercuryTestStatus.Ready, MercuryTestMode.Heat, 0, true)]
        [InlineData(typeof(IMdscHeatCpAutoCalViewModel), nameof(IDscCalibrationService.RevCpTest),
            MercuryProcedureType.RevCp, MercuryTestStatus.Ready, MercuryTestMode.Heat, 0, true)]
        [InlineData(typeof(IStabilizationViewModel), nameof(IDscCalibrationService.MfgStabilizationTest),
            MercuryProcedureType.DscStabilization, MercuryTestStatus.Ready, MercuryTestMode.Tgaesc, 0, false)]
        public void J24_J25_J28_J29_J30_CreateTheirTestAndReInitializeOnlyAMissingOne(Type viewModel, string slot,
            MercuryProcedureType type, MercuryTestStatus status, MercuryTestMode mode, int segments, bool followsCortex)
        {
            var host = new ModuleHost(multiSample: true);
            ((DSCMultiSampleCortexNode)host.Instrument.Cortex).UseSampleB = false;
            // The property is looked up by the name in the data row, so one test body can read and
            // clear each page's test slot by reflection.
            var property = typeof(IDscCalibrationService).GetProperty(slot);

            // Resolving the view model is what puts its test on the service.
            host.Container.Resolve(viewModel);

            var test = (IDscTest)property.GetValue(host.Calibration);
            Assert.Equal((type, status, mode), (test.TestType, test.Status, test.TestMode));
            Assert.Equal(segments, test.Procedure.Segments.Count);
            Assert.Equal(!followsCortex, ((IDscProcedure)test.Procedure).UseSampleB);

            // ReInitialize must keep an existing test instance. Only after the slot is set to null
            // does ReInitialize create a new test, of the same procedure type.
            host.Calibration.ReInitialize = true;
            Assert.Same(test, property.GetValue(host.Calibration));

            property.SetValue(host.Calibration, null);
            host.Calibration.ReInitialize = true;
            Assert.Equal(type, ((IDscTest)property.GetValue(host.Calibration)).TestType);
        }

        [Fact]
        public void J25_BaselineConditioningTestHasTheInstrumentsNonePan()
        {
            var host = new ModuleHost();
            host.Resolve<IBaselineConditioningAutoCalViewModel>();

            // The baseline test must hold entry 0 of the instrument's pan list itself, checked by
            // reference.
            Assert.Same(host.Instrument.PanTypesList[0], host.Calibration.BaselineTest.SelectedPanType);
        }

        [Fact]
        public void J26_TzeroCreatesTwoTzeroTestsAndTheMfgBaselineTestOnEveryReInitialize()
        {
            var host = new ModuleHost(multiSample: true);
            ((DSCMultiSampleCortexNode)host.Instrument.Cortex).UseSampleC = false;
            var page = (TzeroAutoCalViewModel)host.Resolve<ITzeroAutoCalViewModel>();

            var tests = host.Calibration.TzeroTests;
            Assert.Equal(2, tests.Count);
            // The two Tzero tests must be separate objects, so editing one cannot change the
            // other.
            Assert.NotSame(tests[0], tests[1]);
            Assert.All(tests.Cast<IDscTest>(), test =>
            {
                Assert.Equal((MercuryProcedureType.DSCTzero, MercuryTestStatus.AutoCalCal, MercuryTestMode.Import, true),
                    (test.TestType, test.Status, test.TestMode, test.UpdateTemplate));
                Assert.Equal(2, test.Procedure.Segments.Count);
                Assert.Equal((true, true, false), Flags(test));
            });
            var mfg = host.Calibration.MfgBaselineTest;
            Assert.Equal((MercuryProcedureType.DSCMetal, MercuryTestStatus.AutoCalCal, MercuryTestMode.Manufacturing, true),
                (mfg.TestType, mfg.Status, mfg.TestMode, mfg.UpdateTemplate));
            Assert.Equal(MercuryPanTypesEnum.AluminumOpen, mfg.ReferencePan.PanType);
            Assert.Equal((true, true, false), Flags(mfg));

            // The reference table command must request exactly one option from the application
            // service, OptionsAutoSampler.
            page.EditReferenceTableCommand.Execute(null);
            Assert.Equal(new[] { "OptionsAutoSampler" }, host.ApplicationService.RequestedOptions);

            // Unlike the pages checked in J24_J25_J28_J29_J30, this page must replace both the
            // Tzero list and the manufacturing baseline test on every ReInitialize, even when they
            // already exist.
            host.Calibration.ReInitialize = true;
            Assert.NotSame(tests, host.Calibration.TzeroTests);
            Assert.NotSame(mfg, host.Calibration.MfgBaselineTest);
        }

        [Fact]
        public void J27_T1CreatesItsTestAndVerifyCheckBoxFollowsTwoLoadedTests()
        {
            var host = new ModuleHost(heatFlowType: MercuryHeatFlowType.DSC);
            var page = host.Resolve<IT1AutoCalViewModel>();

            // T1 must get a one-test list that uses pan entry 1, has aluminum sample and reference
            // pans, and has a single segment.
            var test = (IDscTest)Assert.Single(host.Calibration.T1CalibrationTest);
            Assert.Equal((MercuryProcedureType.SpecificHeatCapacity, MercuryTestStatus.Ready, MercuryTestMode.Heat, true),
                (test.TestType, test.Status, test.TestMode, test.UpdateTemplate));
            Assert.Same(host.Instrument.PanTypesList[1], test.SelectedPanType);
            Assert.Equal((MercuryPanTypesEnum.Aluminum, MercuryPanTypesEnum.Aluminum),
                (test.SamplePan.PanType, test.ReferencePan.PanType));
            Assert.Single(test.Procedure.Segments);

            // Loading last-used settings with two T1 tests must tick the verify box.
            host.Calibration.T1CalibrationTest = new List<ITest> { test, (ITest)test.Clone() };
            host.Calibration.LastUsedLoaded = true;
            Assert.True(page.VerifyCheckBox);

            // ReInitialize with one test must clear the verify box and keep that same test
            // instance.
            host.Calibration.T1CalibrationTest = new List<ITest> { test };
            host.Calibration.ReInitialize = true;
            Assert.False(page.VerifyCheckBox);
            Assert.Same(test, Assert.Single(host.Calibration.T1CalibrationTest));

            // An empty list makes ReInitialize create a fresh test.
            host.Calibration.T1CalibrationTest = new List<ITest>();
            host.Calibration.ReInitialize = true;
            Assert.NotSame(test, Assert.Single(host.Calibration.T1CalibrationTest));
        }

        /// <summary>
        /// Rows without temp use the cell constant page and its procedure types; rows with temp use
        /// the temperature page and its types.
        /// </summary>
        [Theory]
        [InlineData(false, MercuryProcedureType.Calibration_Dsc, MercuryProcedureType.VerificationDsc)]
        [InlineData(true, MercuryProcedureType.TempCal_DSC, MercuryProcedureType.TempVer_DSC)]
        public void J31_J32_RadiosAndCheckBoxesBuildTheServiceTests(bool temp, MercuryProcedureType calType, MercuryProcedureType verType)
        {
            var host = new ModuleHost();
            var page = new Page(host, temp);
            // The Calibration radio starts checked, with one calibration test of the page's
            // calibration type.
            Assert.True(page.Calibration);
            Assert.Equal(calType, Assert.Single(page.CalTests).TestType);

            // Switching to Verification must leave calibration mode, set the calibration list to
            // null, and build one verification test whose standard is Indium.
            page.Calibration = false;
            page.Verification = true;
            Assert.False(page.CalMode);
            Assert.Null(page.CalTests);
            AssertSingleTest(host, page.VerifyTests, verType, "Indium");

            // Checking a follow-on box builds the other list from the current test's standard:
            // CalIfFails gives a calibration test with Lead, and VerifyAfterCal further down gives
            // a verification test with Zinc. Unchecking either box sets its list back to null.
            page.VerifyTests[0].Standard = "Lead";
            page.CalIfFails = true;
            Assert.True(page.CalIfFailFlag);
            AssertSingleTest(host, page.CalTests, calType, "Lead");
            page.CalIfFails = false;
            Assert.False(page.CalIfFailFlag);
            Assert.Null(page.CalTests);

            // Going back to Calibration must null the verification list and rebuild one
            // calibration test with Indium, not with the Lead set earlier.
            page.Verification = false;
            page.Calibration = true;
            Assert.True(page.CalMode);
            Assert.Null(page.VerifyTests);
            AssertSingleTest(host, page.CalTests, calType, "Indium");

            page.CalTests[0].Standard = "Zinc";
            page.VerifyAfterCal = true;
            Assert.True(page.VerifyAfterCalFlag);
            AssertSingleTest(host, page.VerifyTests, verType, "Zinc");
            page.VerifyAfterCal = false;
            Assert.False(page.VerifyAfterCalFlag);
            Assert.Null(page.VerifyTests);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J31_J32_GlobalSegmentsReachTheTests(bool temp)
        {
            var page = new Page(new ModuleHost(), temp);
            page.VerifyAfterCal = true;
            var tests = page.CalTests.Concat(page.VerifyTests).ToList();

            // Before Isotherm is checked, a new global iso value must reach only the common test,
            // not the tests in the lists.
            page.Iso.Value = 7;
            Assert.Equal(7, Segment<IsoThermalSegment>(page.Common).Value);
            Assert.All(tests, test => Assert.NotEqual(7, Segment<IsoThermalSegment>(test).Value));

            // Checking Isotherm must set CheckBox2 on every test and on the common one, and copy
            // in the current iso value 7. From then on, changes such as 8 reach the list tests
            // directly.
            page.Isotherm = true;
            Assert.All(tests.Append(page.Common), test =>
            {
                Assert.True(test.CheckBox2);
                Assert.Equal(7, Segment<IsoThermalSegment>(test).Value);
            });
            page.Iso.Value = 8;
            Assert.All(tests, test => Assert.Equal(8, Segment<IsoThermalSegment>(test).Value));

            // The global ramp value needs no check box: 15 must reach every test and the common
            // one.
            page.Ramp.Value = 15;
            Assert.All(tests.Append(page.Common), test => Assert.Equal(15, Segment<RampSegment>(test).Value));

            // The assertions expect 500 for the ramp and 2000 for the iso value to fall outside
            // their default limits, so both must report errors.
            page.Ramp.Value = 500;
            page.Iso.Value = 2000;
            Assert.Equal((true, true), (page.Ramp.HasErrors, page.Iso.HasErrors));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J31_J32_DataGridAddsAndRemovesRows(bool temp)
        {
            var page = new Page(new ModuleHost(), temp);
            var first = page.CalTests[0];
            first.Standard = "Tin";

            // The command parameter names the grid that a row is added to or removed from.
            page.Add.Execute("CalibrationRadioDataGrid");
            var second = page.CalTests[1];
            Assert.Equal("Tin", second.Standard);
            second.Standard = "Zinc";
            // With first selected, Add must copy first's standard Tin rather than the newer Zinc.
            // Every added row must be a distinct object, so the three rows give a distinct count
            // of 3.
            page.Selected = first;
            page.Add.Execute("CalibrationRadioDataGrid");
            var third = page.CalTests[2];
            Assert.Equal(("Tin", 3), (third.Standard, page.CalTests.Distinct().Count()));

            // Remove must delete the selected row. With no selection, two Removes must still empty
            // the remaining two-row list.
            page.Selected = second;
            page.Remove.Execute("CalibrationRadioDataGrid");
            Assert.Equal(new[] { first, third }, page.CalTests);
            page.Selected = null;
            page.Remove.Execute("CalibrationRadioDataGrid");
            page.Remove.Execute("CalibrationRadioDataGrid");
            Assert.Empty(page.CalTests);
            // Adding to an empty list must take the common test's standard.
            page.Add.Execute("CalibrationRadioDataGrid");
            Assert.Equal(page.Common.Standard, Assert.Single(page.CalTests).Standard);

            // The verification grid's Add and Remove must change only the verification list,
            // leaving the calibration list at one row.
            page.VerifyAfterCal = true;
            page.Add.Execute("VerificationDataGrid");
            Assert.Equal((1, 2), (page.CalTests.Count, page.VerifyTests.Count));
            page.Remove.Execute("VerificationDataGrid");
            Assert.Equal((1, 1), (page.CalTests.Count, page.VerifyTests.Count));
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        [InlineData(true, false)]
        public void J31_J32_CommonTestFieldsAreCopiedToEveryTest(bool temp, bool autoSamplerEnabled)
        {
            var host = new ModuleHost();
            ((DSCASNode)host.Instrument.AutoSampler).IsEnabled = autoSamplerEnabled;
            var page = new Page(host, temp);
            page.VerifyAfterCal = true;
            var common = page.Common;

            common.SampleName = "Sample";
            common.Operator = "Ann";
            common.SelectedPanType = host.Instrument.PanTypesList[4];
            common.ReferencePanNumber = 7;
            common.VerificationCriteriaTemperature = 0.4f;
            // Loading an instrument procedure into the common test must also reach every list
            // test; the assertions expect a ramp value of 20 on each of them.
            common.FromInstrument(host.Instrument.GetProcedureOfType(MercuryProcedureType.DSCTzero, 725, -180));

            Assert.All(page.CalTests.Concat(page.VerifyTests).Cast<IDscTest>(), test =>
            {
                Assert.Equal(("Sample", "Ann", host.Instrument.PanTypesList[4], 7, 0.4f),
                    (test.SampleName, test.Operator, test.SelectedPanType, test.ReferencePanNumber,
                        test.VerificationCriteriaTemperature));
                Assert.Equal(20, Segment<RampSegment>(test).Value);
            });
            // With the auto sampler disabled, every calibration test must share the common
            // reference pan mass. With it enabled, at least one must differ.
            Assert.Equal(!autoSamplerEnabled,
                page.CalTests.Cast<IDscTest>().All(test => test.ReferencePan.SampleMass == common.ReferencePan.SampleMass));
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void J31_J32_LastUsedLoadedRestoresThePageFromTheServicesTests(bool temp, bool verification)
        {
            var host = new ModuleHost();
            var page = new Page(host, temp);
            var loaded = (IDscTest)host.TestService.CreateTest(MercuryTestStatus.Ready);
            loaded.FromInstrument(host.Instrument.GetProcedureOfType(MercuryProcedureType.TempCal_DSC, 725, -180));
            loaded.SampleName = "Last";
            loaded.CheckBox2 = true;
            Segment<IsoThermalSegment>(loaded).Value = 9;
            Segment<RampSegment>(loaded).Value = 4;
            var verify = (IDscTest)loaded.Clone();
            verify.VerificationCriteriaTemperature = 0.5f;
            page.CalTests = new List<ITest> { loaded };
            page.VerifyTests = new List<ITest> { verify };
            // The radios must follow the service flags. CalIfFailFlag alone restores the
            // Verification radio with CalIfFails ticked; VerifyAfterCalFlag alone restores the
            // Calibration radio with VerifyAfterCal ticked.
            page.VerifyAfterCalFlag = !verification;
            page.CalIfFailFlag = verification;

            host.Calibration.LastUsedLoaded = true;

            Assert.Equal((!verification, !verification, verification, verification),
                (page.Calibration, page.VerifyAfterCal, page.Verification, page.CalIfFails));
            // Isotherm and the global iso and ramp values must come from the loaded calibration
            // test's CheckBox2 and its segments, 9 and 4.
            Assert.Equal((true, 9d, 4d), (page.Isotherm, page.Iso.Value, page.Ramp.Value));
            // The common test must be a new object, not the loaded test itself. It takes the
            // sample name, UpdateTemplate true, and the 0.5 criterion that only the verification
            // test carries.
            Assert.NotSame(loaded, page.Common);
            Assert.Equal(("Last", true, 0.5f),
                (page.Common.SampleName, page.Common.UpdateTemplate, page.Common.VerificationCriteriaTemperature));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J31_J32_SegmentSourceLimitsAreCopiedOntoTheGlobalSegments(bool temp)
        {
            var host = new ModuleHost();
            var page = new Page(host, temp);

            // Replacing SegmentSource raises PropertyChanged on the test service. The page must
            // then copy each segment's limits onto its global segments, and the assertions expect
            // both current values to report errors under the narrower limits.
            host.TestService.SegmentSource = new List<ISegment>
            {
                new IsoThermalSegment(null, null, 0) { MinValue = 2, MaxValue = 60 },
                new RampSegment { MinValue = 0.5, MaxValue = 5, MinValue2 = -90, MaxValue2 = 600 },
            };

            Assert.Equal((0.5, 5d, -90d, 600d, true),
                (page.Ramp.MinValue, page.Ramp.MaxValue, page.Ramp.MinValue2, page.Ramp.MaxValue2, page.Ramp.HasErrors));
            Assert.Equal((2d, 60d, true), (page.Iso.MinValue, page.Iso.MaxValue, page.Iso.HasErrors));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J31_J32_MultiSampleFlagsFollowTheCortex(bool temp)
        {
            var host = new ModuleHost(multiSample: true);
            var cortex = (DSCMultiSampleCortexNode)host.Instrument.Cortex;
            // With all three cortex flags off before the page exists, the common test and the
            // first calibration test must start with every flag off.
            cortex.UseSampleA = cortex.UseSampleB = cortex.UseSampleC = false;
            var page = new Page(host, temp);
            Assert.Equal((false, false, false), Flags(page.Common));
            Assert.Equal((false, false, false), Flags(page.CalTests[0]));

            // Later cortex changes must reach both tests without any reload.
            cortex.UseSampleA = cortex.UseSampleC = true;
            Assert.Equal((true, false, true), Flags(page.Common));
            Assert.Equal((true, false, true), Flags(page.CalTests[0]));

            ((IDscProcedure)page.CalTests[0].Procedure).UseSampleB = true;
            host.Calibration.LastUsedLoaded = true;
            Assert.Equal((true, false, true), Flags(page.Common));
            Assert.Equal((true, false, true), Flags(page.CalTests[0]));
        }

        /// <summary>
        /// Answers a modal folder browser from a Windows Forms timer that polls every 100 ms. The
        /// call to open blocks while the dialog runs its message loop, and that loop is what fires
        /// Tick. The handler selects the Personal node under the first root node and clicks the
        /// named button. Each Single call throws unless exactly one matching control or node
        /// exists, which fails the test.
        /// </summary>
        private static void AnswerFolderBrowser(string button, Action open)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, args) =>
            {
                // Ticks that arrive before the dialog appears do nothing, and the timer keeps
                // polling.
                if (Application.OpenForms.Count == 0)
                {
                    return;
                }

                // Stopping before the click means the dialog is answered only once.
                timer.Stop();
                var controls = Application.OpenForms[0].Controls.Cast<Control>().ToList();
                var tree = controls.OfType<TreeView>().Single();
                tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(node => node.Text == "Personal");
                controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            };
            timer.Start();
            try
            {
                open();
            }
            finally
            {
                // Disposing in finally stops the timer even if open throws, so no later tick can
                // touch another form.
                timer.Dispose();
            }
        }

        /// <summary>
        /// The list must hold exactly one test whose type, standard and procedure name match; the
        /// name comes from the test service's plugin delegate. Its procedure must carry a DeltaT
        /// signal for the two verification types and must not for the others.
        /// </summary>
        private static void AssertSingleTest(ModuleHost host, List<ITest> tests, MercuryProcedureType type, string standard)
        {
            var test = Assert.Single(tests);
            var verifies = type == MercuryProcedureType.VerificationDsc || type == MercuryProcedureType.TempVer_DSC;
            Assert.Equal((type, host.TestService.TriosPluginDelegate.GetTestTypeName(type), standard, verifies),
                (test.TestType, test.ProcedureName, test.Standard,
                    test.Procedure.Signals.Any(signal => signal.Key == (int)MercuryRealTimeSignal.DeltaT)));
        }

        /// <summary>
        /// First throws when the procedure holds no segment of type T, which fails the test at that
        /// point.
        /// </summary>
        private static T Segment<T>(ITest test)
        {
            return test.Procedure.Segments.OfType<T>().First();
        }

        /// <summary>
        /// The cast throws if the procedure is not an IDscProcedure, so this helper applies only to
        /// DSC procedures.
        /// </summary>
        private static (bool, bool, bool) Flags(ITest test)
        {
            var procedure = (IDscProcedure)test.Procedure;
            return (procedure.UseSampleA, procedure.UseSampleB, procedure.UseSampleC);
        }

        /// <summary>
        /// The cell constant (J31) or temperature (J32) page, whose interfaces have the same members.
        /// </summary>
        private sealed class Page
        {
            /// <summary>
            /// The temp flag decides which one of _cell and _temp is set; every member below
            /// forwards to whichever one exists.
            /// </summary>
            private readonly ICellConstantAutoCalViewModel _cell;
            private readonly ITempAutoCalViewModel _temp;
            private readonly IDscCalibrationService _service;

            public Page(ModuleHost host, bool temp)
            {
                _service = host.Calibration;
                _cell = temp ? null : host.Resolve<ICellConstantAutoCalViewModel>();
                _temp = temp ? host.Resolve<ITempAutoCalViewModel>() : null;
            }

            public IDscTest Common => _cell?.CommonTest ?? _temp.CommonTest;
            public RampSegment Ramp => _cell?.GlobalRampSegment ?? _temp.GlobalRampSegment;
            public IsoThermalSegment Iso => _cell?.GlobalIsoSegment ?? _temp.GlobalIsoSegment;
            public ICommand Add => _cell?.DataGridAddCommand ?? _temp.DataGridAddCommand;
            public ICommand Remove => _cell?.DataGridRemoveCommand ?? _temp.DataGridRemoveCommand;

            public bool Calibration
            {
                get => _cell?.CalibrationRadioChecked ?? _temp.CalibrationRadioChecked;
                set { if (_cell != null) _cell.CalibrationRadioChecked = value; else _temp.CalibrationRadioChecked = value; }
            }

            public bool Verification
            {
                get => _cell?.VerificationRadioChecked ?? _temp.VerificationRadioChecked;
                set { if (_cell != null) _cell.VerificationRadioChecked = value; else _temp.VerificationRadioChecked = value; }
            }

            public bool VerifyAfterCal
            {
                get => _cell?.VerifyAfterCalChecked ?? _temp.VerifyAfterCalChecked;
                set { if (_cell != null) _cell.VerifyAfterCalChecked = value; else _temp.VerifyAfterCalChecked = value; }
            }

            public bool CalIfFails
            {
                get => _cell?.CalIfVerifyFailsChecked ?? _temp.CalIfVerifyFailsChecked;
                set { if (_cell != null) _cell.CalIfVerifyFailsChecked = value; else _temp.CalIfVerifyFailsChecked = value; }
            }

            public bool Isotherm
            {
                get => _cell?.IsothermChecked ?? _temp.IsothermChecked;
                set { if (_cell != null) _cell.IsothermChecked = value; else _temp.IsothermChecked = value; }
            }

            public ITest Selected
            {
                set
                {
                    // SelectedItemGrid1 is set on the concrete view-model types. Add and Remove
                    // act on the row set here, or on no row when it is null.
                    if (_cell != null) ((CellConstantAutoCalViewModel)_cell).SelectedItemGrid1 = value;
                    else ((TempAutoCalViewModel)_temp).SelectedItemGrid1 = value;
                }
            }

            /// <summary>
            /// These members read and write the service's lists and flags directly rather than the
            /// page, so tests can seed and inspect what the page built.
            /// </summary>
            public List<ITest> CalTests
            {
                get => _cell != null ? _service.CellConstantCalTests : _service.TempCalTests;
                set { if (_cell != null) _service.CellConstantCalTests = value; else _service.TempCalTests = value; }
            }

            public List<ITest> VerifyTests
            {
                get => _cell != null ? _service.CellConstantVerifyTests : _service.TempVerifyTests;
                set { if (_cell != null) _service.CellConstantVerifyTests = value; else _service.TempVerifyTests = value; }
            }

            public bool CalMode => _cell != null ? _service.CellConstantCalCalibrationMode : _service.TempCalCalibrationMode;

            public bool VerifyAfterCalFlag
            {
                get => _cell != null ? _service.CellConstCalVerifyAfterCal : _service.TempCalVerifyAfterCal;
                set { if (_cell != null) _service.CellConstCalVerifyAfterCal = value; else _service.TempCalVerifyAfterCal = value; }
            }

            public bool CalIfFailFlag
            {
                get => _cell != null ? _service.CellConstVerifyCalIfFail : _service.TempVerifyCalIfFail;
                set { if (_cell != null) _service.CellConstVerifyCalIfFail = value; else _service.TempVerifyCalIfFail = value; }
            }
        }
    }
}
