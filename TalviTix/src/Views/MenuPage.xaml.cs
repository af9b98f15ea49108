namespace TalviTix.Views
{
	using Xamarin.Forms;

	public partial class MenuPage : ContentPage
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuPage"/> class.
		/// </summary>
		public MenuPage()
		{
			// Loads the XAML layout; bindings depend on an externally assigned BindingContext.
			this.InitializeComponent();
		}

	}
}
