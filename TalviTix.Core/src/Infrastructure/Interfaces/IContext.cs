namespace TalviTix.Infrastructure.Interfaces
{
    /// <summary>
    /// The platform's context: shows and hides the progress dialog.
    /// </summary>
    public interface IContext
    {
        void ShowProgressDialog(string message);
        void HideProgressDialog();
    }
}
