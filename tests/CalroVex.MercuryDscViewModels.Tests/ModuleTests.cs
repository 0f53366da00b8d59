/*
 * Checks that the DSC view model module, once ModuleHost has initialised it, maps each of nineteen
 * view model contracts to its implementation class. It also checks that resolving a contract twice
 * gives the same object.
 */
using CalroVex.MercuryCommonViewModels.ViewModel;
using CalroVex.MercuryDscViewModels.ViewModels;
using CalroVex.MercuryDscViewModels.ViewModels.Calibrations;
using CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations;
using Unity;
using Xunit;

namespace CalroVex.MercuryDscViewModels.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void J01_InitializeRegistersEveryViewModelAsASingleton()
        {
            // The host's constructor has already run the module's Initialize, so the container
            // holds the module's registrations.
            var host = new ModuleHost();
            // Only these pairs are checked, and any other registration the module makes is not
            // examined.
            var expected = new[]
            {
                (typeof(ISignalViewModel), typeof(DscSignalViewModel)),
                (typeof(IStatusViewModel), typeof(StatusViewModel)),
                (typeof(IGeneralViewModel), typeof(GeneralViewModel)),
                (typeof(IAutoSamplerViewModel), typeof(AutoSamplerViewModel)),
                (typeof(IFormViewModel), typeof(FormViewModel)),
                (typeof(IQueuedViewModel), typeof(QueuedViewModel)),
                (typeof(IAutoCalibrationTabViewModel), typeof(AutoCalibrationTabViewModel)),
                (typeof(ICellConditioningAutoCalViewModel), typeof(CellConditioningAutoCalViewModel)),
                (typeof(IBaselineConditioningAutoCalViewModel), typeof(BaselineConditioningAutoCalViewModel)),
                (typeof(ITzeroAutoCalViewModel), typeof(TzeroAutoCalViewModel)),
                (typeof(IT1AutoCalViewModel), typeof(T1AutoCalViewModel)),
                (typeof(ICellConstantAutoCalViewModel), typeof(CellConstantAutoCalViewModel)),
                (typeof(ITempAutoCalViewModel), typeof(TempAutoCalViewModel)),
                (typeof(IDirectHeatCpAutoCalViewModel), typeof(DirectHeatCpAutoCalViewModel)),
                (typeof(IMdscHeatCpAutoCalViewModel), typeof(MdscHeatCpAutoCalViewModel)),
                (typeof(IStabilizationViewModel), typeof(StabilizationViewModel)),
                (typeof(IDscServicePageViewModel), typeof(DscServicePageViewModel)),
                (typeof(IDscMfgPageViewModel), typeof(DscMfgPageViewModel)),
                (typeof(IDscCalibrationDataTabViewModel), typeof(DscCalibrationDataTabViewModel)),
            };

            foreach (var (contract, implementation) in expected)
            {
                var viewModel = host.Container.Resolve(contract);
                // Assert.IsType requires the exact class, so a subclass of the implementation
                // would fail.
                Assert.IsType(implementation, viewModel);
                // Reference equality on a second resolve holds only if the container hands out one
                // shared instance for the contract.
                Assert.Same(viewModel, host.Container.Resolve(contract));
            }
        }
    }
}
