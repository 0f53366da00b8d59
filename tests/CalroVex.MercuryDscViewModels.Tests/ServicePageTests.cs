/*
 * Drives the DSC service page view model through its string-keyed Apply command and its LNP
 * commands. Each test checks the effect on the instrument's FEP, Cortex, autosampler and LNP
 * nodes, the message boxes shown and the notifications logged. Each test gets a fresh host and
 * resolves the page in the constructor. Tests that make the page visible hide it again in a
 * finally block. The pressure cell calibration is stepped by real-time signal lists whose value at
 * index 19 is the pressure cell millivolts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryDscViewModels.ViewModels;
using Prism.Services.Dialogs;
using Xunit;
using DialogResult = System.Windows.Forms.DialogResult;
using WinForms = System.Windows.Forms;

namespace CalroVex.MercuryDscViewModels.Tests
{
    public class ServicePageTests
    {
        private readonly ModuleHost _host = new ModuleHost();
        private readonly IDscServicePageViewModel _page;

        public ServicePageTests()
        {
            // Resolved from this test's own host, so the page never carries state from another
            // test.
            _page = _host.Resolve<IDscServicePageViewModel>();
        }

        /// <summary>
        /// These casts reach the concrete node members, such as IsOnline, GetCalibration and the
        /// calibration points, that the tests set and read.
        /// </summary>
        private DSCFEPNode Fep => (DSCFEPNode)_host.Instrument.FEP;

        private DSCCortexNode Cortex => (DSCCortexNode)_host.Instrument.Cortex;

        private DSCASNode AutoSampler => (DSCASNode)_host.Instrument.AutoSampler;

        [Theory]
        [InlineData("Ecal", CalibrationTypes.kEventTimingCalibration, "Failed to send ECAL values")]
        [InlineData("ExtEcal", CalibrationTypes.kExternalEventTimingCalibration, "Failed to send ExtEcal values")]
        public void J34_ApplySendsTheTimingCalibrationToTheFep(string which, CalibrationTypes type, string failure)
        {
            // Showing the page fills EcalToSend and ExtEcalToSend with copies of the FEP's timing
            // calibrations, and hiding it again stops its polling before the edit.
            _page.InitializeOnVisible();
            _page.UnInitializeOnNonVisible();
            var ecal = (DSCCmdGetEventTimingCalResponse)(which == "Ecal" ? _page.EcalToSend : _page.ExtEcalToSend);
            ecal.DelaySeconds = 2.5f;
            // Precondition: the FEP does not hold 2.5 yet, so the later equality shows that the
            // value was sent.
            Assert.NotEqual(2.5f, ((DSCCmdGetEventTimingCalResponse)Fep.GetCalibration(type)).DelaySeconds);

            _page.Apply.Execute(which);

            Assert.Equal(2.5f, ((DSCCmdGetEventTimingCalResponse)Fep.GetCalibration(type)).DelaySeconds);
            // A successful send also refreshes the page's on-instrument copy, and no message box
            // is shown.
            Assert.Equal(2.5f, ((DSCCmdGetEventTimingCalResponse)(which == "Ecal" ? _page.EcalOnInstrument : _page.ExtEcalOnInstrument)).DelaySeconds);
            Assert.Empty(_host.Asked);
            // With the FEP offline, the same key shows exactly one message box, carrying the
            // failure text for that calibration type.
            Fep.IsOnline = false;
            _page.Apply.Execute(which);
            Assert.Equal(new[] { failure }, _host.Asked);
        }

        [Fact]
        public void J35_EinsteinConstantsAreAppliedAndReadBack()
        {
            // With the page's starting values, apply and read-back succeed silently and read back
            // an HeEC1 of 5.5.
            _page.Apply.Execute("ApplyEinsteinConstants");
            Assert.Empty(_host.Asked);
            _page.Apply.Execute("RefreshEinsteinConstants");
            Assert.Equal(5.5f, _page.EinsteinConstantsOnInstrument.HeEC1);
            var constants = new DSCCmdGetEinsteinConstantsResponse
            {
                N2Temp1 = -80, N2EC1 = 1.2f, N2Temp2 = 380, N2EC2 = 1.3f, HeTemp1 = -70, HeEC1 = 6, HeTemp2 = 350, HeEC2 = 6.5f
            };
            _page.EinsteinConstantsToSend = constants;

            _page.Apply.Execute("ApplyEinsteinConstants");

            // Assert.Equivalent compares the public members, so every one of the eight fields must
            // match after the read-back.
            Assert.Equivalent(constants, _page.EinsteinConstantsOnInstrument);
            // Once disconnected, a failed refresh only logs one notification, while a failed apply
            // shows a message box. The on-instrument values stay at the last good read.
            _host.Instrument.IsConnected = false;
            _page.Apply.Execute("RefreshEinsteinConstants");
            _page.Apply.Execute("ApplyEinsteinConstants");
            Assert.Equal(new[] { "Failed to set EinsteinConstant: kNotConnected" }, _host.Asked);
            Assert.Equal(1, _host.Notifications.Snapshot().Count(entry => entry.Message == "Failed to get EinsteinConstantsToSend from instrument: kNotConnected"));
            Assert.Equivalent(constants, _page.EinsteinConstantsOnInstrument);
        }

        [Fact]
        public void J36_PanFactorsAreAppliedAndReadBack()
        {
            // The pan factor test follows the same pattern: the defaults read back a reference
            // factor of 1, and a disconnect leaves the last good read in place.
            _page.Apply.Execute("ApplyPanFactors");
            Assert.Empty(_host.Asked);
            _page.Apply.Execute("RefreshPanFactors");
            Assert.Equal(1f, _page.PanFactorsOnInstrument.ReferencePanFactor);
            var factors = new DSCCmdGetPanFactorsResponse
            {
                SamplePanFactor = 1.1f, AdjustedSamplePanFactor = 1.2f, ReferencePanFactor = 1.3f, AdjustReferencePanFactor = 1.4f
            };
            _page.PanFactorsToSend = factors;

            _page.Apply.Execute("ApplyPanFactors");

            Assert.Equivalent(factors, _page.PanFactorsOnInstrument);
            _host.Instrument.IsConnected = false;
            _page.Apply.Execute("RefreshPanFactors");
            _page.Apply.Execute("ApplyPanFactors");
            Assert.Equal(new[] { "Failed to set Pan Factors: kNotConnected" }, _host.Asked);
            Assert.Equal(1, _host.Notifications.Snapshot().Count(entry => entry.Message == "Failed to get PanFactorsToSend from instrument: kNotConnected"));
            Assert.Equivalent(factors, _page.PanFactorsOnInstrument);
        }

        [Fact]
        public void J37_CalibrationPointsGoThroughCsvFilesAndFactoryDefaultsAfterYes()
        {
            // A GUID-named folder keeps the CSV files apart from other runs, and the finally block
            // deletes the folder with its contents.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                // The file has a header and eight name/value rows. The load-then-save round trip
                // must reproduce them line for line, so both the order and the number text (20.5,
                // 40, 55.25) must survive.
                var lines = new[]
                {
                    "Position,Value", "TrayAngle,20.5", "ArmHeight,40", "CellPositionX,101", "CellPositionY,55.25",
                    "SampleBPositionX,97", "SampleBPositionY,61", "SampleCPositionX,107.5", "SampleCPositionY,63"
                };
                File.WriteAllLines(Path.Combine(folder, "in.csv"), lines);

                // The timer is armed before the command opens its dialog, and it answers the
                // dialog from within that dialog's message loop.
                AnswerFileDialog(Path.Combine(folder, "in.csv"));
                _page.Apply.Execute("LoadAutoSamplerCSV");
                AnswerFileDialog(Path.Combine(folder, "out.csv"));
                _page.Apply.Execute("SaveAutoSamplerCSV");

                Assert.Equal(lines, File.ReadAllLines(Path.Combine(folder, "out.csv")));
                // Values from one file reach both sets: sample C lands in the multi-sample points
                // and the tray angle in the single-sample points.
                Assert.Equal(107.5f, AutoSampler.UserMultiSampleCalibrationPoints.SampleCPositionX);
                // With No, the factory default leaves the loaded user points alone. With Yes, both
                // user sets become equal to the factory sets.
                _host.Answer = DialogResult.No;
                _page.Apply.Execute("ApplyFactoryDefault");
                Assert.Equal(20.5f, AutoSampler.UserCalibrationPoints.TrayAngle);
                _host.Answer = DialogResult.Yes;
                _page.Apply.Execute("ApplyFactoryDefault");
                Assert.Equivalent(AutoSampler.MfgCalibrationPoints, AutoSampler.UserCalibrationPoints);
                Assert.Equivalent(AutoSampler.MfgMultiSampleCalibrationPoints, AutoSampler.UserMultiSampleCalibrationPoints);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void J38_CellSettingsAndFirmwareGoToTheFep()
        {
            _page.CellSerialNumber = "C-123";
            _page.Apply.Execute("CellSerialNumber");
            _page.SelectedCellType = CellTypes.kChromel;
            _page.Apply.Execute("ApplyCellType");
            _page.SelectedThermocoupleType = ThermocoupleType.TypeK;
            _page.Apply.Execute("ApplyThermocoupleType");
            _page.SelectedHeaterThermocoupleType = ThermocoupleType.TypeT;
            _page.Apply.Execute("ApplyHeaterThermocoupleType");
            // Setting this flag alone, without an Apply key, leads to FirmwareRev 1 on the FEP.
            _page.IsLatestFEPFW = true;

            Assert.Equal(("C-123", CellTypes.kChromel, ThermocoupleType.TypeK, ThermocoupleType.TypeT, 1),
                (Fep.CellSerialNumber, Fep.CellType, Fep.ThermocoupleSelection, Fep.HeaterTcType, Fep.FirmwareRev));
            // The default model offers three cell types. Changing only the Cortex model, with no
            // page call in between, narrows the list to ceramic.
            Assert.Equal(3, _page.CellTypes.Count);
            Cortex.Model = MercuryInstrumentModels.kDynaDSC;
            Assert.Equal(CellTypes.kCeramic, Assert.Single(_page.CellTypes).Key);
        }

        [Theory]
        [InlineData(true, "Successfully cleared the pressure cell calibration")]
        [InlineData(false, "Failed to clear the pressure cell calibration")]
        public void J38_ClearPressureCellCalibration(bool fepOnline, string message)
        {
            // Both the FEP's calibration and the page's outgoing values get a real timestamp, so a
            // clear shows up as TimeApplied going back to DateTime.MinValue.
            Fep.SetCalibration(new DSCCmdGetFEPressureCalResponse { TimeApplied = DateTime.Now }, null);
            _page.PressureCal.PressureCellValuesToSend.TimeApplied = DateTime.Now;
            Fep.IsOnline = fepOnline;

            _page.Apply.Execute("ClearPressure");

            Assert.Equal(new[] { message }, _host.Asked);
            Assert.Equal(fepOnline ? WinForms.MessageBoxIcon.Information : WinForms.MessageBoxIcon.Error, Assert.Single(_host.Icons));
            var onFep = (DSCCmdGetFEPressureCalResponse)Fep.GetCalibration(CalibrationTypes.DSCPressureCell);
            // Online, the clear resets the FEP's timestamp and shows an Information box. Offline,
            // the timestamp stays, an Error box is shown and the instrument log records the failed
            // send.
            Assert.Equal(fepOnline, onFep.TimeApplied == DateTime.MinValue);
            Assert.Equal(!fepOnline, _host.Instrument.Log.Entries.Contains("Failed to send Pressure Cell cal"));
        }

        [Fact]
        public void J39_FilterConstantsOfTheChosenSignalAreReadAndApplied()
        {
            // The constants are seeded with distinct values from 1 to 8, so any field that is read
            // into the wrong member shows up.
            Cortex.SetFilterConstants(new DSCCmdSetDeltaTFilterSignalCommand
            {
                SelectedSignal = DSCSignalIds.HeatFlowA, Low0 = 1, Low1 = 2, Med0 = 3, Med1 = 4, High0 = 5, High1 = 6, CalibrationFactor = 7, LowerLimit = 8
            });

            // Choosing a signal reads that signal's constants from the Cortex into MessageToSend.
            _page.SelectedDeltaTFilterSignal = DSCSignalIds.HeatFlowA;
            Assert.Equivalent(Cortex.GetFilterConstants(DSCSignalIds.HeatFlowA), _page.MessageToSend);
            _page.MessageToSend.Low0 = 11;
            _page.MessageToSend.LowerLimit = 18;
            _page.Apply.Execute("ApplyFilterConstant");

            Assert.Equivalent(_page.MessageToSend, Cortex.GetFilterConstants(DSCSignalIds.HeatFlowA));
            // After Apply, both the Cortex and the page's InstrumentValue hold the edited
            // constants.
            Assert.Equivalent(_page.MessageToSend, _page.InstrumentValue);
            Assert.Equal(0, BadFilterAnswers());
            // With the Cortex offline, choosing HeatFlowB leaves MessageToSend on HeatFlowA and
            // logs one notification with the Get Filter Constants prefix.
            Cortex.IsOnline = false;
            _page.SelectedDeltaTFilterSignal = DSCSignalIds.HeatFlowB;
            Assert.Equal((DSCSignalIds.HeatFlowA, 1), (_page.MessageToSend.SelectedSignal, BadFilterAnswers()));
            Cortex.IsOnline = true;
            // The test expects this apply, made after the Cortex is back online, to add a second
            // notification with the same prefix.
            _page.Apply.Execute("ApplyFilterConstant");
            Assert.Equal(2, BadFilterAnswers());
        }

        [Fact]
        public void J40_Ln2pCommandsDriveTheLnp()
        {
            // The reset-to-default commands are reached through the concrete class.
            var page = (DscServicePageViewModel)_page;
            var lnp = _host.Instrument.LNP;
            // The tank empty and tank full commands capture the LNP's current level counts, so 150
            // becomes the empty point and 3900 the full point.
            lnp.TankLevelCounts = 150;
            _page.SetLn2pTankEmpty.Execute(null);
            lnp.TankLevelCounts = 3900;
            _page.SetLn2pTankFull.Execute(null);
            Assert.Equal((150, 3900), (lnp.EmptyCounts, lnp.FullCounts));
            page.SetLn2pTankEmptyToDefault.Execute(null);
            page.SetLn2pTankFullToDefault.Execute(null);
            Assert.Equal((DscLnpNode.DefaultEmptyCounts, DscLnpNode.DefaultFullCounts), (lnp.EmptyCounts, lnp.FullCounts));
            // The explicit set commands take the page's EmptyCountsToSet and FullCountsToSet
            // instead of the current level.
            _page.EmptyCountsToSet = 12;
            _page.SetEmptyCounts.Execute(null);
            _page.FullCountsToSet = 4000;
            _page.SetFullCounts.Execute(null);
            Assert.Equal((12, 4000), (lnp.EmptyCounts, lnp.FullCounts));

            // Each toggle flips its state, so a second call turns the pump and the filling off
            // again. The full calibration is only checked to start.
            _page.ToggleLn2pPumpOnOff.Execute(null);
            _page.FillToggleLn2pTank.Execute(null);
            _page.PerformFullLn2pCalibration.Execute(null);
            Assert.Equal((true, true, true), (lnp.PumpOn, lnp.PumpFilling, lnp.FullCalibrationInProgress));
            _page.ToggleLn2pPumpOnOff.Execute(null);
            _page.FillToggleLn2pTank.Execute(null);
            Assert.Equal((false, false), (lnp.PumpOn, lnp.PumpFilling));
        }

        [Theory]
        [InlineData(MercuryInstrumentModels.kDSC2500, CellTypes.kChromel)]
        [InlineData(MercuryInstrumentModels.kDynaDSC, CellTypes.kCeramic)]
        public void J41_InitializeOnVisibleReadsTheFepAndRefreshesTheConstants(MercuryInstrumentModels model, CellTypes cellType)
        {
            // The model and the FEP cell settings are set first, and the constants are sent
            // straight to the instrument, so the page can learn them only by reading the
            // instrument.
            Cortex.Model = model;
            Fep.CellType = CellTypes.kChromel;
            Fep.ThermocoupleSelection = ThermocoupleType.TypeK;
            Fep.HeaterTcType = ThermocoupleType.TypeT;
            _host.Instrument.SendCommand(new DSCCmdSetEinsteinConstantsCommand { HeEC1 = 6.5f }, null);
            _host.Instrument.SendCommand(new DSCCmdSetPanFactorsCommand { SamplePanFactor = 1.2f }, null);

            _page.InitializeOnVisible();
            try
            {
                // On DynaDSC the FEP's chromel cell is shown as ceramic, the only cell type that
                // model offers.
                Assert.Equal((cellType, ThermocoupleType.TypeK, ThermocoupleType.TypeT, ""),
                    (_page.SelectedCellType, _page.SelectedThermocoupleType, _page.SelectedHeaterThermocoupleType, _page.CellSerialNumber));
                Assert.Equal(Fep.GetCalibration(CalibrationTypes.kEventTimingCalibration).GUID, _page.EcalToSend.GUID);
                // Same GUID but a different object: the page edits a copy, not the FEP's
                // calibration.
                Assert.NotSame(Fep.GetCalibration(CalibrationTypes.kEventTimingCalibration), _page.EcalToSend);
                Assert.Equal(Fep.GetCalibration(CalibrationTypes.kExternalEventTimingCalibration).GUID, _page.ExtEcalToSend.GUID);
                // The constants may arrive after InitializeOnVisible returns, so the test pumps
                // the dispatcher until both are filled.
                ModuleHost.WaitFor(() => _page.EinsteinConstantsToSend != null && _page.PanFactorsToSend != null);
                Assert.Equal((6.5f, 1.2f), (_page.EinsteinConstantsToSend.HeEC1, _page.PanFactorsToSend.SamplePanFactor));
            }
            finally
            {
                _page.UnInitializeOnNonVisible();
            }
        }

        [Fact]
        public void J41_AutoSamplerStatusIsPolledUntilTenFailuresInARowOrHidden()
        {
            AutoSampler.LidStatus = MercuryMoveLidState.LidOpen;
            _page.InitializeOnVisible();
            try
            {
                // While the page is visible, the autosampler status is polled, and the open lid
                // shows up in ServiceStatus.
                ModuleHost.WaitFor(() => AutoSampler.ServiceStatus?.LidStatus == MercuryMoveLidState.LidOpen);
                AutoSampler.IsOnline = false;
                // Three seconds offline is not yet enough to clear the status, but it must clear
                // within the next five seconds.
                Thread.Sleep(3000);
                Assert.NotNull(AutoSampler.ServiceStatus);
                ModuleHost.WaitFor(() => AutoSampler.ServiceStatus == null);
                // Once cleared, coming back online does not restore the status on its own, as it
                // is still null 1.2 seconds later.
                AutoSampler.IsOnline = true;
                Thread.Sleep(1200);
                Assert.Null(AutoSampler.ServiceStatus);

                // Hiding and showing the page again starts the polling afresh.
                _page.UnInitializeOnNonVisible();
                _page.InitializeOnVisible();
                ModuleHost.WaitFor(() => AutoSampler.ServiceStatus != null);
            }
            finally
            {
                _page.UnInitializeOnNonVisible();
            }

            // After the final hide, nothing fills the status again, which shows that the polling
            // has stopped.
            AutoSampler.ServiceStatus = null;
            Thread.Sleep(1200);
            Assert.Null(AutoSampler.ServiceStatus);
        }

        [Fact]
        public void J42_PressureCellCalibrationStepsThroughItsStates()
        {
            var cal = _page.PressureCal;
            // Enabled reports Next1, Next2 and Apply in that order, and nothing is enabled before
            // the dialog opens and signals arrive.
            Assert.Equal(new[] { false, false, false }, Enabled(cal));
            var raisedOn = new ConcurrentQueue<int>();
            cal.Next1.CanExecuteChanged += (sender, args) => raisedOn.Enqueue(Thread.CurrentThread.ManagedThreadId);
            ((IDialogAware)_page).OnDialogOpened(null);
            Feed(cal, 1.5f);
            ModuleHost.WaitFor(() => !raisedOn.IsEmpty);
            // The first signal raises Next1's CanExecuteChanged exactly once, and on the test's
            // own thread, which WaitFor's dispatcher pumping lets it reach.
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, Assert.Single(raisedOn));
            Assert.Equal(new[] { true, false, false }, Enabled(cal));
            // Next1 records the current pressure cell value of 1.5 as the lower bound and moves on
            // to step two. Next2 then records 4.5 as the upper bound and enables Apply.
            cal.Next1.Execute(null);
            Assert.Equal(new[] { false, true, false }, Enabled(cal));
            Feed(cal, 4.5f);
            cal.Next2.Execute(null);
            Assert.Equal(new[] { false, false, true }, Enabled(cal));
            Assert.Equal((1.5f, 4.5f), (cal.PressureCellValuesToSend.LowerBoundCellmV, cal.PressureCellValuesToSend.UpperBoundCellmV));

            // Cancel returns to step one and zeroes the lower bound.
            cal.Cancel.Execute(null);
            Assert.Equal(new[] { true, false, false }, Enabled(cal));
            Assert.Equal(0f, cal.PressureCellValuesToSend.LowerBoundCellmV);
            // No new signal is fed first, so Next1 takes the latest value, 4.5, as the lower
            // bound. Feeding 6 then sets the upper bound to 6.
            cal.Next1.Execute(null);
            Feed(cal, 6f);
            cal.Next2.Execute(null);
            var before = DateTime.Now;
            // Apply sends the bounds with TimeApplied stamped at send time, refreshes the
            // on-instrument copy, shows one success box and returns to step one.
            cal.Apply.Execute(null);

            var onFep = (DSCCmdGetFEPressureCalResponse)Fep.GetCalibration(CalibrationTypes.DSCPressureCell);
            Assert.Equal((4.5f, 6f), (onFep.LowerBoundCellmV, onFep.UpperBoundCellmV));
            Assert.InRange(onFep.TimeApplied, before, DateTime.Now);
            Assert.Equivalent(onFep, cal.PressureCellValuesOnInstrument);
            Assert.Equal(new[] { "Successfully set the Pressure Cell Calibration" }, _host.Asked);
            Assert.Equal(new[] { true, false, false }, Enabled(cal));
            // With the FEP offline, the same three steps end with a failure box.
            Fep.IsOnline = false;
            cal.Next1.Execute(null);
            cal.Next2.Execute(null);
            cal.Apply.Execute(null);
            Assert.Equal("Failed to set the Pressure Cell Calibration", _host.Asked.Last());

            ((IDialogAware)_page).OnDialogClosed();
            // After the dialog closes, new signals are no longer taken in, so index 19 keeps the
            // last fed value, 6.
            _host.Instrument.FeedRealTimeSignals(Signals(9f));
            Thread.Sleep(200);
            Assert.Equal(6f, cal.RealTimeSignals[19]);
        }

        private static bool[] Enabled(DSCPressureCellCalImplementation cal)
        {
            return new[] { cal.Next1.CanExecute(null), cal.Next2.CanExecute(null), cal.Apply.CanExecute(null) };
        }

        private static List<float> Signals(float pressureCellmV)
        {
            // Builds nineteen zeros followed by the value, which gives 20 entries with the
            // pressure cell millivolts at index 19.
            return Enumerable.Repeat(0f, 19).Append(pressureCellmV).ToList();
        }

        private void Feed(DSCPressureCellCalImplementation cal, float pressureCellmV)
        {
            _host.Instrument.FeedRealTimeSignals(Signals(pressureCellmV));
            // The null-conditional operator covers the time before the page has any signals, and
            // the wait ends once the page has taken in this exact value.
            ModuleHost.WaitFor(() => cal.RealTimeSignals?[19] == pressureCellmV);
        }

        private int BadFilterAnswers()
        {
            // Counts by message prefix, so every Get Filter Constants response notification
            // counts, whatever text follows the prefix.
            return _host.Notifications.Snapshot().Count(entry => entry.Message.StartsWith("Instrument Response from Get Filter Constants"));
        }

        /// <summary>
        /// Answers the next file dialog as a user would: types the file name and clicks Save or Open.
        /// </summary>
        private static void AnswerFileDialog(string fileName)
        {
            // The WinForms timer ticks on this thread's message loop, so it can fire while a modal
            // dialog on this thread is open.
            var timer = new WinForms.Timer { Interval = 100 };
            timer.Tick += (sender, args) =>
            {
                // Takes the most recently opened form as the dialog. Until one is open the tick
                // returns and the timer keeps ticking every 100 ms.
                var dialog = WinForms.Application.OpenForms.Cast<WinForms.Form>().LastOrDefault();
                if (dialog == null)
                {
                    return;
                }

                // Stopping first means only one dialog is answered per call.
                timer.Stop();
                var controls = dialog.Controls.Cast<WinForms.Control>().ToList();
                // The file name goes into the first drop-down-style combo box, and the first
                // button labelled Save or Open is then clicked.
                controls.OfType<WinForms.ComboBox>().First(box => box.DropDownStyle == WinForms.ComboBoxStyle.DropDown).Text = fileName;
                controls.OfType<WinForms.Button>().First(button => button.Text == "Save" || button.Text == "Open").PerformClick();
            };
            timer.Start();
        }
    }
}
