/*
 * Declares the general instrument panel contract over IMercuryInstrument. It has ten read-only
 * commands, a settable validatable standby temperature and a settable gas selection with its list.
 * It also exposes read-only strings for readings, states, units and tooltips.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.PrismUtility;
using CalroVex.TAResourcesXAML.SupportClasses.Validators;

namespace CalroVex.MercuryDscViewModels.ViewModels
{
    public interface IGeneralViewModel : IViewModel<IMercuryInstrument>
    {
        ICommand CoolerToggleCommand { get; }
        ICommand StandbyTemperatureSetCommand { get; }
        ICommand FlowrateSetCommand { get; }
        ICommand LidCommand { get; }
        ICommand EventCommand { get; }
        ICommand AirCoolCommand { get; }
        ICommand SettingsCommand { get; }
        ICommand ShutterCommand { get; }
        ICommand FillLnpCommand { get; }
        ICommand HeatPowerCommand { get; }

        IValidatableProperty StandbyTemperature { get; set; }

        string StandByUnits { get; }
        string FlangeTemperature { get; }

        /// <summary>
        /// GdmList is a read-only list of MercurySampleGasInputState-to-string pairs, the same enum
        /// type that SelectedGas holds.
        /// </summary>
        MercurySampleGasInputState SelectedGas { get; set; }
        List<KeyValuePair<MercurySampleGasInputState, string>> GdmList { get; }

        string GasLabel { get; }
        string GasFlow { get; }
        string BasePurgeFlow { get;  }
        string FlowRateUnits { get; }

        string CoolerState { get; }
        string CurrentCooler { get; }
        string TemperatureReading { get; }
        string LidState { get; }
        string AirCoolStateToolTip { get; }
        string CoolerToolTip { get; }
        string EventToolTip { get; }
        string Event2ToolTip { get; }

        /// <summary>
        /// Read-only, unlike StandbyTemperature, which is also an IValidatableProperty but can be
        /// set.
        /// </summary>
        IValidatableProperty GDMFlowControlInput { get; }

        string ShutterToolTip { get; }

        string Ln2pFillToolTip { get; }

        string CoolerButtonText { get; }
        /// <summary>
        /// Read-only here, while ITzeroAutoCalViewModel exposes its ApplicationService as settable.
        /// </summary>
        IApplicationService ApplicationService { get; }
    }
}
