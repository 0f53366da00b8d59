/*
 * Maps the DSC instrument's view-model interfaces to their concrete classes when the module
 * initializes, using the Register helper inherited from the shared Prism utility module base. The
 * mappings cover general screen view models, the auto-calibration tab with its calibration step
 * view models, and service and manufacturing pages.
 */
namespace CalroVex.MercuryDscViewModels
{
    using CalroVex.MercuryCommonViewModels.ViewModel;
    using CalroVex.MercuryDscViewModels.ViewModels;
    using CalroVex.MercuryDscViewModels.ViewModels.Calibrations;
    using CalroVex.MercuryDscViewModels.ViewModels.Calibrations.AutoCalibrations;
    using CalroVex.PrismUtility;


    /// <summary>
    /// Inherits the Register helper used below from the shared base module.
    /// </summary>
    internal class Module : CalroVex.PrismUtility.Module
    {
        /// <summary>
        /// Every mapping is made in this one override, so a new DSC view-model interface needs a
        /// line here to be registered by this module.
        /// </summary>
        public override void Initialize()
        {
            // Every registration passes true; that flag's meaning is defined in the base module's
            // Register, so new entries should match it.
            this.Register<ISignalViewModel, DscSignalViewModel>(true);
            this.Register<IStatusViewModel, StatusViewModel>(true);
            this.Register<IGeneralViewModel, GeneralViewModel>(true);
            this.Register<IAutoSamplerViewModel, AutoSamplerViewModel>(true);
            this.Register<IFormViewModel, FormViewModel>(true);
            this.Register<IQueuedViewModel, QueuedViewModel>(true);

            // Dsc instrument specific auto calibration
            this.Register<IAutoCalibrationTabViewModel, AutoCalibrationTabViewModel>(true);

            // Auto calibration model
            this.Register<ICellConditioningAutoCalViewModel, CellConditioningAutoCalViewModel>(true);
            this.Register<IBaselineConditioningAutoCalViewModel, BaselineConditioningAutoCalViewModel>(true);
            this.Register<ITzeroAutoCalViewModel, TzeroAutoCalViewModel>(true);
            this.Register<IT1AutoCalViewModel, T1AutoCalViewModel>(true);
            this.Register<ICellConstantAutoCalViewModel, CellConstantAutoCalViewModel>(true);
            this.Register<ITempAutoCalViewModel, TempAutoCalViewModel>(true);
            this.Register<IDirectHeatCpAutoCalViewModel, DirectHeatCpAutoCalViewModel>(true);
            this.Register<IMdscHeatCpAutoCalViewModel, MdscHeatCpAutoCalViewModel>(true);
            this.Register<IStabilizationViewModel, StabilizationViewModel>(true);

            // Service
            this.Register<IDscServicePageViewModel, DscServicePageViewModel>(true);
            this.Register<IDscMfgPageViewModel, DscMfgPageViewModel>(true);

            // The calibration data tab is registered on its own, apart from the auto-calibration
            // steps.
            this.Register<IDscCalibrationDataTabViewModel, DscCalibrationDataTabViewModel>(true);
        }
    }
}
