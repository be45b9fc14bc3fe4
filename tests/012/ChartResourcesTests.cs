using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using ComponentArt.Win.DataVisualization.Charting;
using Xunit;

namespace Tests.P012
{
    // The dictionaries the charts load by pack URI (component/DataTemplates/...) and the default
    // styles ship compiled in the charting assembly, under the names the loaders ask for.
    public class ChartResourcesTests
    {
        [Fact]
        public void LoadedDictionariesAndDefaultStylesAreCompiledIntoTheAssembly()
        {
            var assembly = typeof(FunnelGeometry).Assembly;
            var names = new HashSet<string>();
            using (Stream s = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
            using (var reader = new ResourceReader(s))
            {
                foreach (DictionaryEntry e in reader)
                {
                    names.Add((string)e.Key);
                }
            }
            foreach (string loaded in new[] { "Chart.DefaultDataTemplates", "AxisAnnotationTemplates", "Overlays", "Markers",
                "Funnel.DefaultValues", "Funnel.DefaultDataTemplates", "TreeMap.DefaultDataTemplates", "SeriesTrackerTemplates" })
            {
                Assert.Contains("datatemplates/" + loaded.ToLowerInvariant() + ".baml", names);
            }
            Assert.Contains("themes/generic.baml", names);
        }
    }
}
