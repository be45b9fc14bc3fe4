/*
 * Defines one step of a drill chain: a data provider, an optional cached result, and links to the
 * neighbouring levels. RetrieveData turns Target into a parameter list, pushes it into the
 * ObjectDataProvider, and refreshes the provider. The DataChanged handler then reports success or
 * failure to ParentManager and caches the result when CacheData is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class DrillDownLevel : DependencyObject
    {
        public static readonly DependencyProperty DataProviderProperty =
            DependencyProperty.Register("DataProvider", typeof(ObjectDataProvider), typeof(DrillDownLevel), new PropertyMetadata(null, OnDataProviderChanged));

        /// <summary>
        /// A new provider clears the cached result, so the cached path of DrillUp cannot show data
        /// from the old provider.
        /// </summary>
        private static void OnDataProviderChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DrillDownLevel level = (DrillDownLevel)o;
            level.Data = null;
        }

        private object data;
        internal object Data
        {
            get { return data; }
            set { data = value; }
        }

        public DrillDownManager ParentManager;

        public ObjectDataProvider DataProvider
        {
            get { return (ObjectDataProvider)GetValue(DataProviderProperty); }
            set { SetValue(DataProviderProperty, value); }
        }

        internal DrillDownLevel PreviousLevel;

        internal DrillDownLevel NextLevel; 

        public DrillDownLevel()
        {
            CacheData = true;
        }

        public bool CacheData { get; set; }

        /// <summary>
        /// Set on drill-down and kept, so later fetches of this level reuse the same argument.
        /// </summary>
        public object Target;

        internal void RetrieveData()
        {
            // With a null Target the provider's existing MethodParameters stay as they are. A
            // string is not an IEnumerable<object>, so it is sent as a single parameter.
            if (Target == null)
            {
                RetrieveDataWithParameters(null);
            }
            else if (Target is IEnumerable<object>)
            {
                RetrieveDataWithParameters(Target as IEnumerable<object>);
            }
            else
            {
                RetrieveDataWithParameters(
                    new Collection<object> { Target });
            }

        }
        internal void RetrieveData(object target)
        {
            Target = target;
            RetrieveData();
        }

        internal void RetrieveDataWithParameters(IEnumerable<object> parameters)
        {
            
            if (DataProvider != null)
            {
                using (DataProvider.DeferRefresh())
                {
                    if (parameters != null)
                    {
                        // Null items are skipped, so any later parameters move up one position.
                        DataProvider.MethodParameters.Clear();
                        foreach (object parameter in parameters)
                        {
                            if (parameter != null)
                            {
                                DataProvider.MethodParameters.Add(parameter);
                            }
                        }
                        
                    }
                    // Removing the handler before adding it keeps exactly one subscription across
                    // repeated fetches.
                    DataProvider.DataChanged -= DataProvider_DataChanged;
                    DataProvider.DataChanged += DataProvider_DataChanged;
                    // Ending the deferral below refreshes the provider once; a Refresh here
                    // would run the query a second time.
                }

            }
            
        }




        internal void DataProvider_DataChanged(object sender, EventArgs e)
        {
            // Null data counts as failure, and the provider's Error is passed on. ParentManager
            // must already be assigned by the manager's Levels handler.
            if (DataProvider.Data != null)
            {
                
                ParentManager.DrillCompleted(DataProvider.Data);
                // The result is cached after DataContext has been updated, and is what DrillUp
                // shows when it returns to this level.
                if (CacheData) Data = DataProvider.Data;
            }
            else
            {
                ParentManager.DrillFailed(DataProvider.Error);
            }
        }
    }
}
