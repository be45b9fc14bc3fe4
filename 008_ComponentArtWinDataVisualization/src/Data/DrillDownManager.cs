/*
 * Walks an ordered chain of DrillDownLevel objects forward and back, keeping currentIndex and
 * currentLevel in step and telling the named IDrillable controls about each move. When the control
 * loads, StartTopLevel resolves those controls and asks level 0 for data. DrillDown advances one
 * level and passes the clicked target to that level's fetch. DrillUp steps back a clamped number
 * of levels and either shows the level's cached data or fetches again. Levels report back through
 * DrillCompleted, which sets DataContext, or DrillFailed, which cancels the controls and returns
 * to the level the failed step started from.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class DrillDownManager : Control, INotifyPropertyChanged
    {


        public DrillDownManager()
        {
            // Every addition to Levels relinks the whole chain and gives each level this manager
            // as its parent, which the levels need before they can report results.
            this.Levels.CollectionChanged += levels_CollectionChanged;
            this.Loaded += DrillDownManager_Loaded;
            
        }

        void DrillDownManager_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on every Loaded event, so loading the control again restarts at the top
            // level.
            StartTopLevel();
        }

        public void StartTopLevel()
        {
            // Controls are looked up only here, so ManagedControls must be set before loading.
            // Levels[0] needs at least one level, and the call with no argument reuses the level's
            // stored Target.
            ResolveManagedControls();
            currentIndex = 0;
            drillStartIndex = 0;
            currentLevel = Levels[0];
            currentLevel.RetrieveData();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region Current Level and index

        private DrillDownLevel currentLevel;

        public DrillDownLevel CurrentLevel
        {
            get { return currentLevel; }
        }
        

        private int currentIndex;

        public int CurrentIndex
        {
            get { return currentIndex; }
        }

        /// <summary>
        /// currentIndex before the latest step, which DrillFailed returns to.
        /// </summary>
        private int drillStartIndex;



        #endregion
        

        #region ManagedControls

        string managedControls = "";

        public string ManagedControls
        {
            get { return managedControls; }
            set { managedControls = value; }
        }
       
        public Collection<IDrillable> ManagedControlsCollection = new Collection<IDrillable>();
        
        private void ResolveManagedControls()
        {
            ManagedControlsCollection.Clear();
            // The split is on commas only and keeps spaces, so "a, b" looks up " b". Names that
            // are not found, or that are not IDrillable, are skipped without error.
            string[] names = managedControls.Split(',');
            foreach (string name in names)
            {
                UIElement child = Visual.FindElementByName(Tools.GetRootVisual(), name);
                if (child is IDrillable)
                {
                    ManagedControlsCollection.Add(child as IDrillable);
                }
            }

        }
        #endregion
             
        #region DrillDownLevelChanged Event
        public delegate void DrillDownLevelChangedHandler(object sender, DrillDownLevelChangedEventArgs e);
        public event DrillDownLevelChangedHandler DrillDownLevelChanged;
        #endregion

        #region Drilling
        public void DrillDown(object target)
        {
            // At the last level this returns without notifying anything.
            if (currentLevel.NextLevel == null) return;
            currentLevel = currentLevel.NextLevel;
            // The index must move with the level, because DrillUp finds the level again as
            // Levels[currentIndex].
            drillStartIndex = currentIndex;
            currentIndex++;
            foreach (IDrillable drillable in ManagedControlsCollection)
            {
                drillable.BeginDrillDown(target);
            }
            // The target is stored on the new level as its Target, so fetching that level again
            // later reuses it.
            currentLevel.RetrieveData(target);
            
            if (DrillDownLevelChanged != null)
            {
                DrillDownLevelChangedEventArgs e =
                    new DrillDownLevelChangedEventArgs()
                    {
                        DrillStep = new DrillStep { Direction = DrillDirection.DrillDown }
                    };
                DrillDownLevelChanged(this, e);
            }

        }

        public void DrillUp()
        {
            DrillUp(1);
        }

        /// <summary>
        /// Called from a level's DataChanged handler when the provider returns non-null data.
        /// </summary>
        internal void DrillCompleted(object data)
        {
            this.DataContext = data;
            NotifyPropertyChanged("DataContext");
        }

        /// <summary>
        /// Called when the provider returns null data, so every managed control abandons the drill
        /// it began and the manager goes back to the level that drill started from.
        /// </summary>
        internal void DrillFailed(Exception e)
        {
            foreach (IDrillable drillable in ManagedControlsCollection)
            {
                drillable.CancelDrill();
            }
            currentIndex = drillStartIndex;
            currentLevel = Levels[currentIndex];
            NotifyPropertyChanged("CurrentLevel");
        }

        public void DrillUp(int numLevels)
        {
            // The clamp stops the walk at the top. For example, with currentIndex 2, DrillUp(5)
            // becomes 2 and lands on index 0. A count of 0 still raises the event and reloads the
            // current level.
            numLevels = Math.Min(numLevels, currentIndex);
            drillStartIndex = currentIndex;
            currentIndex -= numLevels;
            currentLevel = Levels[currentIndex];
            NotifyPropertyChanged("CurrentLevel");
            if (DrillDownLevelChanged != null)
            {
                DrillDownLevelChangedEventArgs e =
                    new DrillDownLevelChangedEventArgs()
                    {
                        DrillStep = new DrillStep { Direction = DrillDirection.BackUp }
                    };
                DrillDownLevelChanged(this, e);
            }
            foreach (IDrillable drillable in ManagedControlsCollection)
            {
                // Controls receive the clamped count, not the count that was requested.
                drillable.BeginDrillUp(numLevels);
            }
            // Data holds the last result saved by the level's DataChanged handler. The provider is
            // not called again on this path.
            if (currentLevel.CacheData)
            {
                this.DataContext = currentLevel.Data;
                NotifyPropertyChanged("DataContext");
            }
            else
            {
                // This fetches again using the Target stored when the level was entered.
                currentLevel.RetrieveData();
            }
        }
        #endregion 

        #region Levels

        private DrillDownLevelCollection levels = new DrillDownLevelCollection();


        public DrillDownLevelCollection Levels
        {
            get { return levels; }
            set
            {
                if (levels != null) levels.CollectionChanged -= levels_CollectionChanged;
                levels = value;
                if (levels != null)
                {
                    levels.CollectionChanged += levels_CollectionChanged;
                    // Levels already in the new collection are linked at once.
                    levels_CollectionChanged(levels, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                        System.Collections.Specialized.NotifyCollectionChangedAction.Add, (System.Collections.IList)levels));
                }
            }
        }

        void levels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only additions relink the chain. Adding a third level, for example, sets
            // Levels[1].NextLevel to it and its PreviousLevel to Levels[1].
            if (e.NewItems != null)
            {
                for (int i = 0; i < Levels.Count; i++)
                {
                    DrillDownLevel level = Levels[i];
                    level.ParentManager = this;
                    if (i > 0)
                    {
                        level.PreviousLevel = Levels[i - 1];
                        Levels[i - 1].NextLevel = level;
                    }
                }


            }
        }
        #endregion
    }

   
}
