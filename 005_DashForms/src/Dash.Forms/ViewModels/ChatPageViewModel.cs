using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Dash.Chat.Client;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Navigation;
using Dash.Util;
using Dash.Util.Interfaces;

namespace Dash.Forms.ViewModels
{
    public class ChatPageViewModel : BaseViewModel, IAsyncDisposable
    {
        internal const string ScrollToBottomMessage = "ScrollToBottom";
        readonly ChatHubClient _chatHubClient;
        ChatUser _chatUser;
        string _textToSend;
        bool _pageIsVisible;
        int _unreadMessages;
        string _parentPage;

        public string TextToSend { get => _textToSend; set => SetProperty(ref _textToSend, value); }

        public int UnreadMessages { get => _unreadMessages; set => SetProperty(ref _unreadMessages, value); }

        public bool IsActiveSession => _chatHubClient?.IsActiveSession ?? false;

        public Command SendCommand { get; }

        public ICommand OptionsCommand { get; }

        public ObservableRangeCollection<IChatMessage> Messages { get; } = new ObservableRangeCollection<IChatMessage>();

        public ChatPageViewModel()
        {
            _chatHubClient = ChatHubClient.GetInstance(App.AppSettings.Urls.ChatServer, AddChatMessage);
            SendCommand = new Command(ExecuteSendAsync);
            OptionsCommand = new Command(ExecuteOptionsCommand);
            AddChatIntroMessage();
        }

        async void AddChatMessage(IChatMessage chatMessage)
        {
            Messages.Add(chatMessage);
            MessagingCenter.Send(this, ScrollToBottomMessage);

            if (!_pageIsVisible)
            {
                UpdateBadgeCount(++UnreadMessages);
            }
        }

        static void UpdateBadgeCount(int badgeCount)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    {
                        string badgeText = badgeCount > 0 ? badgeCount.ToString() : null;
                        App.TabbedPage?.UpdateMoreBadge?.Execute(badgeText);
                        break;
                    }
                case Device.Android:
                    {
                        MainPage.Instance?.SetMoreBadgeNumber(badgeCount);
                        break;
                    }
            }
        }

        async void ExecuteSendAsync()
        {
            if (string.IsNullOrEmpty(TextToSend))
            {
                return;
            }

            OutgoingMessage outgoingMsg = OutgoingMessage.Create(TextToSend, _chatHubClient.SessionId, _chatUser);
            TextToSend = string.Empty;
            AddChatMessage(outgoingMsg);

            MessagingCenter.Send(this, ScrollToBottomMessage);

            try
            {
                await _chatHubClient.SendMessageAsync(outgoingMsg);
                AnalyticsTracker.Instance.TrackEvent("sent_chat_message");
            }
            catch (Exception exception)
            {
                ExceptionHandler.Instance.SendInBackground(exception);
                outgoingMsg.Error = LocalizedStrings.AnUnknownErrorOccurred;
            }
        }

        async void ExecuteOptionsCommand()
        {
            Dictionary<string, Func<Task>> options = new Dictionary<string, Func<Task>>
            {
                { LocalizedStrings.Chat_EndChatSession, EndChatSessionAsync },
                { LocalizedStrings.CallAdvisor, ContactTravelAdvisorService.Instance.CallAdvisorAsync }
            };

            string option = await AlertAdapter.DisplayActionSheetAsync(LocalizedStrings.PleaseMakeSelection, LocalizedStrings.Dismiss, options.Keys.ToArray());
            if (option != null && options.ContainsKey(option))
            {
                Func<Task> action = options[option];
                if (action != null)
                {
                    await action.Invoke();
                }
            }
        }

        async Task EndChatSessionAsync()
        {
            bool doEndChatSession = await AlertAdapter.DisplayConfirmationAsync(LocalizedStrings.Chat_ConfirmEndChatSession, LocalizedStrings.Yes, LocalizedStrings.Cancel);
            if (doEndChatSession)
            {
                try
                {
                    Messages.Clear();
                    await _chatHubClient.EndChatSessionAsync();
                    AnalyticsTracker.Instance.TrackEvent("ended_chat_session");
                }
                catch (TimeoutException)
                {
                    AddChatMessage(new EventMessage(LocalizedStrings.ConnectionError));
                }
                catch (Exception exception)
                {
                    AddChatMessage(new EventMessage(LocalizedStrings.AnUnknownErrorOccurred));
                    ExceptionHandler.Instance.SendInBackground(exception);
                }
            }
        }

        void AddChatIntroMessage()
        {
            string chatIntroMessage = DataCache.Instance?.User != null && !string.IsNullOrEmpty(DataCache.Instance.User.FirstName) ?
                    string.Format(LocalizedStrings.ChatIntroMessageFormat, DataCache.Instance.User.FirstName) : LocalizedStrings.ChatIntroMessage;
            Messages.Add(new EventMessage(chatIntroMessage, DateTime.Now));
        }

        public void OnAppearing()
        {
            User user = DataCache.Instance.User;
            string deviceId = DependencyService.Get<IDevice>().DeviceId;
            string[] tripId = DataCache.Instance.Trips?.CurrentTrip?.TripId?.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
            _chatUser = new ChatUser(user?.FirstName, user?.LastName, user?.Email, user?.Rollup, tripId, _parentPage, deviceId);

            if (Messages.Count > 0)
            {
                MessagingCenter.Send(this, ScrollToBottomMessage);
            }

            _pageIsVisible = true;
            UnreadMessages = 0;
            UpdateBadgeCount(0);

            if (IsActiveSession)
            {
                AnalyticsTracker.Instance.TrackEvent("restored_active_chat_session");
            }
        }

        public void OnDisappearing()
        {
            _pageIsVisible = false;

            if (IsActiveSession)
            {
                AnalyticsTracker.Instance.TrackEvent("left_active_chat_session");
            }
        }

        public async Task OnSleepAsync()
        {
            await _chatHubClient.OnSleepAsync();

            if (IsActiveSession)
            {
                AnalyticsTracker.Instance.TrackEvent("left_app_active_chat_session");
            }
        }

        public async Task OnResumeAsync()
        {
            await _chatHubClient.OnResumeAsync();

            if (IsActiveSession)
            {
                AnalyticsTracker.Instance.TrackEvent("restored_chat_active_chat_session");
            }
        }

        public async Task Show(INavigation navigation, Page chatPage, string parentPageName)
        {
            _parentPage = parentPageName;
            await Navigator.PushModalPageAsync(navigation, chatPage);

            if (IsActiveSession && !string.IsNullOrEmpty(parentPageName))
            {
                OutgoingMessage chatMessage = OutgoingMessage.Create(
                    $"SYSTEM: User opened chat dialog while viewing '{parentPageName}'",
                    _chatHubClient.SessionId, _chatUser);
                await _chatHubClient.SendMessageAsync(chatMessage);
            }
        }

        public async ValueTask DisposeAsync()
        {
            if (_chatHubClient != null)
            {
                await _chatHubClient.DisposeAsync();
            }
        }
    }
}
