/*
 * Builds a chat input bar: an auto-growing editor and a rounded send button share one grid,
 * wrapped in a rounded bordered frame inside a padded outer frame. The send button runs whatever
 * command is held in SendCommand, but only when it can execute, and then on iOS moves focus back
 * to the editor. On iOS, editor size changes are copied to the grid height and the frames are laid
 * out again. On other platforms the editor font is set to the small named size instead.
 */
using System.Windows.Input;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Xamarin.Forms;
using Styles = Dash.Forms.Helpers.Styles;

namespace Dash.Forms.Views.Controls
{
    public sealed class ChatInputBarView : ContentView
    {
        private readonly Button _sendButton;

        public ChatEditor EditorField { get; }

        public ICommand SendCommand { get; set; }

        public ChatInputBarView()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 3,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto } },
                HorizontalOptions = LayoutOptions.Fill,
                Padding = GetGridPadding()
            };

            EditorField = new ChatEditor
            {
                Keyboard = Keyboard.Chat,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Dash.Common.Localization.Resources.LocalizedStrings.Message,
                AutoSize = EditorAutoSizeOption.TextChanges,
                ReturnType = ReturnType.Send
            };

            var buttonHorizPadding = RuntimePlatform.On(0, RuntimePlatform.iOS(10));

            // A height of 36 with a corner radius of 18 gives a pill shape. End vertical alignment
            // keeps the button at the bottom as the editor grows taller.
            _sendButton = new Button
            {
                BackgroundColor = Styles.PrimaryColor,
                TextColor = Color.White,
                Padding = new Thickness(buttonHorizPadding, (double)0),
                Margin = 0,
                Text = Dash.Common.Localization.Resources.LocalizedStrings.Send,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 36,
                CornerRadius = 18,
                Command = new Command(ExecuteSendCommand)
            };

            grid.Children.Add(EditorField, 0, 0);
            grid.Children.Add(_sendButton, 1, 0);

            var androidPadding = RuntimePlatform.On(0, RuntimePlatform.iOS(1));
            var containerFrame = new Frame
            {
                Content = grid,
                HasShadow = Device.RuntimePlatform == Device.Android,
                CornerRadius = RuntimePlatform.On(18, RuntimePlatform.iOS(19)),
                BorderColor = Color.LightGray,
                Padding = new Thickness(10, androidPadding, 0, 1)
            };

            var whiteFrame = new Frame
            {
                Content = containerFrame,
                HasShadow = false,
                BackgroundColor = Styles.PearlColor,
                CornerRadius = 0,
                Padding = 5
            };

            Content = whiteFrame;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // The editor grows with its text, so the grid height is set to the editor height
                // plus its vertical margin; an editor of 60 with no margin gives 60. The outer
                // frame is then forced to lay out again so both frames resize with it.
                EditorField.SizeChanged += (s, e) =>
                {
                    var editorHeight = EditorField.Height;
                    grid.HeightRequest = editorHeight + EditorField.Margin.VerticalThickness;
                            
                    whiteFrame.ForceLayout();
                };
            }
            else
            {
                EditorField.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Editor));
            }
        }

        /// <summary>
        /// iOS gets 3 on every side, while other platforms get a top of 1 and 3 on the other sides.
        /// </summary>
        private static Thickness GetGridPadding()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return new Thickness(3);
            }
            return new Thickness(3, 1, 3, 3);
        }

        private void ExecuteSendCommand()
        {
            // A null SendCommand, or one whose CanExecute returns false, is skipped, but focus is
            // still restored afterwards.
            if (SendCommand?.CanExecute(null) == true)
            {
                SendCommand.Execute(null);
            }

            RestoreFocusToEditor();
        }

        private void RestoreFocusToEditor()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                EditorField.Focus();
            }
        }

        /// <summary>
        /// Reads the localized Send and Message strings again, so text set at construction follows
        /// a language change once this is called.
        /// </summary>
        public void OnAppearing()
        {
            _sendButton.Text = Dash.Common.Localization.Resources.LocalizedStrings.Send;
            EditorField.Placeholder = Dash.Common.Localization.Resources.LocalizedStrings.Message;
        }
    }
}
