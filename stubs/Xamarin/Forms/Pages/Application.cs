// Stand-in for Xamarin.Forms.Application: the current app, its main page, the modal stack and the lifecycle
// (OnStart/OnSleep/OnResume/OnAppLinkRequestReceived), which the platform drives through the Send* hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        readonly List<Page> modalStack = new List<Page>();
        Page mainPage;

        public Application()
        {
            NavigationProxy = new ModalNavigation(this);
            Current = this;
        }

        public static Application Current { get; set; }

        // Setting it shows the page: the old one disappears (with any modal pages), the new one appears.
        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (ReferenceEquals(mainPage, value))
                    return;
                var shown = modalStack.LastOrDefault() ?? mainPage;
                shown?.SendDisappearing();
                foreach (var modal in modalStack.ToArray())
                    RemoveLogicalChild(modal);
                modalStack.Clear();
                RemoveLogicalChild(mainPage);
                mainPage = value;
                AddLogicalChild(value);
                OnPropertyChanged();
                value.SendAppearing();
            }
        }

        internal override IEnumerable<Element> ScreenChildren
        {
            get
            {
                var shown = modalStack.LastOrDefault() ?? mainPage;
                if (shown != null)
                    yield return shown;
            }
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnAppLinkRequestReceived(Uri uri)
        {
        }

        // Hooks for the platform (stubs/Android's activity, the host).
        public void SendStart() => OnStart();

        public void SendSleep() => OnSleep();

        public void SendResume() => OnResume();

        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri ?? throw new ArgumentNullException(nameof(uri)));

        // The application's Navigation: the modal stack. Plain pushes need a NavigationPage (as on Android).
        sealed class ModalNavigation : NavigationProxy
        {
            readonly Application owner;

            public ModalNavigation(Application owner) => this.owner = owner;

            public override IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

            public override IReadOnlyList<Page> ModalStack => owner.modalStack.ToList();

            /// <summary>
            /// Both modal calls ignore animated and return a task that has already completed,
            /// whereas on the platform the push or pop can animate and its task finishes when the
            /// transition does.
            /// </summary>
            public override Task PushModalAsync(Page page, bool animated)
            {
                if (page == null)
                    throw new ArgumentNullException(nameof(page));
                if (owner.modalStack.Contains(page))
                    throw new InvalidOperationException("The page is already on the modal stack.");
                var previous = owner.modalStack.LastOrDefault() ?? owner.mainPage;
                owner.modalStack.Add(page);
                owner.AddLogicalChild(page);
                previous?.SendDisappearing();
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public override Task<Page> PopModalAsync(bool animated)
            {
                if (owner.modalStack.Count == 0)
                    throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
                var page = owner.modalStack[owner.modalStack.Count - 1];
                owner.modalStack.RemoveAt(owner.modalStack.Count - 1);
                owner.RemoveLogicalChild(page);
                page.SendDisappearing();
                (owner.modalStack.LastOrDefault() ?? owner.mainPage)?.SendAppearing();
                return Task.FromResult(page);
            }

            public override Task PushAsync(Page page, bool animated) => throw NeedsNavigationPage();

            public override Task<Page> PopAsync(bool animated) => throw NeedsNavigationPage();

            public override Task PopToRootAsync(bool animated) => throw NeedsNavigationPage();

            public override void InsertPageBefore(Page page, Page before) => throw NeedsNavigationPage();

            public override void RemovePage(Page page) => throw NeedsNavigationPage();

            static Exception NeedsNavigationPage() =>
                new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }
    }
}
