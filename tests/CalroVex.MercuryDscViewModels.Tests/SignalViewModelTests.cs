/*
 * Checks which real-time signals the signal view model offers and when it rebuilds that list. Each
 * test resolves the view model from a module host at a set user level; the second also changes
 * instrument settings before and after disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonViewModels.ViewModel;
using Xunit;
using static CalroVex.InstrumentSupport.MercuryRealTimeSignal;

namespace CalroVex.MercuryDscViewModels.Tests
{
    public class SignalViewModelTests
    {
        [Theory]
        [InlineData(false, 1, new[] { RawSignal1, RawSignal2, RawSignal3 })]
        [InlineData(true, 3, new[] { HeatFlow, HeatFlowA, HeatFlowB, HeatFlowC, DeltaT })]
        public void J22_SignalsForTheInstrumentAndTheUserLevel(bool multi, int userLevel, MercuryRealTimeSignal[] missing)
        {
            var host = new ModuleHost(multi);
            host.ApplicationService.UserLevel = userLevel;

            var vm = (SignalViewModel)host.Resolve<ISignalViewModel>();

            // Expected signals are all enum values except the case's missing ones, in enum order.
            Assert.Equal(Enum.GetValues(typeof(MercuryRealTimeSignal)).Cast<MercuryRealTimeSignal>().Except(missing), vm.Signals);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J22_RebuiltWhenThePcaIsEnabledOrTheCoolerChangesUntilDisposed(bool pca)
        {
            var host = new ModuleHost();
            var vm = (SignalViewModel)host.Resolve<ISignalViewModel>();
            // Both changes flip a value with XOR, so each call is a change whatever the starting
            // state.
            Action change = pca ? (Action)(() => host.Instrument.PCA.IsEnabled ^= true)
                : () => ((DSCFEPNode)host.Instrument.FEP).CoolerType ^= MercuryCoolerTypeEnum.Quench;
            vm.SavedSignals = new List<MercuryRealTimeSignal> { RawSignal2, HeatFlow };
            host.ApplicationService.UserLevel = 3;
            // Raising the level alone leaves RawSignal2 out.
            Assert.DoesNotContain(RawSignal2, vm.Signals);

            change();

            Assert.Contains(RawSignal2, vm.Signals);
            // The rebuild reselects the saved signals in their saved order.
            Assert.Equal(new List<MercuryRealTimeSignal> { RawSignal2, HeatFlow }, vm.SelectedSignals);

            vm.Dispose();
            host.ApplicationService.UserLevel = 1;
            change();
            // RawSignal2 remaining after a change at level 1 shows disposal stopped the rebuilds.
            Assert.Contains(RawSignal2, vm.Signals);
        }
    }
}
