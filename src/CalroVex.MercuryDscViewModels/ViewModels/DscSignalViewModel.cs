/*
 * Keeps a DSC instrument's list of selectable real-time signals current by rebuilding it whenever
 * the PCA's IsEnabled or the FEP's CoolerType changes. The constructor subscribes to both
 * property-changed events, and Dispose removes those handlers after the base cleanup.
 * GetInstrumentList refills the shared signal list under a lock from the model's signals for the
 * current user level, filtering multi-sample instruments by heat-flow type, and then reapplies the
 * user's saved list.
 */
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Linq;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonPublicInterfaces;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonViewModels.ViewModel;
namespace CalroVex.MercuryDscViewModels.ViewModels
{
    public class DscSignalViewModel : SignalViewModel
    {
        /// <summary>
        /// Model must already hold a DSCInstrument when this body runs, since any other type makes
        /// the cast throw.
        /// </summary>
        public DscSignalViewModel()
        {
            ((DSCInstrument)Model).PCA.PropertyChanged +=
                PcaOnPropertyChanged;
            ((DSCInstrument)Model).FEP.PropertyChanged +=
                FepOnPropertyChanged;
        }

        private void PcaOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only IsEnabled changes trigger a rebuild, and other PCA notifications are ignored.
            if(propertyChangedEventArgs.PropertyName=="IsEnabled")
            {
                GetInstrumentList();
            }
        }

        private void FepOnPropertyChanged(object sender,
            PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "CoolerType")
            {
                GetInstrumentList();
            }
        }
        protected override void GetInstrumentList()
        {
            // The list is cleared and refilled inside one lock, so other code taking the same lock
            // never sees a half-built list.
            lock (_instrumentSignalsLock)
            {
                _instSignalList.Clear();
                // The candidate signals depend on the current user level.
                foreach (MercuryRealTimeSignal signal in this.Model.GetRealTimeSignalList(_applicationService.UserLevel))
                {
                    if (_signalsService.ContainsKey(Model.GetInstrumentType, signal))
                    {
                        // A multi-sample instrument keeps a signal only if its metadata lists no
                        // heat-flow type (null or empty) or includes Total, so a signal tagged
                        // only with another type is dropped.
                        if (((DSCInstrument)this.Model).IsMultiSample)
                        {
                            IMercuryVariable signalData = _signalsService.Find(MercuryInstrumentTypes.MercuryDSC, signal);
                            IMercuryDSCVariableAssociations variableAssociations = (IMercuryDSCVariableAssociations)signalData.MetaData;
                            if (variableAssociations.HeatFlowType == null ||
                                variableAssociations.HeatFlowType.Count == 0)
                            {
                                _instSignalList.Add(signal);
                            }
                            else if(variableAssociations.HeatFlowType
                                .Contains(MercuryHeatFlowType.Total))
                            {
                                _instSignalList.Add(signal);
                            }
                        }
                        else
                        {
                            _instSignalList.Add(signal);
                        }
                    }
                    //RawSignal1, 2 and 3 were not included in the _signalsService.Find()
                    else if (signal == MercuryRealTimeSignal.RawSignal1 ||
                             signal == MercuryRealTimeSignal.RawSignal2 ||
                             signal == MercuryRealTimeSignal.RawSignal3 ||
                             signal == MercuryRealTimeSignal.SampleFlow ||
                             signal == MercuryRealTimeSignal.ReferenceFlow ||
                             signal == MercuryRealTimeSignal.InnerFlow)
                    {
                        // These six signals are listed even without a service entry, and they skip
                        // the multi-sample heat-flow filter.
                        _instSignalList.Add(signal);
                    }
                }
            }
            // This runs after the lock is released and reapplies the user's saved selection to the
            // rebuilt list.
            LoadUserSavedList();
        }

        public override void Dispose()
        {
            // The handlers are detached so that PCA or FEP changes no longer rebuild the list of a
            // disposed view model.
            base.Dispose();
            ((DSCInstrument)Model).PCA.PropertyChanged -=
                PcaOnPropertyChanged;
            ((DSCInstrument)Model).FEP.PropertyChanged -=
                FepOnPropertyChanged;
        }
    }
}
