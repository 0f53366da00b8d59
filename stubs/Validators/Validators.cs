// Replacement for the maker's TAResourcesXAML validated properties (range checks on text a user types).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace CalroVex.TAResourcesXAML.SupportClasses
{
    public enum SampleLocationEnum
    {
        SampleA,
        SampleB,
        SampleC,
        Reference
    }
}

namespace CalroVex.TAResourcesXAML.SupportClasses.Validators
{
    public interface IValidatableProperty : INotifyPropertyChanged, IDisposable
    {
        string Value { get; set; }
        double DoubleValue { get; set; }
        bool HasErrors { get; }
    }

    public interface IValidatablePropertyInclusions : IValidatableProperty
    {
        void SetInclusions(List<double> inclusions);
        void ClearInclusions();
    }

    /// <summary>
    /// A number typed as text, valid when it parses and lies in [minimum, maximum].
    /// </summary>
    public class ValidatableProperty : IValidatableProperty
    {
        private readonly double _minimum;
        private readonly double _maximum;
        private string _value;
        private bool _hasErrors;

        public ValidatableProperty(double minimum, double maximum, double defaultValue)
        {
            _minimum = minimum;
            _maximum = maximum;
            _value = defaultValue.ToString(CultureInfo.InvariantCulture);
            _hasErrors = !IsValid(defaultValue);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Value
        {
            get => _value;
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(DoubleValue));
                Validate();
            }
        }

        public double DoubleValue
        {
            get => double.TryParse(_value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0d;
            set => Value = value.ToString(CultureInfo.InvariantCulture);
        }

        public bool HasErrors => _hasErrors;

        protected void Validate()
        {
            var hasErrors = !double.TryParse(_value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) || !IsValid(number);
            if (hasErrors != _hasErrors)
            {
                _hasErrors = hasErrors;
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        protected virtual bool IsValid(double number)
        {
            return number >= _minimum && number <= _maximum;
        }

        public override string ToString()
        {
            return _value;
        }

        public void Dispose()
        {
            PropertyChanged = null;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A validated value of a variable (its id names the variable whose units it is typed in).
    /// </summary>
    public class ValidatableVariableProperty : ValidatableProperty
    {
        public ValidatableVariableProperty(double minimum, double maximum, double defaultValue, string variableId)
            : base(minimum, maximum, defaultValue)
        {
            VariableId = variableId;
        }

        public string VariableId { get; }
    }

    /// <summary>
    /// A validated value that must also stay out of the values in its inclusions list (e.g. slots other pans hold).
    /// </summary>
    public class ValidatablePropertyInclusions : ValidatableProperty, IValidatablePropertyInclusions
    {
        private List<double> _inclusions;

        public ValidatablePropertyInclusions(double minimum, double maximum, List<double> inclusions, double value)
            : base(minimum, maximum, value)
        {
            _inclusions = inclusions ?? new List<double>();
            Validate();
        }

        public void SetInclusions(List<double> inclusions)
        {
            _inclusions = inclusions ?? new List<double>();
            Validate();
        }

        public void ClearInclusions()
        {
            SetInclusions(null);
        }

        protected override bool IsValid(double number)
        {
            return base.IsValid(number) && (_inclusions == null || !_inclusions.Contains(number));
        }
    }
}
