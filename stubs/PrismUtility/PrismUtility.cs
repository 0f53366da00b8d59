// Replacement for the maker's PrismUtility library: module registration, view-model base and commands over one Unity container.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;
using Unity;
using Unity.Lifetime;

namespace CalroVex.PrismUtility
{
    /// <summary>
    /// Holds the one container that the host hands over; modules register into it and view models resolve from it.
    /// </summary>
    public static class ContainerProvider
    {
        public static IUnityContainer Container { get; set; }
    }

    public abstract class Module
    {
        public abstract void Initialize();

        protected void Register<TInterface, TImplementation>(bool singleton)
            where TImplementation : TInterface
        {
            if (singleton)
            {
                ContainerProvider.Container.RegisterType<TInterface, TImplementation>(new ContainerControlledLifetimeManager());
            }
            else
            {
                ContainerProvider.Container.RegisterType<TInterface, TImplementation>();
            }
        }
    }

    public interface IViewModel<T>
    {
    }

    public abstract class ViewModel<T> : IViewModel<T>, INotifyPropertyChanged, IDisposable
    {
        protected ViewModel()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
            Model = Resolve<T>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Model { get; }

        public Dispatcher Dispatcher { get; }

        protected TService Resolve<TService>()
        {
            return ContainerProvider.Container.Resolve<TService>();
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<TValue>(TValue value, ref TValue field, Expression<Func<TValue>> property)
        {
            field = value;
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        public virtual void Dispose()
        {
        }
    }

    internal interface ICanExecuteChangedRaiser
    {
        void RaiseCanExecuteChanged();
    }

    public class StrongDelegateCommand<T> : ICommand, ICanExecuteChangedRaiser
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public StrongDelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class StrongDelegateCommandHelper
    {
        /// <summary>
        /// Raises CanExecuteChanged on the dispatcher's thread (directly when already there).
        /// </summary>
        public static void ReEvaluateCanExecutCommand(ICommand command, Dispatcher dispatcher)
        {
            if (!(command is ICanExecuteChangedRaiser raiser))
            {
                return;
            }

            if (dispatcher == null || dispatcher.CheckAccess())
            {
                raiser.RaiseCanExecuteChanged();
            }
            else
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)raiser.RaiseCanExecuteChanged);
            }
        }
    }
}
