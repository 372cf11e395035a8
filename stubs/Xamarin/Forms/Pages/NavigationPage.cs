// Stand-in for Xamarin.Forms.NavigationPage: a stack of pages. Pushed pages get the NavigationPage as Parent (and
// so a working Navigation); popped ones lose it. When the NavigationPage is on screen, the page that leaves gets
// OnDisappearing and the one that shows gets OnAppearing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> stack = new List<Page>();

        public NavigationPage()
        {
            NavigationProxy = new StackNavigation(this);
        }

        public NavigationPage(Page root) : this()
        {
            Push(root ?? throw new ArgumentNullException(nameof(root)));
        }

        public Color BarBackgroundColor
        {
            get => (Color)GetValue(BarBackgroundColorProperty);
            set => SetValue(BarBackgroundColorProperty, value);
        }

        public Color BarTextColor
        {
            get => (Color)GetValue(BarTextColorProperty);
            set => SetValue(BarTextColorProperty, value);
        }

        public Page CurrentPage => stack.LastOrDefault();

        internal override Page ShownPage => CurrentPage;

        internal override IEnumerable<Element> ScreenChildren => CurrentPage == null ? Enumerable.Empty<Element>() : new Element[] { CurrentPage };

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
                return true;
            if (stack.Count > 1)
            {
                Pop();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        void Push(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (stack.Contains(page))
                throw new InvalidOperationException("Page must not already be in the navigation stack.");
            var previous = CurrentPage;
            stack.Add(page);
            AddLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared)
            {
                previous?.SendDisappearing();
                page.SendAppearing();
            }
        }

        Page Pop()
        {
            if (stack.Count <= 1)
                return null;
            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            RemoveLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared)
            {
                page.SendDisappearing();
                CurrentPage?.SendAppearing();
            }
            return page;
        }

        void PopToRoot()
        {
            if (stack.Count <= 1)
                return;
            var top = CurrentPage;
            var removed = stack.Skip(1).Reverse().ToList();
            stack.RemoveRange(1, stack.Count - 1);
            foreach (var page in removed)
                RemoveLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared)
            {
                top.SendDisappearing();
                CurrentPage.SendAppearing();
            }
        }

        void Insert(Page page, Page before)
        {
            var index = stack.IndexOf(before);
            if (index < 0)
                throw new ArgumentException("before must be in the navigation stack", nameof(before));
            if (stack.Contains(page))
                throw new ArgumentException("Cannot insert page which is already in the navigation stack", nameof(page));
            stack.Insert(index, page);
            AddLogicalChild(page);
        }

        /// <summary>
        /// Removing a page that is not on the stack does nothing here, and removing a root page
        /// that is also the current page does nothing because Pop refuses the last page;
        /// Xamarin.Forms throws an ArgumentException in the first case and an
        /// InvalidOperationException in the second.
        /// </summary>
        void Remove(Page page)
        {
            if (ReferenceEquals(page, CurrentPage))
            {
                Pop();
                return;
            }
            if (stack.Remove(page))
                RemoveLogicalChild(page);
        }

        // The NavigationPage's own Navigation: page stack here, modal stack further up.
        sealed class StackNavigation : NavigationProxy
        {
            readonly NavigationPage owner;

            public StackNavigation(NavigationPage owner) => this.owner = owner;

            public override IReadOnlyList<Page> NavigationStack => owner.stack.ToList();

            /// <summary>
            /// animated is ignored and the task has already completed when it is returned;
            /// Xamarin.Forms can animate the push and completes the task once the new page is
            /// shown.
            /// </summary>
            public override Task PushAsync(Page page, bool animated)
            {
                owner.Push(page);
                return Task.CompletedTask;
            }

            public override Task<Page> PopAsync(bool animated) => Task.FromResult(owner.Pop());

            public override Task PopToRootAsync(bool animated)
            {
                owner.PopToRoot();
                return Task.CompletedTask;
            }

            public override void InsertPageBefore(Page page, Page before) => owner.Insert(page, before);

            public override void RemovePage(Page page) => owner.Remove(page);
        }
    }
}
