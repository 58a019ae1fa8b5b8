using System.ComponentModel;

namespace Manager.ViewModels
{
    /// <summary>
    /// Base of every view model: tells the views' bindings that a property has changed.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by <see cref="NotifyPropertyChanged"/>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells the bindings that the property named <paramref name="a_property_name"/> has changed.
        /// </summary>
        protected void NotifyPropertyChanged(string a_property_name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(a_property_name));
        }
    }
}
