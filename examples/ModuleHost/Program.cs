// The host's part: builds the container with the stand-ins, starts the module by its type name as Prism's
// module loader does, then resolves every view model it registered and prints a few of their readouts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryDSCCalibrationService;
using CalroVex.MercuryDscViewModels.ViewModels;
using CalroVex.PrismUtility;
using Prism.Regions;
using Unity;

namespace ModuleHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var instrument = new DSCInstrument(false, true, MercuryHeatFlowType.DscT4PCellSingle, MercuryCoolerTypeEnum.Rcs90);
            // The delegate takes caption before message, while MessageBox.Show takes the text
            // first, so the two are swapped when forwarded.
            var applicationService = new ApplicationService((caption, message, buttons, icon) =>
                MessageBox.Show(message, caption, buttons, icon));

            var container = new UnityContainer();
            container.RegisterInstance<IMercuryInstrument>(instrument);
            container.RegisterInstance<IApplicationService>(applicationService);
            container.RegisterInstance<INotificationService>(new NotificationService());
            container.RegisterInstance<IUnitsService>(new UnitsService(applicationService.VariablesHandler));
            container.RegisterInstance<ISignalsService>(new SignalsService());
            container.RegisterInstance<ITestService>(new TestService(applicationService));
            container.RegisterInstance<ICalibrationService>(new DscCalibrationService(instrument));
            container.RegisterInstance<IRegionManager>(new RegionManager());
            ContainerProvider.Container = container;

            // This snapshot of the host's registered types is taken before the module runs, so any
            // type added afterward counts as the module's.
            var hostTypes = new HashSet<Type>(container.Registrations.Select(registration => registration.RegisteredType));
            // With throwOnError true, a type name that cannot be resolved throws rather than
            // giving null. CreateInstance needs a public parameterless constructor, and the cast
            // throws if the type is not a CalroVex.PrismUtility.Module.
            var module = (CalroVex.PrismUtility.Module)Activator.CreateInstance(
                Type.GetType("CalroVex.MercuryDscViewModels.Module, CalroVex.MercuryDscViewModels", true));
            module.Initialize();

            // Keeps only the registrations whose type is missing from the snapshot, so a type the
            // module registers again over one the host already registered is not listed.
            var registered = container.Registrations.Where(registration => !hostTypes.Contains(registration.RegisteredType)).ToList();
            Console.WriteLine($"The module registered {registered.Count} view models:");
            foreach (var registration in registered)
            {
                // Resolving here builds each view model, so a constructor that throws ends the run
                // at this line; the right-hand name is the concrete type the container returned.
                Console.WriteLine($"  {registration.RegisteredType.Name} -> {container.Resolve(registration.RegisteredType).GetType().Name}");
            }

            // Entry n-1 holds signal n for n from 1 to 20. The entry whose number equals the
            // temperature signal's int value gets 36.5 and the others get 0, so a value of 3 would
            // give 0, 0, 36.5, 0 and so on, while a value outside 1 to 20 leaves every entry 0.
            instrument.FeedRealTimeSignals(Enumerable.Range(1, 20).Select(signal => signal == instrument.GetTemperatureEnum() ? 36.5f : 0f).ToList());
            var general = container.Resolve<IGeneralViewModel>();
            Console.WriteLine($"Temperature: {general.TemperatureReading}");
            Console.WriteLine($"Lid: {general.LidState}");
            Console.WriteLine($"Cooler: {general.CoolerButtonText}, {general.CoolerState}");
            Console.WriteLine($"Gas: {general.GasLabel} {general.GasFlow}");
        }
    }
}
