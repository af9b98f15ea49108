/*
 * Lays out a ticket view model's cells as title and value label pairs in a two-column grid. When a
 * binding context arrives, it is cast to TicketViewModel, so it must be one. The grid is built
 * only the first time. Cells fill left then right, and a new equal-height row starts for every
 * pair.
 */
using TalviTix.Core.ViewModels.Domain;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketControl : ContentView
    {
        public TicketControl()
        {
            InitializeComponent();
        }

        public bool Loaded { get; private set; }
        public TicketViewModel Context { get; private set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Context = (TicketViewModel)BindingContext;
            // Only the first binding context builds the grid. A later one replaces Context, but
            // the labels already shown keep the earlier ticket's values.
            if(!Loaded)
            {
                AddCells();
            }
            Loaded = true;
        }

        private void AddCells()
        {
            GrdCells.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition{Width=GridLength.Star},
                new ColumnDefinition{Width=GridLength.Star}
            };
            GrdCells.RowDefinitions = new RowDefinitionCollection();
            var index = 0;
            int row;

            foreach(var ticketCell in Context.TicketCells)
            {
                // A row is added only when index is back at column 0. For example, three cells
                // land at (0,0), (1,0) and (0,1), which makes two rows.
                if (index == 0)
                {
                    GrdCells.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Star
                    });
                }
                row = GrdCells.RowDefinitions.Count - 1;
                var layout = new StackLayout();
                layout.Children.Add(new Label
                {
                    Text = ticketCell.CellTitle,
                    Style = (Style) Application.Current.Resources["CellTitleStyle"]
                });
                layout.HorizontalOptions = LayoutOptions.Start;
                // The titles are uppercased before comparing, so any casing matches. A null value
                // for these two titles shows "Unavailable". Any other null value falls to the
                // plain label below.
                if (ticketCell.CellTitle.ToUpper() == "SHIPMENT LOCATION" &&
                    ticketCell.CellValue == null)
                {
                    layout.Children.Add(new Label
                    {
                        Text = "Unavailable",
                        Style = (Style) Application.Current.Resources["CellStyle"]
                    });
                }
                else if(ticketCell.CellTitle.ToUpper() == "APPOINTMENT TIME" &&
                    ticketCell.CellValue == null)
                {
                    layout.Children.Add(new Label
                    {
                        Text = "Unavailable",
                        Style = (Style) Application.Current.Resources["CellStyle"]
                    });
                }
                else
                {
                    layout.Children.Add(new Label
                    {
                        Text = ticketCell.CellValue,
                        Style = (Style) Application.Current.Resources["CellStyle"]
                    });
                }
                GrdCells.Children.Add(layout, index, row);
                // Index alternates 0, 1, 0, 1 to match the two star columns defined above.
                index = index == 1 ? 0 : index + 1;
            }
        }
    }
}
