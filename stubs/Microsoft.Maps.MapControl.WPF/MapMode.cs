// Stand-in for the Bing Maps WPF control's map modes (the control is not served by NuGet).
// Plain classes: they only tell the map which imagery to show.
namespace Microsoft.Maps.MapControl.WPF
{
    /// <summary>
    /// The kind of imagery the map shows.
    /// </summary>
    public abstract class MapMode
    {
    }

    /// <summary>
    /// Road map imagery.
    /// </summary>
    public class RoadMode : MapMode
    {
    }

    /// <summary>
    /// Aerial imagery, with or without labels (hybrid).
    /// </summary>
    public class AerialMode : MapMode
    {
        public AerialMode(bool labels)
        {
            Labels = labels;
        }

        public bool Labels { get; private set; }
    }
}
