namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// The view that shows the configurator: it navigates its browser to the view model's Address.
    /// </summary>
    public interface IWebApplicationView
    {
        void NavigateToAddress();
    }
}
