using System.Collections.Generic;
using System.ComponentModel;

namespace Melrilix.ComponentModel
{
  /// <summary>Base of bindable objects: raises PropertyChanging and PropertyChanged.</summary>
  public abstract class ObservableObject : INotifyPropertyChanging, INotifyPropertyChanged
  {
    public event PropertyChangingEventHandler PropertyChanging;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanging(string propertyName)
    {
      PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }

    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>Stores value when it differs from field, raising both events; true when it changed.</summary>
    protected bool UpdateIfDifferent<T>(ref T field, T value, string propertyName)
    {
      if (EqualityComparer<T>.Default.Equals(field, value)) return false;
      OnPropertyChanging(propertyName);
      field = value;
      OnPropertyChanged(propertyName);
      return true;
    }
  }
}
