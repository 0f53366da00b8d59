/*
 * Builds the services that the DSC view model module resolves, registers each one as an instance
 * in a Unity container and publishes that container through the static
 * ContainerProvider.Container. It then creates the module from its assembly-qualified type name
 * and calls Initialize, so the module's view models can be resolved from Container. Message boxes
 * raised through ApplicationService are answered with Answer and recorded in order. Tests in the
 * assembly run one at a time, so no two hosts set the static container at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryDSCCalibrationService;
using CalroVex.PrismUtility;
using Prism.Regions;
using Unity;
using Xunit;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalroVex.MercuryDscViewModels.Tests
{
    /// <summary>
    /// Does the host's part for a test: the container with the stand-ins, the module started by its type name.
    /// The user's answer to every message box is <see cref="Answer"/>; the messages asked are kept in <see cref="Asked"/>, their icons in <see cref="Icons"/>.
    /// </summary>
    internal sealed class ModuleHost
    {
        /// <summary>
        /// Tests here use the defaults: a single-sample instrument that starts connected.
        /// </summary>
        public ModuleHost(bool multiSample = false, bool connected = true,
            MercuryHeatFlowType heatFlowType = MercuryHeatFlowType.DscT4PCellSingle,
            MercuryCoolerTypeEnum coolerType = MercuryCoolerTypeEnum.Rcs90)
        {
            Instrument = new DSCInstrument(multiSample, connected, heatFlowType, coolerType);
            // Asked and Icons get one entry each per message box, in the same order, so the same
            // index pairs a message with its icon. The answer is Answer whatever buttons were
            // offered.
            ApplicationService = new ApplicationService((caption, message, buttons, icon) =>
            {
                lock (Asked)
                {
                    Asked.Add(message);
                    Icons.Add(icon);
                }

                return Answer;
            });
            Notifications = new NotificationService();
            // The order matters: Units and TestService need ApplicationService, and Calibration
            // needs Instrument, so these are built after them.
            Units = new UnitsService(ApplicationService.VariablesHandler);
            TestService = new TestService(ApplicationService);
            Calibration = new DscCalibrationService(Instrument);

            Container = new UnityContainer();
            // Because they are registered as instances, every resolve returns these same objects,
            // and a test can see a view model's effects through the host's properties.
            Container.RegisterInstance<IMercuryInstrument>(Instrument);
            Container.RegisterInstance<IApplicationService>(ApplicationService);
            Container.RegisterInstance<INotificationService>(Notifications);
            Container.RegisterInstance<IUnitsService>(Units);
            Container.RegisterInstance<ISignalsService>(new SignalsService());
            Container.RegisterInstance<ITestService>(TestService);
            Container.RegisterInstance<ICalibrationService>(Calibration);
            Container.RegisterInstance<IRegionManager>(Regions);
            ContainerProvider.Container = Container;

            // With throwOnError set to true, Type.GetType throws when the assembly or the type is
            // not found, so the host fails to build instead of going on without the module.
            var module = (CalroVex.PrismUtility.Module)Activator.CreateInstance(
                Type.GetType("CalroVex.MercuryDscViewModels.Module, CalroVex.MercuryDscViewModels", true));
            module.Initialize();
        }

        public UnityContainer Container { get; }
        public DSCInstrument Instrument { get; }
        public ApplicationService ApplicationService { get; }
        public NotificationService Notifications { get; }
        public UnitsService Units { get; }
        public TestService TestService { get; }
        public DscCalibrationService Calibration { get; }
        /// <summary>
        /// Property initialisers run before the constructor body, so Regions, Asked and Icons
        /// already exist when they are registered or captured above.
        /// </summary>
        public RegionManager Regions { get; } = new RegionManager();
        /// <summary>
        /// Defaults to Yes, so confirmation prompts are accepted unless a test sets No.
        /// </summary>
        public DialogResult Answer { get; set; } = DialogResult.Yes;
        public List<string> Asked { get; } = new List<string>();
        public List<MessageBoxIcon> Icons { get; } = new List<MessageBoxIcon>();

        public T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        public bool Logged(NotificationLevel level, ushort id)
        {
            // True when any notification logged so far has both the given level and the given id.
            return Notifications.Snapshot().Any(entry => entry.Level == level && entry.Id == id);
        }

        /// <summary>
        /// Waits (pumping this thread's dispatcher) until the condition holds; fails after five seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            // The condition is checked before the first pump, so a condition that already holds
            // returns at once.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out waiting for the condition");
                var frame = new DispatcherFrame();
                // The frame ends when this Background-priority item runs, so PushFrame first runs
                // the higher-priority work already queued on this thread. After that the loop
                // sleeps 10 ms and tests the condition again, until 5000 ms have gone by.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(10);
            }
        }
    }
}
