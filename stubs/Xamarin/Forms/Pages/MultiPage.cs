// Stand-in for Xamarin.Forms.MultiPage<T> and TabbedPage: child pages, one of them current; switching the current
// page (while on screen) makes the old one disappear and the new one appear.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ElementCollection<T> children;
        T current;

        protected MultiPage()
        {
            children = new ElementCollection<T>(this, added: page =>
            {
                if (current == null)
                    CurrentPage = page;
            }, removed: page =>
            {
                if (ReferenceEquals(current, page))
                    CurrentPage = children.FirstOrDefault();
            });
        }

        public IList<T> Children => children;

        public T CurrentPage
        {
            get => current;
            set
            {
                if (ReferenceEquals(current, value))
                    return;
                var previous = current;
                current = value;
                OnPropertyChanged();
                if (HasAppeared)
                {
                    previous?.SendDisappearing();
                    value?.SendAppearing();
                }
                // Forms' MultiPage also raises its public CurrentPageChanged event at this point;
                // this stub has no such event and only calls the OnCurrentPageChanged override.
                OnCurrentPageChanged();
            }
        }

        internal override Page ShownPage => current;

        internal override IEnumerable<Element> ScreenChildren => current == null ? Enumerable.Empty<Element>() : new Element[] { current };

        protected virtual void OnCurrentPageChanged()
        {
        }

        protected override bool OnBackButtonPressed() => current?.SendBackButtonPressed() == true || base.OnBackButtonPressed();
    }

    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), Color.Default);

        public TabbedPage()
        {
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

        public new IPlatformElementConfiguration<T, TabbedPage> On<T>() => new PlatformElementConfiguration<T, TabbedPage>(this);
    }
}
