/*
 * Hooks the controller's OnModelChanged to the current model's PropertyChanged, so any property
 * change refreshes all views, and moves that subscription whenever the model is replaced.
 */
using System;
using System.ComponentModel;

public class NotifyPropertyChangedController<T> :
    Controller<T>
    where T : INotifyPropertyChanged
{
    public override T Model {
        get {
            return base.Model;
        }
        set {
            if (this.Model != null) {
                if (this.Model.Equals(value)) {
                    return;
                }
                // Unhooking before the swap stops the old model from still refreshing these views.
                this.Model.PropertyChanged -= OnModelChanged;
            }
            base.Model = value;
            if (this.Model != null) {
                this.Model.PropertyChanged += OnModelChanged;
            }
        }
    }
    public NotifyPropertyChangedController () : base() { }
    public NotifyPropertyChangedController (T model, params IView<T>[] view) : base(model, view) { }

}
