/// <summary>
/// A view of one model: its controller binds it and calls UpdateView with the current model.
/// </summary>
public interface IView<T>
{
    Controller<T> Controller { get; set; }

    void UpdateView(T model);
}
