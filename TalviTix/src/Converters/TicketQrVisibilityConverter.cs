/*
 * Declares an internal class whose only member is an empty constructor.
 */
using Xamarin.Forms;
using TalviTix.Infrastructure;

namespace TalviTix.Converters
{
	class TicketQrVisibilityConverter
	{
		public TicketQrVisibilityConverter()
		{
		}
	}
}
