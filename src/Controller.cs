/*
 * Keeps one model and a list of views: each added view is linked back to this controller and shown
 * the current model, and either OnModelChanged overload pushes the model to every registered view.
 * Setting Model by itself does not refresh any view.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;


public class Controller<T>
{
    public Controller () {
        Views = new List<IView<T>>();
    }

    /// <summary>
    /// A null view array leaves the list empty; Model is assigned before views are added so each
    /// view's first UpdateView already sees it.
    /// </summary>
    public Controller (T model, params IView<T>[] view) {
        this.Model = model;
        this.Views = new List<IView<T>>();
        if (view != null) {
            for (int i = 0; i < view.Length; i++) {
                this.AddView(view[i]);
            }
        }
    }

    private T _model;
    public virtual T Model {
        get {
            return this._model;
        }
        set {
            if (_model != null && _model.Equals(value))
                return;
            this._model = value;
        }
    }

    protected List<IView<T>> Views { get; set; }

    public void AddView(IView<T> view) {
        view.Controller = this;
        view.UpdateView(Model);
        this.Views.Add(view);
    }

    public void RemoveView(IView<T> view) {
        view.Controller = null;
        this.Views.Remove(view);
    }

    protected void OnModelChanged () {
        for (int i = 0; i < Views.Count; i++) {
            Views[i].UpdateView(this.Model);
        }

    }

    protected void OnModelChanged (object sender, PropertyChangedEventArgs e) {
        for (int i = 0; i < Views.Count; i++) {
            Views[i].UpdateView(this.Model);
        }

    }
}
