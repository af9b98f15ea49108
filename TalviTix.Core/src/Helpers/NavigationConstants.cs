/*
 * Collects route strings for navigation: some are absolute URIs that spell out the full page path
 * from the root, while others are bare page names or relative paths that start with
 * PopupNavigationPage.
 */
namespace TalviTix.Core.Helpers
{
    public class NavigationConstants
    {
        public const string Splash = @"http://app.example/SplashPage";
        /// <summary>
        /// Tickets and Profile both pass through MasterPage and then CustomNavigationPage, the same
        /// names held by Master and Menu below.
        /// </summary>
        public const string Tickets = @"http://app.example/MasterPage/CustomNavigationPage/TicketsPage";
        public const string SignIn = @"http://app.example/SignInPage";
        public const string Menu = @"CustomNavigationPage";
        public const string TicketQr =@"TicketQrPage";
        public const string Master = @"MasterPage";
        public const string SignUp = @"SignUpPage";
        public const string Steps = "StepsPage";
        public const string Profile = @"http://app.example/MasterPage/CustomNavigationPage/ProfilePage";
        public const string RecoverPassword = @"RecoverPasswordPage";
        public const string CallingCodes = @"PopupNavigationPage/CallingCodesPage";
        public const string FilterTickets = "PopupNavigationPage/FilterTicketsPage";
    }
}
