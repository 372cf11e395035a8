namespace Dash.Data.Models.Interfaces
{
    /// <summary>
    /// A tab's view that lives inside the main page and is told when it is shown and hidden.
    /// </summary>
    public interface IFragmentPage
    {
        bool IsPageVisible { get; }

        void OnAppearing();

        void OnDisappearing();
    }
}
