/*
 * Observable list of Annotation items that raises change notifications on edits.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class AnnotationCollection : ObservableCollection<Annotation> { }
}
