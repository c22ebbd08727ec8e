namespace UserCenter
{
    /// <summary>
    /// A page shown in the root's frame. Before the root navigates away it asks the page whether it may
    /// leave: false keeps the page (e.g. unsaved input), and the model then ignores the back button too.
    /// </summary>
    public interface IPageContext
    {
        bool ConfirmExit();
    }
}
