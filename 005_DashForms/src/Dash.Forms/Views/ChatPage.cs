/*
 * A chat screen kept as one shared page: Instance creates it on first use and DisposeAsync lets it
 * go. The constructor builds a message list above an input bar and binds both to a
 * ChatPageViewModel: the list to its Messages and the editor to its TextToSend. Show, sleep,
 * resume and dispose pass straight to the view model. While the page is on screen, it listens for
 * the view model's scroll-to-bottom message and reports itself through the static PageIsVisible.
 */
using System.Linq;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Templates;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public sealed class ChatPage : BaseBackContentPage
    {
        private static ChatPage _instance;

        private readonly ListView _messagesListView;
        private readonly ChatInputBarView _chatInputBar;

        public static bool IsInitialized => _instance != null;

        /// <summary>
        /// Builds the page on the first read and then returns that same page until DisposeAsync
        /// clears the field.
        /// </summary>
        public static ChatPage Instance => _instance ?? (_instance = new ChatPage());

        public static bool PageIsVisible { get; private set; }

        public ChatPageViewModel ViewModel { get; }

        private ChatPage() : base(LocalizedStrings.TravelAdvisorChat)
        {
            ViewModel = new ChatPageViewModel();
            BindingContext = ViewModel;

            // The chat is shown modally: back closes the modal page.
            NavigationBar.OverrideBackCommand(CloseChat);
            ConfigureNavigationBarText(LocalizedStrings.Options, ViewModel.OptionsCommand);

            _messagesListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Styles.PearlColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new ChatMessageViewTemplateSelector()
            };

            // Clearing the selection after each tap stops a tapped row from staying highlighted.
            _messagesListView.ItemTapped += (sender, e) => _messagesListView.SelectedItem = null;

            _chatInputBar = new ChatInputBarView
            {
                SendCommand = ViewModel.SendCommand,
                VerticalOptions = LayoutOptions.End
            };

            MainView.Content = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Styles.PearlColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    _messagesListView,
                    _chatInputBar
                }
            };

            _messagesListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(ChatPageViewModel.Messages));
            // Two-way, so what the user types reaches TextToSend, and changes the view model makes
            // to TextToSend appear in the editor.
            _chatInputBar.EditorField.SetBinding(Editor.TextProperty, nameof(ChatPageViewModel.TextToSend), BindingMode.TwoWay);
        }

        public async Task Show(INavigation navigation, string parentPage)
        {
            await ViewModel.Show(navigation, this, parentPage);
        }

        public async Task OnSleepAsync()
        {
            await ViewModel.OnSleepAsync();
        }

        public async Task OnResumeAsync()
        {
            await ViewModel.OnResumeAsync();
        }

        public async Task DisposeAsync()
        {
            await ViewModel.DisposeAsync();

            // Clears the shared field only while it still holds this page, so disposing an older
            // page cannot drop a newer one.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private async void CloseChat()
        {
            await Navigator.PopModalPageAsync(Navigation);
        }

        private void ScrollToBottom(ChatPageViewModel viewModel)
        {
            // Posted to the main thread because ScrollTo works on the native list; with no
            // messages nothing scrolls.
            Device.BeginInvokeOnMainThread(() =>
            {
                var lastMessage = viewModel.Messages.LastOrDefault();
                if (lastMessage != null)
                {
                    _messagesListView.ScrollTo(lastMessage, ScrollToPosition.End, false);
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed here and removed in OnDisappearing, so scroll requests sent while the
            // page is hidden are not handled.
            MessagingCenter.Subscribe<ChatPageViewModel>(this, ChatPageViewModel.ScrollToBottomMessage, ScrollToBottom);
            PageIsVisible = true;
            _chatInputBar.OnAppearing();
            ViewModel.OnAppearing();

            AnalyticsTracker.Instance.TrackScreenView("Travel Advisor Chat");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<ChatPageViewModel>(this, ChatPageViewModel.ScrollToBottomMessage);
            // Static, so other code can check visibility without going through Instance, which
            // would create the page.
            PageIsVisible = false;
            ViewModel.OnDisappearing();
        }
    }
}
