/*
 * Gives one list of four monthly sales rows to a chart, a pie and a grid declared in XAML. It then
 * points the Cube data-source resource and the Countries map at locations read from the
 * application settings. InitializeComponent must run first, because the named controls and the
 * Cube resource exist only after it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using ComponentArt.Win.DataVisualization.Data.Olap.Xmla.MD;

namespace WpfControlsExample
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            List<MonthSales> sales = new List<MonthSales>
            {
                new MonthSales { Month = "Jan", Sales = 120, Target = 100 },
                new MonthSales { Month = "Feb", Sales = 90, Target = 110 },
                new MonthSales { Month = "Mar", Sales = 150, Target = 120 },
                new MonthSales { Month = "Apr", Sales = 130, Target = 130 }
            };
            // All three controls get the same list instance, so they show the same four rows.
            SalesChart.DataSource = sales;
            SalesPie.DataSource = sales;
            SalesGrid.ItemsSource = sales;

            ((MdDataSource)Resources["Cube"]).Uri = new Uri(ConfigurationManager.AppSettings["olapUri"]);
            // A missing olapUri setting already made the Uri constructor above throw; a missing
            // shapeFile setting leaves ShapeFile null.
            Countries.ShapeFile = ConfigurationManager.AppSettings["shapeFile"];
        }
    }

    public class MonthSales
    {
        public string Month { get; set; }
        public double Sales { get; set; }
        public double Target { get; set; }
    }
}
