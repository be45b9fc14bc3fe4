/*
 * Fills the page's OrdersGrid with three fixed Order rows once InitializeComponent has created the
 * controls declared in XAML. Order is a plain class whose public properties are what the grid can
 * show.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace SilverlightControlsExample
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();

            // OrdersGrid is only set after InitializeComponent, so this assignment has to stay
            // below that call.
            OrdersGrid.ItemsSource = new List<Order>
            {
                new Order { Id = 1, Customer = "Ann", Amount = 120.5 },
                new Order { Id = 2, Customer = "Bob", Amount = 80 },
                new Order { Id = 3, Customer = "Cy", Amount = 42.25 }
            };
        }
    }

    public class Order
    {
        public int Id { get; set; }
        public string Customer { get; set; }
        public double Amount { get; set; }
    }
}
