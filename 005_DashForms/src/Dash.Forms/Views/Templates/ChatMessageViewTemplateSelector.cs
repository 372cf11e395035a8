/*
 * Picks and builds chat list cells, choosing one of three shared static templates from the
 * message's Source. All three build the same stacked cell: a timestamp, a styled frame holding the
 * text, and an error line. The only difference between them is the label and frame styles. Static
 * converters read the bound message to set alignment and to decide whether the timestamp and error
 * line are shown.
 */
using System;
using Dash.Chat.Client;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Util.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Templates
{
    internal class ChatMessageViewTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template holds a factory delegate, so cells are built only when the list asks for
        /// one. By then, the converter fields declared below have been assigned, because static
        /// initialisers run in textual order.
        /// </summary>
        private static readonly DataTemplate _outgoingMessageViewTemplate = new DataTemplate(CreateOutgoingMessageView);
        private static readonly DataTemplate _incomingMessageViewTemplate = new DataTemplate(CreateIncomingMessageView);
        private static readonly DataTemplate _eventMessageViewTemplate = new DataTemplate(CreateEventMessageView);

        private static readonly IValueConverter _stringIsNotNullOrEmptyConverter =
            new FuncConverter<string, bool>(s => !string.IsNullOrEmpty(s));

        /// <summary>
        /// Gets the whole message through a "." binding. The timestamp and the error label both use
        /// it, so they line up with their bubble.
        /// </summary>
        private static readonly IValueConverter _horizontalOptionsConverter =
            new FuncConverter<IChatMessage, LayoutOptions>(GetHorizontalOptions);

        /// <summary>
        /// Only EventMessage instances hide their timestamp.
        /// </summary>
        private static readonly IValueConverter _timestampVisibilityConverter =
            new FuncConverter<IChatMessage, bool>(message => !(message is EventMessage));

        /// <summary>
        /// Shows only the time, converted to local time and formatted with the cached culture's
        /// short time pattern. For example, a local 14:05 shows as 2:05 PM under en-US and as 14:05
        /// under de-DE.
        /// </summary>
        private static readonly IValueConverter _timestampConverter =
            new FuncConverter<DateTime, string>(dt => dt.ToLocalTime().ToString(Localizer.Instance.CachedCulture.DateTimeFormat.ShortTimePattern));

        /// <summary>
        /// Alignment follows the message's concrete class, while the template follows Source. A
        /// message whose class and Source disagree can therefore get one bubble style but another
        /// alignment.
        /// </summary>
        private static LayoutOptions GetHorizontalOptions(IChatMessage message)
        {
            switch (message)
            {
                case OutgoingMessage _:
                    return LayoutOptions.EndAndExpand;
                case IncomingMessage _:
                    return LayoutOptions.StartAndExpand;
                default:
                    return LayoutOptions.CenterAndExpand;
            }
        }

        private static ViewCell CreateOutgoingMessageView()
        {
            return CreateChatMessageView(Styles.OutgoingMessageLabel, Styles.OutgoingMessageFrame);
        }

        private static ViewCell CreateIncomingMessageView()
        {
            return CreateChatMessageView(Styles.IncomingMessageLabel, Styles.IncomingMessageFrame);
        }

        private static ViewCell CreateEventMessageView()
        {
            return CreateChatMessageView(Styles.EventMessageLabel, Styles.EventMessageFrame);
        }

        private static ViewCell CreateChatMessageView(Style messageLabelStyle, Style frameStyle)
        {
            var timestampLabel = new Label
            {
                Style = Styles.TimestampStyle
            };

            timestampLabel.SetBinding(Label.TextProperty, nameof(IChatMessage.TimeStamp), BindingMode.Default, _timestampConverter);
            timestampLabel.SetBinding(View.HorizontalOptionsProperty, ".", BindingMode.Default, _horizontalOptionsConverter);
            timestampLabel.SetBinding(View.IsVisibleProperty, ".", BindingMode.Default, _timestampVisibilityConverter);

            var messageLabel = new Label
            {
                Style = messageLabelStyle
            };

            messageLabel.SetBinding(Label.TextProperty, nameof(IChatMessage.Text), BindingMode.Default);

            var errorLabel = new Label
            {
                Style = Styles.TimestampStyle,
                TextColor = Styles.DangerColor
            };

            errorLabel.SetBinding(Label.TextProperty, nameof(IChatMessage.Error), BindingMode.Default);
            // A null or empty Error hides the label, so no space is taken.
            errorLabel.SetBinding(View.IsVisibleProperty, nameof(IChatMessage.Error), BindingMode.Default, _stringIsNotNullOrEmptyConverter);
            errorLabel.SetBinding(View.HorizontalOptionsProperty, ".", BindingMode.Default, _horizontalOptionsConverter);

            var messageFrame = new Frame
            {
                Style = frameStyle,
                Content = messageLabel
            };

            var chatMessageView = new StackLayout
            {
                Margin = new Thickness(10),
                Spacing = 2,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    timestampLabel,
                    messageFrame,
                    errorLabel
                }
            };

            chatMessageView.GestureRecognizers.Clear();
            chatMessageView.GestureRecognizers.Add(new TapGestureRecognizer());

            var viewCell = new ViewCell
            {
                View = chatMessageView
            };

            return viewCell;
        }

        /// <summary>
        /// Items that are not IChatMessage, and unknown Source values, fall back to the event
        /// template, so this method never returns null.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is IChatMessage message)
            {
                switch (message.Source)
                {
                    case ChatMessageSource.Outgoing:
                        return _outgoingMessageViewTemplate;
                    case ChatMessageSource.Incoming:
                        return _incomingMessageViewTemplate;
                    default:
                        return _eventMessageViewTemplate;
                }
            }

            return _eventMessageViewTemplate;
        }
    }
}
