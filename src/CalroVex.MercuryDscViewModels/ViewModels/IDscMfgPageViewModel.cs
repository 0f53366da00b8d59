/*
 * Declares the manufacturing page contract: an apply command and a settable DSCInstrumentSettings
 * object.
 */
using System.Windows.Input;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentSupport;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryDscViewModels.ViewModels
{
    public interface IDscMfgPageViewModel : IViewModel<IMercuryInstrument>
    {
        ICommand ApplyCommand { get; }
        DSCInstrumentSettings Settings { get; set; }
    }
}
