using Dash.Forms.Views.Controls;
using Xamarin.Forms.Maps;

namespace Dash.Forms.Models
{
    /// <summary>
    /// A point to show on a <see cref="Views.MapPage"/>.
    /// </summary>
    public class Place
    {
        /// <summary>
        /// The Google place id, when the place came from a Google search (used to look up its address).
        /// </summary>
        public string Id { get; }

        public string Name { get; }

        public string Address { get; }

        public Position Position { get; }

        public CustomPin.Type PinType { get; }

        /// <summary>
        /// Whether the place gets its own pin, with the map links, when it is the page's main location.
        /// </summary>
        public bool Visibility { get; }

        public Place(Position position, string name, CustomPin.Type pinType, bool clickable = true)
            : this(position, name, null, null, pinType, clickable)
        {
        }

        public Place(Position position, string address, string name, CustomPin.Type pinType)
            : this(position, name, address, null, pinType, true)
        {
        }

        public Place(Position position, string name, string address, string id, CustomPin.Type pinType, bool allowMenu = false)
        {
            Position = position;
            Name = name;
            Address = address;
            Id = id;
            PinType = pinType;
            Visibility = allowMenu;
        }
    }
}
