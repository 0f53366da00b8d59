/*
 * Tests the general view model against a ModuleHost whose cortex, FEP, GDM, autosampler, PCA and
 * LNP nodes the tests set directly. Start builds the host for a cooler type and user level,
 * resolves the view model and waits for its first standby reading. Only then does it start
 * queueing property change names, which WaitRaised polls. Readouts are checked as the formatted
 * strings the view model shows. Commands are checked through their effect on the nodes, the
 * questions the host recorded and the notifications it logged.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryDscViewModels.ViewModels;
using CalroVex.ThermalResources.Properties;
using Xunit;
using DialogResult = System.Windows.Forms.DialogResult;

namespace CalroVex.MercuryDscViewModels.Tests
{
    public class GeneralViewModelTests
    {
        /// <summary>
        /// A concurrent queue lets handlers add names while WaitFor polls. It is never cleared
        /// within a test, so a name raised earlier still satisfies a later WaitRaised.
        /// </summary>
        private readonly ConcurrentQueue<string> _raised = new ConcurrentQueue<string>();
        private ModuleHost _host;

        /// <summary>
        /// These casts read nodes from the current host, so they work only after Start.
        /// </summary>
        private DSCCortexNode Cortex => (DSCCortexNode)_host.Instrument.Cortex;
        private DSCFEPNode Fep => (DSCFEPNode)_host.Instrument.FEP;
        private MercuryGDMNode Gdm => (MercuryGDMNode)_host.Instrument.GDM;
        private DSCASNode Sampler => (DSCASNode)_host.Instrument.AutoSampler;

        private IGeneralViewModel Start(MercuryCoolerTypeEnum cooler = MercuryCoolerTypeEnum.Rcs90, int userLevel = 1)
        {
            _host = new ModuleHost(coolerType: cooler);
            _host.ApplicationService.UserLevel = userLevel;
            var vm = _host.Resolve<IGeneralViewModel>();
            // A standby reading of 40 marks the view model as loaded. The sleep lets further
            // start-up notifications pass, and subscribing afterwards keeps them out of _raised.
            ModuleHost.WaitFor(() => vm.StandbyTemperature.DoubleValue == 40);
            Thread.Sleep(50);
            ((INotifyPropertyChanged)vm).PropertyChanged += (s, e) => _raised.Enqueue(e.PropertyName);
            return vm;
        }

        private void WaitRaised(params string[] names) => ModuleHost.WaitFor(() => names.All(_raised.Contains));

        private void Feed(float temperature)
        {
            var values = Enumerable.Repeat(0f, 20).ToList();
            // GetTemperatureEnum gives a 1-based position, so the temperature goes at that value
            // minus one among 20 zero signals.
            values[_host.Instrument.GetTemperatureEnum() - 1] = temperature;
            _host.Instrument.FeedRealTimeSignals(values);
        }

        [Fact]
        public void J02_ReadoutsShowTheInstrumentInDisplayUnits()
        {
            var vm = Start(MercuryCoolerTypeEnum.Ln2pCooler);
            // Before any signal, the reading shows only the units, with two leading spaces.
            Assert.Equal("  °C", vm.TemperatureReading);
            Fep.FlangeTemperature = 40;
            Gdm.BasePurgeFlowReading = 20;
            // Choosing gas input 2 in the view model is written to the GDM. The gas label and list
            // then use the GDM's gas 2 type.
            vm.SelectedGas = MercurySampleGasInputState.SampleGasInput2;
            Gdm.Gas2Type = MercurySourceTwoGasType.Helium;
            Feed(100);
            WaitRaised(nameof(vm.TemperatureReading), nameof(vm.FlangeTemperature), nameof(vm.GasFlow),
                nameof(vm.BasePurgeFlow), nameof(vm.GasLabel), nameof(vm.GdmList));

            Assert.Equal(MercurySampleGasInputState.SampleGasInput2, Gdm.SampleGasInputState);
            // No sample flow has been set, so GasFlow reads 0.00 while the base purge shows the 20
            // set above.
            Assert.Equal(
                new[] { "100 °C", "40 °C", "°C", "0.00 mL/min", "20.00 mL/min", "mL/min", "Gas 2 Helium:", "Gas 2: Helium", "LN2P", "LN2P cooler" },
                new[] { vm.TemperatureReading, vm.FlangeTemperature, vm.StandByUnits, vm.GasFlow, vm.BasePurgeFlow, vm.FlowRateUnits, vm.GasLabel, vm.GdmList[1].Value, vm.CoolerButtonText, vm.CurrentCooler });

            // Switching the preferences to Fahrenheit converts the readouts: 100 °C gives 100 ×
            // 1.8 + 32 = 212 °F, and the 40 °C flange gives 104 °F.
            _host.Units.VariablesHandler = new VariablesHandler
            {
                VariablePreferences = { TemperatureUnits = TemperatureUnits.Fahrenheit }
            };
            WaitRaised(nameof(vm.StandByUnits));
            Assert.Equal(new[] { "212 °F", "104 °F", "°F" }, new[] { vm.TemperatureReading, vm.FlangeTemperature, vm.StandByUnits });
        }

        [Theory]
        [InlineData(1.01e37f)]
        [InlineData(float.NaN)]
        public void J02_TemperatureReadingShowsOnlyTheUnitsForABadValue(float bad)
        {
            var vm = Start();
            Feed(bad);
            // An out-of-range value and NaN both leave the reading as units only.
            Assert.Equal("  °C", vm.TemperatureReading);
        }

        [Fact]
        public void J02_ReadoutsFollowTheNodes()
        {
            var vm = Start();
            Fep.CoolerType = MercuryCoolerTypeEnum.Quench;
            Sampler.LidStatus = MercuryMoveLidState.LidOpen;
            Gdm.AirCool = MercurySolenoidState.On;
            _host.Instrument.PCA.IsShutterOpen = true;
            Cortex.Event1On = true;
            _host.Instrument.LNP.SetPumpFill(true);
            // WaitRaised ensures each property was announced before its text is read.
            WaitRaised(nameof(vm.CurrentCooler), nameof(vm.CoolerButtonText), nameof(vm.LidState), nameof(vm.AirCoolStateToolTip),
                nameof(vm.ShutterToolTip), nameof(vm.EventToolTip), nameof(vm.Ln2pFillToolTip));
            Assert.Equal(
                new[] { "Quench cooler", "Quench cooler", "Close the lid", "Turn off air cool", "Close the PCA shutter", "Disable the event", "Stop filling the LN2P" },
                new[] { vm.CurrentCooler, vm.CoolerButtonText, vm.LidState, vm.AirCoolStateToolTip, vm.ShutterToolTip, vm.EventToolTip, vm.Ln2pFillToolTip });
        }

        [Theory]
        [InlineData(MercuryCoolerTypeEnum.Ln2pCooler)]
        [InlineData(MercuryCoolerTypeEnum.Rcs90)]
        public void J03_CoolerToggleSwitchesTheLnpPumpForAnLn2pCoolerElseTheCortexCooler(MercuryCoolerTypeEnum cooler)
        {
            var vm = Start(cooler);
            var ln2p = cooler == MercuryCoolerTypeEnum.Ln2pCooler;
            Assert.Equal("OFF", vm.CoolerState);
            vm.CoolerToggleCommand.Execute(null);
            // Only the non-LN2P path also announces CoolerToolTip.
            WaitRaised(ln2p ? new[] { nameof(vm.CoolerState) } : new[] { nameof(vm.CoolerState), nameof(vm.CoolerToolTip) });
            // Exactly one of the LNP pump and the cortex cooler is switched, chosen by the cooler
            // type.
            Assert.Equal(ln2p, _host.Instrument.LNP.PumpOn);
            Assert.Equal(!ln2p, Cortex.CoolerOn);
            Assert.Equal("ON", vm.CoolerState);
            vm.CoolerToggleCommand.Execute(null);
            // A second toggle switches it off again.
            Assert.False(_host.Instrument.LNP.PumpOn || Cortex.CoolerOn);
        }

        [Theory]
        [InlineData(true, MercuryProcedureRunStatus.Running, true)]
        [InlineData(false, MercuryProcedureRunStatus.ReadyForUse, false)]
        [InlineData(true, MercuryProcedureRunStatus.RunningUser, false)]
        public void J03_CoolerToggleNeedsTheCortexOnlineAndNoUserProcedure(bool online, MercuryProcedureRunStatus status, bool enabled)
        {
            var vm = Start();
            Cortex.IsOnline = online;
            Cortex.ProcedureRunStatus = status;
            // Running does not block the toggle, but RunningUser and an offline cortex do.
            Assert.Equal(enabled, vm.CoolerToggleCommand.CanExecute(null));
        }

        [Fact]
        public void J04_SetWritesTheStandbyTemperatureAndSendsTheFepToStandby()
        {
            var vm = Start();
            Fep.StandbyTemperature = 60;
            // The FEP value appears in the field without waiting.
            Assert.Equal(60, vm.StandbyTemperature.DoubleValue);
            vm.StandbyTemperature.Value = "75";
            Assert.True(vm.StandbyTemperatureSetCommand.CanExecute(null));
            vm.StandbyTemperatureSetCommand.Execute(null);
            // Set both writes the value and puts the FEP into standby.
            Assert.Equal(75f, Fep.StandbyTemperature);
            Assert.True(Fep.IsInStandby);
        }

        [Theory]
        [InlineData(2, "0", false)]
        [InlineData(3, "9", true)]
        public void J04_StandbyTemperatureMinimumDependsOnTheUserLevel(int userLevel, string value, bool hasErrors)
        {
            var vm = Start(userLevel: userLevel);
            vm.StandbyTemperature.Value = value;
            // A level-2 user may enter 0 while a level-3 user is refused 9, so the minimum is
            // higher at level 3.
            Assert.Equal(hasErrors, vm.StandbyTemperature.HasErrors);
        }

        [Fact]
        public void J05_FlowRateSetWritesTheGdmSampleFlowSetting()
        {
            var vm = Start();
            vm.GDMFlowControlInput.Value = "120";
            vm.FlowrateSetCommand.Execute(null);
            // Setting the flow updates both the GDM and the GasFlow readout, which shows two
            // decimals.
            Assert.Equal(120f, Gdm.SampleFlowRateSetting);
            Assert.Equal("120.00 mL/min", vm.GasFlow);
            vm.GDMFlowControlInput.Value = "301";
            // 301 is outside the accepted range.
            Assert.True(vm.GDMFlowControlInput.HasErrors);
        }

        [Fact]
        public void J06_LidTogglesWithoutAskingFrom15To400AndWhenClosing()
        {
            var vm = Start();
            // 15 degrees opens without a question. Closing never asks, even at 10 degrees, which
            // is below the 14.9 that asks when opening.
            Cortex.CurrentControlTemperature = 15;
            vm.LidCommand.Execute(null);
            Assert.Equal(MercuryMoveLidState.LidOpen, Sampler.LidStatus);
            Cortex.CurrentControlTemperature = 10;
            vm.LidCommand.Execute(null);
            Assert.Equal(MercuryMoveLidState.LidClosed, Sampler.LidStatus);
            Assert.Empty(_host.Asked);
        }

        [Theory]
        [InlineData(14.9f, MercuryProcedureRunStatus.ReadyForUse, nameof(Resources.LidBelowAmbient), DialogResult.Yes, 2529)]
        [InlineData(14.9f, MercuryProcedureRunStatus.ReadyForUse, nameof(Resources.LidBelowAmbient), DialogResult.No, 2529)]
        [InlineData(400f, MercuryProcedureRunStatus.ReadyForUse, nameof(Resources.LidAbove400C), DialogResult.Yes, 2533)]
        [InlineData(400f, MercuryProcedureRunStatus.ReadyForUse, nameof(Resources.LidAbove400C), DialogResult.No, 2533)]
        [InlineData(100f, MercuryProcedureRunStatus.RunningUser, nameof(Resources.LidOpenWhileRunning), DialogResult.Yes, 0)]
        [InlineData(100f, MercuryProcedureRunStatus.RunningUser, nameof(Resources.LidOpenWhileRunning), DialogResult.No, 0)]
        public void J06_LidAsksBeforeOpeningAndNoLeavesEverything(float temperature, MercuryProcedureRunStatus status,
            string question, DialogResult answer, int warning)
        {
            var vm = Start();
            _host.Answer = answer;
            Cortex.CurrentControlTemperature = temperature;
            Cortex.ProcedureRunStatus = status;
            vm.LidCommand.Execute(null);

            var yes = answer == DialogResult.Yes;
            var log = _host.Notifications.Snapshot();
            // Exactly one question is asked, whatever the answer.
            Assert.Equal(new[] { typeof(Resources).GetProperty(question).GetValue(null) }, _host.Asked);
            // Only Yes opens the lid; No leaves it closed.
            Assert.Equal(yes ? MercuryMoveLidState.LidOpen : MercuryMoveLidState.LidClosed, Sampler.LidStatus);
            // The temperature rows log their warning id only on Yes. The RunningUser row logs no
            // warning at all.
            Assert.Equal(yes && warning > 0 ? new[] { warning } : new int[0],
                log.Where(e => e.Level == NotificationLevel.Warning).Select(e => (int)e.Id));
            // Yes also logs one DebugButtonPress entry; No logs none.
            Assert.Equal(yes ? 1 : 0, log.Count(e => e.Level == NotificationLevel.DebugButtonPress));
        }

        [Theory]
        [InlineData(true, false, MercuryProgressModeEnum.Equilibrating, true)]
        [InlineData(false, false, MercuryProgressModeEnum.None, false)]
        [InlineData(true, true, MercuryProgressModeEnum.None, false)]
        [InlineData(true, false, MercuryProgressModeEnum.ControlledHeatingOrCooling, false)]
        public void J06_LidNeedsTheAutosamplerAvailableAndStillAndNoControlledHeating(bool available, bool moving,
            MercuryProgressModeEnum mode, bool enabled)
        {
            var vm = Start();
            Sampler.IsAvailable = available;
            Sampler.IsInMotion = moving;
            Cortex.ProgressMode = mode;
            // Each row shows one condition disabling the lid on its own: unavailable, in motion,
            // or controlled heating or cooling. Equilibrating does not disable it.
            Assert.Equal(enabled, vm.LidCommand.CanExecute(null));
        }

        [Theory]
        [InlineData("1", false, true)]
        [InlineData("2", true, false)]
        [InlineData(null, true, true)]
        public void J07_EventCommandFlipsTheEventItsArgumentNames(string argument, bool event1, bool event2)
        {
            var vm = Start();
            // Both events start on, so each row shows which one was turned off.
            Cortex.Event1On = Cortex.Event2On = true;
            vm.EventCommand.Execute(argument);
            Assert.Equal(new[] { event1, event2 }, new[] { Cortex.Event1On, Cortex.Event2On });
            // A null argument changes neither event and logs a message starting with Invalid
            // Argument.
            Assert.Equal(argument == null,
                _host.Notifications.Snapshot().Any(e => e.Message.StartsWith("Invalid Argument")));
        }

        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, false)]
        [InlineData(true, true, false)]
        public void J07_EventCommandNeedsTheCortexOnlineAndNotBusy(bool online, bool busy, bool enabled)
        {
            var vm = Start();
            Cortex.IsOnline = online;
            Cortex.InstrumentIsBusy = busy;
            // Busy blocks the command even when the cortex is online.
            Assert.Equal(enabled, vm.EventCommand.CanExecute(null));
        }

        [Fact]
        public void J08_AirCoolTogglesTheGdmSolenoid()
        {
            var vm = Start(MercuryCoolerTypeEnum.ActiveAir);
            // Each execution flips the GDM air cool solenoid.
            vm.AirCoolCommand.Execute(null);
            Assert.Equal(MercurySolenoidState.On, Gdm.AirCool);
            vm.AirCoolCommand.Execute(null);
            Assert.Equal(MercurySolenoidState.Off, Gdm.AirCool);
        }

        [Theory]
        [InlineData(false, MercuryCoolerTypeEnum.Rcs90, false, true, true)]
        [InlineData(true, MercuryCoolerTypeEnum.ActiveAir, true, false, true)]
        [InlineData(true, MercuryCoolerTypeEnum.Rcs90, true, false, false)]
        [InlineData(true, MercuryCoolerTypeEnum.ActiveAir, false, false, false)]
        [InlineData(true, MercuryCoolerTypeEnum.ActiveAir, true, true, false)]
        public void J08_AirCoolOnlyForAnOnlineAirCoolerNotBusyOnceTheProcedureStatusIsKnown(bool statusKnown,
            MercuryCoolerTypeEnum cooler, bool gdmOnline, bool busy, bool enabled)
        {
            var vm = Start(cooler);
            var changed = false;
            // Running rows wait for the CanExecuteChanged caused by that status. With ReadyForUse,
            // changed is already false, so the wait returns at once.
            vm.AirCoolCommand.CanExecuteChanged += (s, e) => changed = true;
            Cortex.ProcedureRunStatus = statusKnown ? MercuryProcedureRunStatus.Running : MercuryProcedureRunStatus.ReadyForUse;
            ModuleHost.WaitFor(() => changed == statusKnown);
            Gdm.IsOnline = gdmOnline;
            Cortex.InstrumentIsBusy = busy;
            // Only the row with an active air cooler, an online GDM, an idle instrument and a
            // Running status is enabled. The last three rows each remove one of those.
            Assert.Equal(enabled, vm.AirCoolCommand.CanExecute(null));
        }

        [Fact]
        public void J09_SettingsRequestsTheGlobalOptionsPage()
        {
            Start().SettingsCommand.Execute(null);
            // The general view asks for the OptionsGlobal page, where the autosampler view asks
            // for OptionsAutoSampler.
            Assert.Equal(new[] { "OptionsGlobal" }, _host.ApplicationService.RequestedOptions);
        }

        [Fact]
        public void J10_ShutterTogglesThePcaShutterWhileThePcaIsEnabledAndOnline()
        {
            var vm = Start();
            var pca = _host.Instrument.PCA;
            vm.ShutterCommand.Execute(null);
            // The shutter starts closed, so one execution opens it.
            Assert.True(pca.IsShutterOpen);
            pca.IsEnabled = false;
            Assert.False(vm.ShutterCommand.CanExecute(null));
            // A disabled PCA both blocks the command and sets the tooltip to PCA disabled. An
            // offline PCA gives Offline.
            Assert.Equal("PCA disabled", vm.ShutterToolTip);
            pca.IsEnabled = true;
            pca.IsOnline = false;
            Assert.False(vm.ShutterCommand.CanExecute(null));
            Assert.Equal("Offline", vm.ShutterToolTip);
            // The command must become executable again after the cortex goes offline and back
            // online, without the test resetting the PCA's own online flag. WaitFor covers the
            // delay.
            Cortex.IsOnline = false;
            Cortex.IsOnline = true;
            ModuleHost.WaitFor(() => vm.ShutterCommand.CanExecute(null));
        }

        [Fact]
        public void J11_FillLnpStartsAndStopsFilling()
        {
            var vm = Start(MercuryCoolerTypeEnum.Ln2pCooler);
            vm.FillLnpCommand.Execute(null);
            // Each execution flips PumpFilling, and the tooltip offers the opposite action.
            Assert.True(_host.Instrument.LNP.PumpFilling);
            Assert.Equal("Stop filling the LN2P", vm.Ln2pFillToolTip);
            vm.FillLnpCommand.Execute(null);
            Assert.False(_host.Instrument.LNP.PumpFilling);
            Assert.Equal("Fill the LN2P", vm.Ln2pFillToolTip);
        }

        [Fact]
        public void J12_HeaterPowerAsksAndYesTurnsTheHeaterControlOff()
        {
            var vm = Start();
            _host.Answer = DialogResult.No;
            // With No the heater control stays on; with Yes it turns off. Both presses ask the
            // same DisableHeaterPower question.
            vm.HeatPowerCommand.Execute(null);
            Assert.True(Fep.HeaterControlOn);
            _host.Answer = DialogResult.Yes;
            vm.HeatPowerCommand.Execute(null);
            Assert.False(Fep.HeaterControlOn);
            Assert.Equal(new[] { Resources.DisableHeaterPower, Resources.DisableHeaterPower }, _host.Asked);
            // Controlled heating or cooling disables the command.
            Cortex.ProgressMode = MercuryProgressModeEnum.ControlledHeatingOrCooling;
            Assert.False(vm.HeatPowerCommand.CanExecute(null));
        }
    }
}
