/*
 * Tests the autosampler view model against a ModuleHost, built for either a single-sample or a
 * multi-sample autosampler, by driving the DSCASNode behind it and reading the view model's
 * fields, commands and texts. Pans are put in place through Load, which calls the node's own load
 * methods and blocks until their callbacks fire, so the view model sees a loaded node before any
 * assertion. ExecuteHeldBeforeCallback holds the node's end-of-motion notification to show that a
 * command stays disabled until its move completes. Anything the view model picks up after a node
 * change is checked with ModuleHost.WaitFor rather than read at once.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryDscViewModels.ViewModels;
using CalroVex.ThermalResources.Properties;
using Xunit;
using DialogResult = System.Windows.Forms.DialogResult;

namespace CalroVex.MercuryDscViewModels.Tests
{
    public class AutoSamplerViewModelTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J13_PanNumbersStartAtTheReturnLocations(bool multi)
        {
            // Load passes 1 as sample, 4 as reference, 2 as B and 3 as C. On a multi-sample node
            // the fields therefore read 1, 2, 3, 4 in field order. A single-sample node has no B
            // or C pan, so those fields show 0.
            var host = new ModuleHost(multi);
            Load((DSCASNode)host.Instrument.AutoSampler, 1, 4, 2, 3);
            var vm = host.Resolve<IAutoSamplerViewModel>();

            Assert.Equal(new[] { "1", multi ? "2" : "0", multi ? "3" : "0", "4" },
                new[] { vm.LoadSamplePanNumber, vm.LoadSamplePanNumberB, vm.LoadSamplePanNumberC, vm.LoadReferencePanNumber }.Select(f => f.Value));
            // With every field filled from the node's own locations and no duplicates, loading
            // starts enabled.
            Assert.True(vm.LoadSamplePanNumberCommand.CanExecute(null));
        }

        [Theory]
        [InlineData(false, 3, "5", true, true)]
        [InlineData(false, 3, "54", false, false)]
        [InlineData(false, 0, "55", true, true)]
        [InlineData(true, 1, "5", true, true)]
        [InlineData(true, 3, "5", true, true)]
        [InlineData(true, 3, "55", true, false)]
        [InlineData(true, 1, "55", true, false)]
        [InlineData(true, 2, "-1", true, false)]
        [InlineData(true, 1, "6", false, false)]
        public void J13_PanNumberTakenOrOutOfRangeIsAnErrorAndDisablesLoading(bool multi, int field, string value, bool error, bool sampleAError)
        {
            var (_, vm, _) = Start(multi);
            var fields = new[] { vm.LoadSamplePanNumber, vm.LoadSamplePanNumberB, vm.LoadSamplePanNumberC, vm.LoadReferencePanNumber };
            Assert.True(vm.LoadSamplePanNumberCommand.CanExecute(null));

            // Sample A is fixed at 5 first. A row whose value is also 5 therefore tests a
            // duplicate, and the other rows test range: 54 passes on the reference field, 55 and
            // -1 fail, and 6 passes.
            fields[0].Value = "5";
            fields[field].Value = value;

            // A duplicate marks both fields, so the rows with value 5 also expect an error on
            // sample A. A range error marks only the field that holds it.
            Assert.Equal(error, fields[field].HasErrors);
            Assert.Equal(sampleAError, fields[0].HasErrors);
            // Any sample A error disables loading samples, and so does an error on any other
            // field, with one exception: a reference error on a single-sample node leaves it
            // enabled. Row (false, 3, "54") keeps both commands on, while row (false, 3, "5")
            // turns both off through the duplicate on sample A.
            Assert.Equal(!(sampleAError || error && (multi || field != 3)), vm.LoadSamplePanNumberCommand.CanExecute(null));
            // Loading the reference depends only on the reference field, so a B or C error in
            // multi-sample mode leaves it enabled.
            Assert.Equal(!(error && field == 3), vm.LoadReferencePanNumberCommand.CanExecute(null));

            // Moving the edited field to an unused, in-range 7 must clear every error, including
            // the one the duplicate put on sample A. So the other fields must be checked again
            // when one of them changes.
            fields[field].Value = "7";
            Assert.DoesNotContain(fields, f => f.HasErrors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J14_LoadSampleMovesThePansAndIsDisabledUntilTheCallback(bool multi)
        {
            var (_, vm, node) = Start(multi);
            vm.LoadSamplePanNumber.Value = "11";
            vm.LoadSamplePanNumberB.Value = "12";
            vm.LoadSamplePanNumberC.Value = "13";
            vm.LoadReferencePanNumber.Value = "14";

            // Besides running the load, this checks that the command is off during the move and
            // back on after it.
            ExecuteHeldBeforeCallback(node, vm.LoadSamplePanNumberCommand);

            // A multi-sample load sends the reference pan along with the samples. The
            // single-sample command moves only sample A and leaves the reference at 0.
            Assert.Equal(11, node.SampleReturnLocation);
            Assert.Equal(multi ? 14 : 0, node.ReferenceReturnLocation);
            if (node is DSCMultiSampleASNode samples)
            {
                Assert.Equal((12, 13), (samples.SampleBReturnLocation, samples.SampleCReturnLocation));
            }
        }

        [Fact]
        public void J15_LoadReferenceMovesThePanAndIsDisabledUntilTheCallback()
        {
            var (_, vm, node) = Start();
            vm.LoadReferencePanNumber.Value = "9";

            ExecuteHeldBeforeCallback(node, vm.LoadReferencePanNumberCommand);

            // Loading the reference alone leaves the sample location at 0.
            Assert.Equal((0, 9), (node.SampleReturnLocation, node.ReferenceReturnLocation));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J16_UnloadSampleOnlyWhenASamplePanIsLoaded(bool multi)
        {
            var (_, vm, node) = Start(multi);
            // Nothing is loaded on a fresh host, so there is nothing to unload.
            Assert.False(vm.SCommand.CanExecute(null));
            // On a multi-sample node sample A stays at 0 and only pan 3 goes to B, which is enough
            // to enable unloading. A single-sample node gets sample 2 instead. Reference 4 is
            // loaded in both cases.
            Load(node, multi ? 0 : 2, 4, 3);
            Assert.True(vm.SCommand.CanExecute(null));

            vm.SCommand.Execute(null);

            // Unloading clears every sample location but leaves the reference pan in place. The B
            // check reads 0 on a single-sample node, where the cast gives null.
            Assert.Equal((0, 4), (node.SampleReturnLocation, node.ReferenceReturnLocation));
            Assert.Equal(0, (node as DSCMultiSampleASNode)?.SampleBReturnLocation ?? 0);
            Assert.False(vm.SCommand.CanExecute(null));
        }

        [Fact]
        public void J17_UnloadReferenceOnlyWhenAReferencePanIsLoaded()
        {
            var (_, vm, node) = Start();
            // A reference location of 0 counts as no reference pan loaded.
            Load(node, 3, 0);
            Assert.False(vm.RCommand.CanExecute(null));
            Load(node, 3, 4);
            Assert.True(vm.RCommand.CanExecute(null));

            vm.RCommand.Execute(null);

            // Only the reference is cleared; sample 3 stays where it was.
            Assert.Equal((3, 0), (node.SampleReturnLocation, node.ReferenceReturnLocation));
            Assert.False(vm.RCommand.CanExecute(null));
        }

        [Theory]
        [InlineData(10f, MercuryProcedureRunStatus.ReadyForUse, MercuryMoveLidState.Open, DialogResult.No, nameof(Resources.LidBelowAmbient), 0)]
        [InlineData(10f, MercuryProcedureRunStatus.ReadyForUse, MercuryMoveLidState.Open, DialogResult.Yes, nameof(Resources.LidBelowAmbient), 2529)]
        [InlineData(400f, MercuryProcedureRunStatus.ReadyForUse, MercuryMoveLidState.Open, DialogResult.No, nameof(Resources.LidAbove400C), 0)]
        [InlineData(400f, MercuryProcedureRunStatus.ReadyForUse, MercuryMoveLidState.Open, DialogResult.Yes, nameof(Resources.LidAbove400C), 2533)]
        [InlineData(25f, MercuryProcedureRunStatus.Running, MercuryMoveLidState.Open, DialogResult.No, nameof(Resources.LidOpenWhileRunning), 0)]
        [InlineData(25f, MercuryProcedureRunStatus.Running, MercuryMoveLidState.Open, DialogResult.Yes, nameof(Resources.LidOpenWhileRunning), 0)]
        [InlineData(15f, MercuryProcedureRunStatus.ReadyForUse, MercuryMoveLidState.Open, DialogResult.No, null, 0)]
        [InlineData(10f, MercuryProcedureRunStatus.Running, MercuryMoveLidState.Closed, DialogResult.No, null, 0)]
        public void J18_LidAsksAsTheGeneralViewAndLogsWhichWayItWent(float temperature, MercuryProcedureRunStatus status,
            MercuryMoveLidState lid, DialogResult answer, string question, int warning)
        {
            var (host, vm, node) = Start();
            var cortex = (DSCCortexNode)host.Instrument.Cortex;
            cortex.CurrentControlTemperature = temperature;
            cortex.ProcedureRunStatus = status;
            node.LidStatus = lid;
            // The lid moves when no question is asked, or when the answer set here is Yes. Rows
            // with a null question expect nothing to be asked, so their answer is never read.
            host.Answer = answer;

            vm.LidCommand.Execute(null);

            // The row at 15 degrees starting from Open moves without asking. So does the row
            // starting from Closed, even at 10 degrees while running.
            var moved = question == null || answer == DialogResult.Yes;
            var other = lid == MercuryMoveLidState.Open ? MercuryMoveLidState.Closed : MercuryMoveLidState.Open;
            Assert.Equal(question == null ? new string[0] : new[] { (string)typeof(Resources).GetProperty(question).GetValue(null) }, host.Asked);
            Assert.Equal(moved ? other : lid, node.LidStatus);
            // A warning with the row's id is logged only after Yes to a temperature question. Yes
            // to the running question logs no warning.
            Assert.Equal(warning == 0 ? new ushort[0] : new[] { (ushort)warning },
                host.Notifications.Snapshot().Where(e => e.Level == NotificationLevel.Warning).Select(e => e.Id));
            // Each real move logs one info entry with id 2512. Its text is LidPress formatted with
            // the state the lid was in before the press.
            Assert.Equal(moved ? new[] { string.Format(Resources.LidPress, lid == MercuryMoveLidState.Open ? Resources.Open : Resources.Closed) } : new string[0],
                host.Notifications.Snapshot().Where(e => e.Id == 2512 && e.Level == NotificationLevel.Info).Select(e => e.Message));
        }

        [Fact]
        public void J19_ResetReturnsThePansAndClosesTheLid()
        {
            var (_, vm, node) = Start();
            Load(node, 3, 4);
            node.LidStatus = MercuryMoveLidState.LidOpen;

            vm.ResetCommand.Execute(null);

            // Reset completes asynchronously. The test therefore waits until both locations are 0,
            // the lid reads LidClosed and motion has stopped, rather than asserting right after
            // Execute.
            ModuleHost.WaitFor(() => node.SampleReturnLocation == 0 && node.ReferenceReturnLocation == 0
                && node.LidStatus == MercuryMoveLidState.LidClosed && !node.IsInMotion);
        }

        [Fact]
        public void J20_SettingsAndTrayConfigAreRequestedEvenOffline()
        {
            // The host is built with connected: false.
            var host = new ModuleHost(connected: false);
            var vm = host.Resolve<IAutoSamplerViewModel>();

            Assert.True(vm.SettingsCommand.CanExecute(null));
            vm.SettingsCommand.Execute(null);
            vm.TrayConfigCommand.Execute(null);

            // Both requests are read back from the application service: one options page name and
            // one tray configuration request.
            Assert.Equal(new[] { "OptionsAutoSampler" }, host.ApplicationService.RequestedOptions);
            Assert.Equal(1, host.ApplicationService.TrayConfigRequests);
        }

        [Theory]
        [InlineData("experiment")]
        [InlineData("unavailable")]
        [InlineData("moving")]
        public void J21_LoadUnloadAndResetDisabledWhileExperimentActiveOrAutosamplerUnavailableOrMoving(string condition)
        {
            var (host, vm, node) = Start();
            Load(node, 3, 4);
            var commands = new[] { vm.LoadSamplePanNumberCommand, vm.LoadReferencePanNumberCommand, vm.SCommand, vm.RCommand, vm.ResetCommand };
            // set turns one blocking condition on or off: the cortex experiment flag, the
            // autosampler's availability (inverted, so true means unavailable) or its motion flag.
            Action<bool> set = condition == "experiment" ? on => ((DSCCortexNode)host.Instrument.Cortex).IsExperimentActive = on
                : condition == "unavailable" ? (Action<bool>)(on => node.IsAvailable = !on) : on => node.IsInMotion = on;
            // With pans 3 and 4 loaded, every command starts enabled, including both unloads.
            Assert.All(commands, c => Assert.True(c.CanExecute(null)));

            set(true);
            // Command states follow node changes asynchronously, hence WaitFor.
            ModuleHost.WaitFor(() => commands.All(c => !c.CanExecute(null)));
            // The lid command stays enabled during an experiment but is disabled while the
            // autosampler is unavailable or moving.
            Assert.Equal(condition == "experiment", vm.LidCommand.CanExecute(null));

            set(false);
            // Clearing the condition must re-enable all five commands and the lid.
            ModuleHost.WaitFor(() => commands.All(c => c.CanExecute(null)) && vm.LidCommand.CanExecute(null));
        }

        [Fact]
        public void J21_LidStateAndTooltipsFollowTheAutosampler()
        {
            var (_, vm, node) = Start();
            // A concurrent queue lets the handler add property names while WaitFor polls them.
            var raised = new ConcurrentQueue<string>();
            ((INotifyPropertyChanged)vm).PropertyChanged += (s, e) => raised.Enqueue(e.PropertyName);

            // A fresh node gives the OpenTheLid text; setting Closed turns it into CloseTheLid.
            Assert.Equal(Resources.OpenTheLid, vm.LidState);
            node.LidStatus = MercuryMoveLidState.Closed;
            ModuleHost.WaitFor(() => raised.Contains(nameof(vm.LidState)));
            Assert.Equal(Resources.CloseTheLid, vm.LidState);

            Load(node, 3, 4);
            // Loading sample 3 and reference 4 puts both numbers into the unload tooltips, through
            // the UnloadSamplePan and UnloadReferencePan formats.
            ModuleHost.WaitFor(() => raised.Contains(nameof(vm.UnloadSampleTooltip)) && raised.Contains(nameof(vm.UnloadReferenceTooltip)));
            Assert.Equal((string.Format(Resources.UnloadSamplePan, 3), string.Format(Resources.UnloadReferencePan, 4)),
                (vm.UnloadSampleTooltip, vm.UnloadReferenceTooltip));

            node.IsInMotion = true;
            // While the autosampler moves, the lid text and both tooltips all read
            // AutoSamplerInMotion, so Distinct leaves one element.
            Assert.Equal(new[] { Resources.AutoSamplerInMotion }, new[] { vm.LidState, vm.UnloadSampleTooltip, vm.UnloadReferenceTooltip }.Distinct());
            // A multi-sample view model shows the UnloadSamplePans text instead of a numbered one.
            Assert.Equal(Resources.UnloadSamplePans, Start(true).Vm.UnloadSampleTooltip);

            // A second host checks the disabled text on a node that is not in motion. The queue is
            // replaced so names queued earlier cannot satisfy the wait.
            var (_, disabled, disabledNode) = Start();
            raised = new ConcurrentQueue<string>();
            ((INotifyPropertyChanged)disabled).PropertyChanged += (s, e) => raised.Enqueue(e.PropertyName);
            disabledNode.IsEnabled = false;
            ModuleHost.WaitFor(() => raised.Contains(nameof(disabled.LidState)));
            Assert.Equal(Resources.AutoSamplerDisabled, disabled.LidState);
        }

        /// <summary>
        /// Returns the host, the resolved view model and the autosampler cast to DSCASNode. Code
        /// that needs the multi-sample node tests this same reference with a type pattern.
        /// </summary>
        private static (ModuleHost Host, IAutoSamplerViewModel Vm, DSCASNode Node) Start(bool multi = false)
        {
            var host = new ModuleHost(multi);
            return (host, host.Resolve<IAutoSamplerViewModel>(), (DSCASNode)host.Instrument.AutoSampler);
        }

        private static void Load(DSCASNode node, int sample, int reference, int b = 0, int c = 0)
        {
            // A multi-sample node loads everything in one LoadSamples call with one callback, so
            // the countdown needs one signal. A single-sample node loads sample and reference
            // separately and needs two. b and c are ignored for a single-sample node.
            using (var done = new CountdownEvent(node is DSCMultiSampleASNode ? 1 : 2))
            {
                if (node is DSCMultiSampleASNode multi)
                {
                    multi.LoadSamples(sample, b, c, reference, _ => done.Signal());
                }
                else
                {
                    node.LoadSample(sample, _ => done.Signal());
                    node.LoadReference(reference, _ => done.Signal());
                }

                // Waits at most 5000 ms, so a missing callback fails the test instead of hanging
                // it.
                Assert.True(done.Wait(5000));
            }
        }

        /// <summary>
        /// Runs a command while holding the node's end-of-motion notification, so the test can see
        /// the command disabled mid-move and enabled once the move is done.
        /// </summary>
        private static void ExecuteHeldBeforeCallback(DSCASNode node, ICommand command)
        {
            using (var reached = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                // The handler blocks whichever thread raises IsInMotion turning false. The node
                // cannot finish the move until release is set.
                PropertyChangedEventHandler hold = (s, e) =>
                {
                    if (e.PropertyName == nameof(node.IsInMotion) && !node.IsInMotion)
                    {
                        reached.Set();
                        release.Wait();
                    }
                };
                node.PropertyChanged += hold;
                command.Execute(null);
                // Once the held notification is reached, the command must read as disabled.
                ModuleHost.WaitFor(() => reached.IsSet);
                // The handler is removed before release and before the using blocks dispose both
                // events. A later IsInMotion change therefore cannot call Set or Wait on a
                // disposed event.
                node.PropertyChanged -= hold;
                Assert.False(command.CanExecute(null));
                release.Set();
                // Releasing the held thread lets the move finish, after which the command must
                // re-enable.
                ModuleHost.WaitFor(() => command.CanExecute(null));
            }
        }
    }
}
