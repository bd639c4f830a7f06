using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DE.Zalritec.Torderel.CommonUI.Utils
{
    /// <summary>
    /// Base of bindable models; OnPropertyChanged(null) tells bindings that every property changed.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
