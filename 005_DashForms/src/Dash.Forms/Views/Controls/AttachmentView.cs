/*
 * Shows one attachment as a single row, with a name on the left and an action link on the right.
 * Both labels are exposed so the owner can set their text or attach behavior.
 */
namespace Dash.Forms.Views.Controls
{
    using Dash.Common.Localization.Resources;
    using Dash.Forms.Helpers;

    using Xamarin.Forms;

    public class AttachmentView : ContentView
    {
        #region Properties
        
        /// <summary>
        /// Tail truncation keeps the start of a long name visible. The label shows the Unknown
        /// string until a caller sets Text.
        /// </summary>
        public Label NameLabel { get; }

        /// <summary>
        /// Head truncation cuts from the start, so the end of the action text stays visible against
        /// the right edge.
        /// </summary>
        public Label ActionLabel { get; }

        #endregion

        #region Constructors

        public AttachmentView()
        {
            NameLabel = new Label {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Styles.BlackTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = LocalizedStrings.Unknown,
                FontFamily = Styles.DefaultFontFamily
            };

            ActionLabel = new Label {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.HeadTruncation,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = LocalizedStrings.View,
                Style = Styles.LinkLabelStyle
            };

            // StartAndExpand and EndAndExpand split the spare width, so the name sits against the
            // left edge and the action against the right, 5 units apart.
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { NameLabel, ActionLabel },
                Spacing = 5
            };

            Content = layout;
        }

        #endregion
    }
}
