// Stands in for Syncfusion's WPF helpers DelegateCommand, NotificationObject and the
// ToObservableCollection extension, which are not served. Only the members the callers use.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Syncfusion.Windows.Shared
{
    /// <summary>An ICommand running the given actions; WPF asks CanExecute again on its usual requery.</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);
    }

    /// <summary>Base for bindable objects: RaisePropertyChanged raises PropertyChanged.</summary>
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Syncfusion.Data.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>Copies the sequence, in its order, into a new ObservableCollection.</summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
    }
}
