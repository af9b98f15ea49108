/*
 * Subclasses Button without adding members; its constructor only runs the base constructor.
 */
using Xamarin.Forms;
namespace TalviTix.Controls
{
    public class NoPaddingButton : Button
    {
        public NoPaddingButton()
        {
            
        }
    }
}
