// Stand-in for Xamarin.Forms.Page and ContentPage: appearing/disappearing (once each, forwarded to the page shown
// inside), the back button, and dialogs that wait until the phone's user answers (Phone.Dialogs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);

        bool hasAppeared;

        public Page()
        {
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ImageSource IconImageSource
        {
            get => (ImageSource)GetValue(IconImageSourceProperty);
            set => SetValue(IconImageSourceProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        // The page shown inside this one (NavigationPage's current page, a tabbed page's current tab).
        internal virtual Page ShownPage => null;

        internal bool HasAppeared => hasAppeared;

        // A page shown inside another fills it.
        internal override void SizeAllocated(double width, double height) => ShownPage?.Layout(new Rectangle(0, 0, width, height));

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        // Hook: the page comes on screen.
        public void SendAppearing()
        {
            if (hasAppeared)
                return;
            hasAppeared = true;
            // Only the OnAppearing override runs here; Xamarin.Forms also raises the page's
            // Appearing event at this point.
            OnAppearing();
            ShownPage?.SendAppearing();
        }

        // Hook: the page leaves the screen.
        public void SendDisappearing()
        {
            if (!hasAppeared)
                return;
            hasAppeared = false;
            ShownPage?.SendDisappearing();
            // Only the OnDisappearing override runs here; Xamarin.Forms also raises the page's
            // Disappearing event.
            OnDisappearing();
        }

        // Hook: the Back key; true when the page (or the navigation it is in) handled it.
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        // A modal page closes itself; otherwise Back is not handled here.
        protected virtual bool OnBackButtonPressed()
        {
            if (!(Parent is Application application) || ReferenceEquals(this, application.MainPage))
                return false;
            application.NavigationProxy.PopModalAsync();
            return true;
        }

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (string.IsNullOrEmpty(cancel))
                throw new ArgumentNullException(nameof(cancel));
            var answer = await Dialogs.Show("alert", title, message, new[] { accept, cancel });
            return answer != null && answer == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var all = new List<string> { destruction };
            all.AddRange(buttons ?? Array.Empty<string>());
            all.Add(cancel);
            return Dialogs.Show("actionsheet", title, null, all);
        }

        public IPlatformElementConfiguration<T, Page> On<T>() => new PlatformElementConfiguration<T, Page>(this);
    }

    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var page = (Element)bindable;
                page.RemoveLogicalChild((Element)oldValue);
                page.AddLogicalChild((Element)newValue);
            });

        public ContentPage()
        {
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        internal override IEnumerable<Element> ScreenChildren => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };

        // The content fills the page inside its padding.
        internal override void SizeAllocated(double width, double height)
        {
            if (Content == null)
                return;
            var padding = Padding;
            Xamarin.Forms.Layout.LayoutChildIntoBoundingRegion(Content, new Rectangle(padding.Left, padding.Top,
                Math.Max(0, width - padding.HorizontalThickness), Math.Max(0, height - padding.VerticalThickness)));
        }
    }
}
