using System.Windows;

namespace Lanratra.Analytics.Contract.DataClasses
{
    /// <summary>
    /// A lane in which a channel reads licence plates, as made by Channel.CreateLprLane.
    /// </summary>
    public class LprLane
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public Rect Area { get; set; }

        public bool Enabled { get; set; }

        public LprLane()
        {
        }

        public LprLane(string id, string name, Rect area, bool enabled)
        {
            Id = id;
            Name = name;
            Area = area;
            Enabled = enabled;
        }
    }
}
