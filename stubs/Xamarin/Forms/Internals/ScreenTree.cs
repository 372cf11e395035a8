// Stand-in hook (Xamarin.Forms.Internals): what is on the phone's screen, for the host to show it, and what the
// user does to it (taps, typing, toggling, picking, Back), done the way Forms' platform renderers do it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.Internals
{
    public static class ScreenTree
    {
        // The children shown under an element, in screen order: Application → top modal page or MainPage;
        // NavigationPage → current page; TabbedPage → current tab; ContentPage/ContentView/Frame/ScrollView → content;
        // layouts → children; ListView → header, (group header cell,) item cells, footer; TableView → cells;
        // ViewCell → its view; CarouselView → the view of the item at Position. Hidden elements are included
        // (check VisualElement.IsVisible).
        public static IReadOnlyList<Element> GetChildren(Element element) =>
            element == null ? Array.Empty<Element>() : element.ScreenChildren.Where(c => c != null).ToList();

        // The page the user sees: top modal or main page, down through navigation and tabbed pages.
        public static Page GetShownPage(Application application)
        {
            var page = GetChildren(application).OfType<Page>().FirstOrDefault();
            while (page?.ShownPage != null)
                page = page.ShownPage;
            return page;
        }

        // Every element on screen below the root, depth first (hidden ones skipped when asked).
        public static IEnumerable<Element> Descendants(Element root, bool visibleOnly = true)
        {
            foreach (var child in GetChildren(root))
            {
                if (visibleOnly && child is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return child;
                foreach (var below in Descendants(child, visibleOnly))
                    yield return below;
            }
        }

        // The text an element shows (labels, buttons, entries, editors, pickers, spans), or null.
        public static string GetText(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.Text ?? label.FormattedText?.ToString();
                case Button button:
                    return button.Text;
                case InputView input:
                    return input.Text;
                case Picker picker:
                    return picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;
                case MenuItem item:
                    return item.Text;
                default:
                    return null;
            }
        }

        // Sources shown by images (FFImageLoading's CachedImage included): the file name or URL, or null.
        public static string GetImageSource(Element element) =>
            (element?.GetType().GetProperty("Source")?.GetValue(element) as ImageSource)?.ToString();
    }

    public static class UserActions
    {
        // A tap as the platform delivers it: buttons click, list cells are tapped through their ListView
        // (selection, ItemTapped), table cells get Tapped, menu items activate, views run their tap recognizers
        // that want this many taps (count 2 = a double tap). Returns false when the element takes no such tap
        // (or is disabled).
        public static bool Tap(Element element, int count = 1)
        {
            switch (element)
            {
                case Button button:
                    if (!button.IsEnabled)
                        return false;
                    button.SendClicked();
                    return true;
                case MenuItem item:
                    item.Activate();
                    return true;
                case Cell cell:
                    if (!cell.IsEnabled)
                        return false;
                    if (cell.Parent is ListView list)
                    {
                        if (!list.TryLocate(cell, out var group, out var index))
                            return false;
                        list.NotifyRowTapped(group, index, cell);
                        return true;
                    }
                    return true;
                case View view:
                    if (!view.IsEnabled)
                        return false;
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired == count).ToList();
                    foreach (var tap in taps)
                        tap.SendTapped(view);
                    return taps.Count > 0;
                default:
                    return false;
            }
        }

        // Typing replaces the text of an entry or editor (bindings stay; TwoWay ones write back).
        public static void Type(InputView input, string text) => input.SetValueFromRenderer(InputView.TextProperty, text);

        public static void Toggle(Switch toggle) => toggle.SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);

        public static void Pick(Picker picker, int index) => picker.SetValueFromRenderer(Picker.SelectedIndexProperty, index);

        public static void Swipe(CarouselView carousel, int position) => carousel.SetValueFromRenderer(CarouselView.PositionProperty, position);

        public static void PullToRefresh(ListView list) => list.SendRefreshing();

        // The Back key: the shown top page (modal or main) handles it; false means the app did not, so the
        // activity would close.
        public static bool Back(Application application)
        {
            var top = ScreenTree.GetChildren(application).OfType<Page>().FirstOrDefault();
            return top != null && top.SendBackButtonPressed();
        }
    }
}
