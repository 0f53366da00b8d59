/*
 * Holds the delta-T filter signal settings in bindable form. PopulateFromResponse copies a
 * get-response into the properties, and PopulateSetFromThis builds a set command from the current
 * property values. Both methods copy the same nine fields (the signal id, six coefficients, the
 * calibration factor and the lower limit), so a field added to one must also be added to the
 * other, or it will be lost on the way from response to command.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;

namespace CalroVex.MercuryDscViewModels.ViewModels
{
    public class DeltaTFilterConstantBindable : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing fields are not validated: any float value, including NaN, is stored and
        /// passed on to the set command.
        /// </summary>
        private DSCSignalIds _selectedSignal;
        private float _low0;
        private float _low1;
        private float _med0;
        private float _med1;
        private float _high0;
        private float _high1;
        private float _calibrationFactor;
        private float _lowerLimit;

        public DeltaTFilterConstantBindable()
        {
        }

        /// <summary>
        /// Assigns through the properties, so one call raises nine PropertyChanged events, one for
        /// each field. A null response throws on the first access.
        /// </summary>
        public void PopulateFromResponse(DSCCmdGetDeltaTFilterSignalResponse response)
        {
            SelectedSignal = response.SelectedSignal;
            Low0 = response.Low0;
            Low1 = response.Low1;
            Med0 = response.Med0;
            Med1 = response.Med1;
            High0 = response.High0;
            High1 = response.High1;
            CalibrationFactor = response.CalibrationFactor;
            LowerLimit = response.LowerLimit;
        }

        /// <summary>
        /// Builds a new command on every call from the values as they are now. Later edits to this
        /// object do not change a command that was already returned.
        /// </summary>
        public DSCCmdSetDeltaTFilterSignalCommand PopulateSetFromThis()
        {
            return new DSCCmdSetDeltaTFilterSignalCommand()
            {
                SelectedSignal = SelectedSignal,
                Low0 = Low0,
                Low1 = Low1,
                Med0 = Med0,
                Med1 = Med1,
                High0 = High0,
                High1 = High1,
                CalibrationFactor = CalibrationFactor,
                LowerLimit = LowerLimit,
            };
        }
        public DSCSignalIds SelectedSignal
        {
            get => _selectedSignal;
            // The setter raises PropertyChanged even when the new value equals the old one; the
            // other properties work the same way.
            set
            {
                _selectedSignal = value;
                OnPropertyChanged(nameof(SelectedSignal));
            }
        }
        public float Low0
        {
            get => _low0;
            set
            {
                _low0 = value;
                OnPropertyChanged(nameof(Low0));
            }
        }
        public float Low1
        {
            get => _low1;
            set
            {
                _low1 = value;
                OnPropertyChanged(nameof(Low1));
            }
        }
        public float Med0
        {
            get => _med0;
            set
            {
                _med0 = value;
                OnPropertyChanged(nameof(Med0));
            }
        }
        public float Med1
        {
            get => _med1;
            set
            {
                _med1 = value;
                OnPropertyChanged(nameof(Med1));
            }
        }
        public float High0
        {
            get => _high0;
            set
            {
                _high0 = value;
                OnPropertyChanged(nameof(High0));
            }
        }
        public float High1
        {
            get => _high1;
            set
            {
                _high1 = value;
                OnPropertyChanged(nameof(High1));
            }
        }
        public float CalibrationFactor
        {
            get => _calibrationFactor;
            set
            {
                _calibrationFactor = value;
                OnPropertyChanged(nameof(CalibrationFactor));
            }
        }

        public float LowerLimit
        {
            get => _lowerLimit;
            set
            {
                _lowerLimit = value;
                OnPropertyChanged(nameof(LowerLimit));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call means raising the event does nothing when there are no
        /// subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
