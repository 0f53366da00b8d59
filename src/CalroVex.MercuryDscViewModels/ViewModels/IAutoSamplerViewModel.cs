/*
 * Declares the auto-sampler panel contract over IMercuryInstrument: eight read-only commands, four
 * settable pan-number inputs and three read-only display strings.
 */
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;
using CalroVex.TAResourcesXAML.SupportClasses.Validators;

namespace CalroVex.MercuryDscViewModels.ViewModels
{
    public interface IAutoSamplerViewModel : IViewModel<IMercuryInstrument>
    {
        ICommand LidCommand { get; }
        ICommand ResetCommand { get; }
        ICommand SCommand { get; }
        ICommand RCommand { get; }
        ICommand SettingsCommand { get; }
        ICommand TrayConfigCommand { get; }
        ICommand LoadSamplePanNumberCommand { get; }
        ICommand LoadReferencePanNumberCommand { get; }

        /// <summary>
        /// The sample pan number comes in three variants, including the B and C suffixes, while the
        /// reference pan has one; all four are typed IValidatablePropertyInclusions.
        /// </summary>
        IValidatablePropertyInclusions LoadSamplePanNumber { get; set; }
        IValidatablePropertyInclusions LoadSamplePanNumberB { get; set; }
        IValidatablePropertyInclusions LoadSamplePanNumberC { get; set; }
        IValidatablePropertyInclusions LoadReferencePanNumber { get; set; }

        string LidState { get; }
        string UnloadSampleTooltip { get; }
        string UnloadReferenceTooltip { get; }
    }
}
