using System;
using Xamarin.Forms;

namespace Dash.Forms.Models
{
    /// <summary>
    /// An entry of the More page: what it shows and what tapping it does.
    /// </summary>
    public class PageLink : BindableObject
    {
        public static readonly BindableProperty BadgeProperty =
            BindableProperty.Create(nameof(Badge), typeof(int), typeof(PageLink), 0);

        /// <summary>
        /// The count shown in the entry's badge (hidden when 0).
        /// </summary>
        public int Badge
        {
            get => (int)GetValue(BadgeProperty);
            set => SetValue(BadgeProperty, value);
        }

        public string Title { get; set; }

        public string Image { get; set; }

        public Color TextColor { get; set; }

        public bool IsVisible { get; set; } = true;

        public int SortOrder { get; set; }

        public Action Action { get; set; }
    }
}
