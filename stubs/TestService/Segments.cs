// Replacement for the maker's test segments: a ramp and an isotherm with their limits and validation.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonTestService.Enums;
using CalroVex.MercuryCommonUnitsService;

namespace CalroVex.MercuryCommonTestService.Model
{
    /// <summary>
    /// A ramp: Value is the rate in °C/min, Value2 the temperature in °C the ramp ends at.
    /// </summary>
    public class RampSegment : ISegment, INotifyPropertyChanged
    {
        private double _value;
        private double _value2;
        private double _minValue = 0.01;
        private double _maxValue = 200;
        private double _minValue2 = -180;
        private double _maxValue2 = 725;
        private bool _hasErrors;

        public event PropertyChangedEventHandler PropertyChanged;

        public SegmentType Type => SegmentType.Ramp;

        public double Value
        {
            get => _value;
            set
            {
                SetProperty(ref _value, value);
                ValidateProperties();
            }
        }

        public double Value2
        {
            get => _value2;
            set
            {
                SetProperty(ref _value2, value);
                ValidateProperties();
            }
        }

        public double MinValue
        {
            get => _minValue;
            set => SetProperty(ref _minValue, value);
        }

        public double MaxValue
        {
            get => _maxValue;
            set => SetProperty(ref _maxValue, value);
        }

        public double MinValue2
        {
            get => _minValue2;
            set => SetProperty(ref _minValue2, value);
        }

        public double MaxValue2
        {
            get => _maxValue2;
            set => SetProperty(ref _maxValue2, value);
        }

        public bool HasErrors
        {
            get => _hasErrors;
            set => SetProperty(ref _hasErrors, value);
        }

        public void ValidateProperties()
        {
            HasErrors = _value < _minValue || _value > _maxValue || _value2 < _minValue2 || _value2 > _maxValue2;
        }

        public object Clone()
        {
            var copy = (RampSegment)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// An isotherm: Value is its length in minutes.
    /// </summary>
    public class IsoThermalSegment : ISegment, INotifyPropertyChanged
    {
        private double _value;
        private double _minValue;
        private double _maxValue = 1440;
        private bool _hasErrors;

        // The units service and the instrument are taken for the maker's signature; minutes need neither.
        public IsoThermalSegment(IUnitsService unitsService, IMercuryInstrument instrument, double value)
        {
            _value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SegmentType Type => SegmentType.Isothermal;

        public double Value
        {
            get => _value;
            set
            {
                SetProperty(ref _value, value);
                ValidateProperties();
            }
        }

        public double MinValue
        {
            get => _minValue;
            set => SetProperty(ref _minValue, value);
        }

        public double MaxValue
        {
            get => _maxValue;
            set => SetProperty(ref _maxValue, value);
        }

        public bool HasErrors
        {
            get => _hasErrors;
            set => SetProperty(ref _hasErrors, value);
        }

        public void ValidateProperties()
        {
            HasErrors = _value < _minValue || _value > _maxValue;
        }

        public object Clone()
        {
            var copy = (IsoThermalSegment)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
