/*
 * Sets the bar text color of the nearest NavigationPage found above a page, and does nothing if
 * there is none.
 */
using Xamarin.Forms;

namespace TalviTix.Extensions
{
	public static class PageExtensions
	{
        /// <summary>
        /// A page whose Parent is null is left unchanged, and only BarTextColor is set.
        /// </summary>
        public static void SetNavigationBarColor(this Page page, Color color)
        {
            var parent = page.Parent;
            if (parent != null)
            {
                while (true)
                {
                    // The walk stops at the first NavigationPage, so with nested navigation pages
                    // only the innermost one is colored.
                    if (parent is NavigationPage)
                    {
                        var navPage = parent as NavigationPage;
                        navPage.BarTextColor = color;
                        break;
                    }

                    parent = parent.Parent;

                    if (parent == null)
                        break;
                }
            }
        }
    }
}
