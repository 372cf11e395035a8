// Stand-in for the phone: what its screen shows, read from the shown page of Forms (and from the native views of the
// app's own renderers, e.g. the bottom tab bar), as a list of lines the user can read and act on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dash.Forms.CustomRenderers;
using Phone;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using ATextView = Android.Widget.TextView;
using AImageView = Android.Widget.ImageView;
using AWebView = Android.Webkit.WebView;
using ViewStates = Android.Views.ViewStates;

namespace AndroidHost
{
    internal enum ShownKind
    {
        Page,
        Text,
        Button,
        Entry,
        Editor,
        Switch,
        Picker,
        Row,
        Header,
        Menu,
        Native,
        Image,
        Icon,
        Other,
        Dialog,
    }

    // One line of the screen: what it says, and what the user would touch to act on it.
    internal sealed class Shown
    {
        public int Depth;
        public ShownKind Kind;
        public string Line;
        public List<string> Texts = new List<string>();
        public Element Element;
        public AView Native;
    }

    internal static class ScreenReader
    {
        const string PasswordDot = "•";

        public static List<Shown> Read(Application application)
        {
            var lines = new List<Shown>();
            var page = application == null ? null : ScreenTree.GetShownPage(application);
            if (page == null)
                return lines;
            var title = string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : $"{page.Title} ({page.GetType().Name})";
            lines.Add(new Shown { Kind = ShownKind.Page, Line = "== " + title + " ==", Element = page });
            foreach (var child in ScreenTree.GetChildren(page))
                Walk(child, 1, lines);
            if (page.IsBusy)
                lines.Add(new Shown { Depth = 1, Kind = ShownKind.Other, Line = "(busy…)" });
            var hud = AndroidHUD.AndHUD.Shared;
            if (hud.IsShowing)
                lines.Add(new Shown { Depth = 0, Kind = ShownKind.Other, Line = "(progress" + (string.IsNullOrWhiteSpace(hud.CurrentStatus) ? "" : ": " + hud.CurrentStatus) + ")" });
            foreach (var dialog in Dialogs.Open)
                AddDialog(dialog, lines);
            return lines;
        }

        public static string Format(IEnumerable<Shown> lines) =>
            string.Join(Environment.NewLine, lines.Where(l => l.Line != null).Select(l => new string(' ', 2 * l.Depth) + l.Line));

        static bool IsShown(Element element) =>
            !(element is VisualElement visual) || (visual.IsVisible && visual.Opacity > 0);

        static void Walk(Element element, int depth, List<Shown> lines)
        {
            if (!IsShown(element))
                return;
            var renderer = element is VisualElement visual ? Platform.GetRenderer(visual) : null;
            var custom = renderer != null && Registrar.GetRendererType(element.GetType()) != null;
            switch (element)
            {
                case Label label:
                    var text = custom ? NativeText(renderer.View) ?? ScreenTree.GetText(label) : ScreenTree.GetText(label);
                    if (!string.IsNullOrWhiteSpace(text))
                        lines.Add(Item(ShownKind.Text, depth, Quote(text) + TapMark(label), label, text));
                    return;
                case Button button when custom && NativeEntries(renderer.View).Count > 0:
                    AddNative(button, renderer.View, depth, "segments", lines);
                    return;
                case Button button:
                    var caption = button.Text ?? ScreenTree.GetImageSource(button) ?? "button";
                    lines.Add(Item(ShownKind.Button, depth, "[" + caption + "]" + (button.IsEnabled ? "" : " (disabled)"), button, caption));
                    return;
                case Entry entry:
                    var edit = custom ? Handset.FindEditText(renderer.View) : null;
                    var end = edit?.GetCompoundDrawables()[2];
                    var endName = end == null ? null : DrawableName(end) ?? "image";
                    lines.Add(Item(ShownKind.Entry, depth, InputLine("entry", entry, entry.IsPassword) + (end == null ? "" : " (icon " + endName + ")"), entry, entry.Placeholder));
                    // The icon at the entry's end (its edit text's end drawable): "FIELD icon" or its name.
                    if (end != null)
                        lines.Add(new Shown { Depth = depth + 1, Kind = ShownKind.Icon, Line = null, Element = entry, Native = edit, Texts = { (entry.Placeholder + " icon").Trim(), endName } });
                    return;
                case Editor editor:
                    lines.Add(Item(ShownKind.Editor, depth, InputLine("editor", editor, false), editor, editor.Placeholder));
                    return;
                case Switch toggle:
                    lines.Add(Item(ShownKind.Switch, depth, "switch " + (toggle.IsToggled ? "[on]" : "[off]") + Disabled(toggle), toggle));
                    return;
                case Picker picker:
                    lines.Add(Item(ShownKind.Picker, depth, PickerLine(picker), picker, picker.Title));
                    return;
                case BottomNavigationView tabs when renderer != null:
                    AddNative(tabs, renderer.View, depth, "tab bar", lines);
                    return;
                // A web view is read as its address, or as its HTML title and length. A real phone
                // would draw the page itself instead.
                case WebView web:
                    lines.Add(Item(ShownKind.Other, depth, "web page: " + WebSource(web.Source, renderer?.View), web));
                    return;
                case NativeViewWrapper wrapper when wrapper.NativeView is AImageView button && button.Visibility == ViewStates.Visible:
                    var icon = DrawableName(button.Drawable) ?? "button";
                    lines.Add(new Shown { Depth = depth, Kind = ShownKind.Image, Line = "(button " + icon + ") ›", Element = wrapper, Native = button, Texts = { icon } });
                    return;
                case Xamarin.Forms.Maps.Map map:
                    // The markers a custom renderer put on the Google map, else the Forms pins.
                    var markers = NativeMap(renderer?.View)?.Markers ?? new List<Android.Gms.Maps.Model.Marker>();
                    lines.Add(Item(ShownKind.Other, depth, "map" + (map.Pins.Count == 0 && markers.Count == 0 ? "" : ":"), map));
                    if (markers.Count > 0)
                        foreach (var marker in markers)
                            lines.Add(Item(ShownKind.Text, depth + 1, "pin " + Quote(marker.Title ?? "") + (string.IsNullOrEmpty(marker.Snippet) ? "" : " " + marker.Snippet), map, marker.Title));
                    else
                        foreach (var pin in map.Pins)
                            lines.Add(Item(ShownKind.Text, depth + 1, "pin " + Quote(pin.Label) + (string.IsNullOrEmpty(pin.Address) ? "" : " " + pin.Address), pin, pin.Label));
                    return;
                case Xamarin.RangeSlider.Forms.RangeSlider range:
                    string Thumb(Xamarin.RangeSlider.Common.Thumb thumb, float value) => range.FormatLabel?.Invoke(thumb, value) ?? value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    lines.Add(Item(ShownKind.Other, depth, $"range slider: {Thumb(Xamarin.RangeSlider.Common.Thumb.Lower, range.LowerValue)} – {Thumb(Xamarin.RangeSlider.Common.Thumb.Upper, range.UpperValue)} ({range.LowerValue:0.##} – {range.UpperValue:0.##} of {range.MinimumValue:0.##} – {range.MaximumValue:0.##})" + Disabled(range), range));
                    return;
                case ActivityIndicator spinner:
                    if (spinner.IsRunning)
                        lines.Add(Item(ShownKind.Other, depth, "(loading…)", spinner));
                    return;
                case ListView list:
                    WalkList(list, depth, lines);
                    return;
                case TableView table:
                    WalkTable(table, depth, lines);
                    return;
                case Cell cell:
                    AddRow(cell, depth, lines);
                    return;
                case View view when IsImage(view):
                    if (HasTaps(view))
                    {
                        var source = ScreenTree.GetImageSource(view) ?? "image";
                        lines.Add(Item(ShownKind.Image, depth, "(image " + source + ")" + TapMark(view), view, source));
                    }
                    return;
            }
            if (custom && !(element is Layout) && NativeEntries(renderer.View).Count > 0)
            {
                AddNative(element, renderer.View, depth, "", lines);
                return;
            }
            var childDepth = depth;
            if (element is View group && HasTaps(group))
            {
                // A tappable group: its texts are read together, and a tap on any of them taps the group.
                var texts = TextsIn(group, withControls: false).ToList();
                var images = texts.Count > 0 ? new List<string>() : ScreenTree.Descendants(group).Select(ScreenTree.GetImageSource).Where(i => !string.IsNullOrEmpty(i)).ToList();
                var said = texts.Count > 0 ? string.Join(" · ", texts.Select(Quote)) : images.Count > 0 ? "(image " + string.Join(", ", images) + ")" : "(tap)";
                lines.Add(Item(ShownKind.Other, depth, "» " + said, group, texts.Concat(images).ToArray()));
                childDepth = depth + 1;
                if (!ScreenTree.Descendants(group).Any(IsControl))
                    return;
                foreach (var child in ScreenTree.GetChildren(element))
                    WalkControlsOnly(child, childDepth, lines);
                return;
            }
            foreach (var child in ScreenTree.GetChildren(element))
                Walk(child, childDepth, lines);
        }

        // Inside a row or a tappable group, only what can be acted on separately gets its own line.
        static void WalkControlsOnly(Element element, int depth, List<Shown> lines)
        {
            if (!IsShown(element))
                return;
            if (IsControl(element))
            {
                Walk(element, depth, lines);
                return;
            }
            foreach (var child in ScreenTree.GetChildren(element))
                WalkControlsOnly(child, depth, lines);
        }

        static bool IsControl(Element element) =>
            element is Button || element is InputView || element is Switch || element is Picker || element is ListView
            || element is BottomNavigationView || (element is View view && !(element is Layout) && !(element is Label) && HasTaps(view));

        static void WalkList(ListView list, int depth, List<Shown> lines)
        {
            lines.Add(Item(ShownKind.Other, depth, "list" + (list.IsRefreshing ? " (refreshing…)" : "") + ":", list));
            var groups = list.IsGroupingEnabled && list.ItemsSource != null ? list.ItemsSource.Cast<object>().ToList() : new List<object>();
            foreach (var child in ScreenTree.GetChildren(list))
            {
                if (!IsShown(child))
                    continue;
                if (child is Cell cell && groups.Count > 0 && groups.Any(g => ReferenceEquals(g, cell.BindingContext)))
                {
                    var texts = TextsIn(cell).ToList();
                    if (texts.Count > 0)
                        lines.Add(Item(ShownKind.Header, depth + 1, "— " + string.Join(" · ", texts) + " —", cell, texts.ToArray()));
                    continue;
                }
                if (child is Cell row)
                    AddRow(row, depth + 1, lines);
                else
                    Walk(child, depth + 1, lines);
            }
        }

        static void WalkTable(TableView table, int depth, List<Shown> lines)
        {
            lines.Add(Item(ShownKind.Other, depth, "table:", table));
            foreach (var section in table.Root)
            {
                if (!string.IsNullOrWhiteSpace(section.Title))
                    lines.Add(new Shown { Depth = depth + 1, Kind = ShownKind.Header, Line = "— " + section.Title + " —" });
                foreach (var cell in section)
                    AddRow(cell, depth + 1, lines);
            }
        }

        static void AddRow(Cell cell, int depth, List<Shown> lines)
        {
            if (!IsShown(cell))
                return;
            var texts = TextsIn(cell, withControls: false).ToList();
            var menu = cell.ContextActions.Where(m => !string.IsNullOrEmpty(m.Text)).ToList();
            var line = "• " + (texts.Count == 0 ? "(row)" : string.Join(" · ", texts.Select(Quote)));
            // The row's context actions are listed on the row itself here. On Android, a Forms
            // ListView shows them only after a long press on the row, in the action bar.
            if (menu.Count > 0)
                line += "  (menu: " + string.Join(", ", menu.Select(m => m.Text)) + ")";
            lines.Add(Item(ShownKind.Row, depth, line, cell, texts.ToArray()));
            foreach (var item in menu)
                lines.Add(new Shown { Depth = depth + 1, Kind = ShownKind.Menu, Line = null, Element = item, Texts = { item.Text } });
            foreach (var child in ScreenTree.GetChildren(cell))
                WalkControlsOnly(child, depth + 1, lines);
        }

        // The texts a user reads in an element (labels, buttons, pickers, native texts of custom renderers), in order.
        // Controls inside (buttons, pickers) are left out when they get lines of their own.
        public static IEnumerable<string> TextsIn(Element root, bool withControls = true)
        {
            var own = TextOf(root);
            if (own != null)
            {
                yield return own;
                yield break;
            }
            foreach (var element in ScreenTree.Descendants(root))
            {
                if (!IsShown(element) || element is InputView || element is Switch)
                    continue;
                if (!withControls && (element is Button || element is Picker))
                    continue;
                var text = TextOf(element);
                if (!string.IsNullOrWhiteSpace(text))
                    yield return text.Trim();
            }
        }

        static string TextOf(Element element)
        {
            if (!(element is Label) && !(element is Button) && !(element is Picker))
                return null;
            if (element is VisualElement visual && Platform.GetRenderer(visual) is IVisualElementRenderer renderer
                && Registrar.GetRendererType(element.GetType()) != null)
            {
                var native = NativeText(renderer.View);
                if (!string.IsNullOrWhiteSpace(native))
                    return native;
            }
            return ScreenTree.GetText(element);
        }

        static void AddNative(Element element, AView view, int depth, string name, List<Shown> lines)
        {
            var entries = NativeEntries(view);
            if (entries.Count == 0)
                return;
            var selected = element.GetType().GetProperty("SelectedIndex")?.GetValue(element) as int? ?? -1;
            var shown = entries.Select((e, i) => i == selected ? "[" + e.Text + "]" : e.Text);
            lines.Add(Item(ShownKind.Other, depth, (name.Length == 0 ? "" : name + ": ") + string.Join(" | ", shown), element));
            foreach (var entry in entries)
                lines.Add(new Shown { Depth = depth + 1, Kind = ShownKind.Native, Line = null, Element = element, Native = entry.View, Texts = { entry.Title } });
        }

        sealed class NativeEntry
        {
            public string Title;
            public string Text;
            public AView View;
        }

        // The texts of native views: a group holding an icon and texts is one entry ("Alerts (2)"); text views side by
        // side with nothing else (tabs of a TabLayout) are one entry each.
        static List<NativeEntry> NativeEntries(AView root)
        {
            var entries = new List<NativeEntry>();
            Collect(root, entries);
            return entries;
        }

        static void Collect(AView view, List<NativeEntry> entries)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            if (view is ATextView single)
            {
                if (!string.IsNullOrWhiteSpace(single.Text))
                    entries.Add(new NativeEntry { Title = single.Text.Trim(), Text = single.Text.Trim(), View = single });
                return;
            }
            if (!(view is AViewGroup group))
                return;
            var children = Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).Where(c => c != null && c.Visibility == ViewStates.Visible).ToList();
            var texts = children.OfType<ATextView>().Where(t => !string.IsNullOrWhiteSpace(t.Text)).ToList();
            var mixed = children.Any(c => !(c is ATextView)) && children.All(c => !(c is AViewGroup));
            if (mixed && texts.Count > 0)
            {
                var title = texts[0].Text.Trim();
                var rest = texts.Skip(1).Select(t => t.Text.Trim()).ToList();
                entries.Add(new NativeEntry { Title = title, Text = title + (rest.Count == 0 ? "" : " (" + string.Join(", ", rest) + ")"), View = texts[0] });
                return;
            }
            foreach (var child in children)
                Collect(child, entries);
        }

        static string NativeText(AView view)
        {
            var entries = NativeEntries(view);
            return entries.Count == 0 ? null : string.Join(" ", entries.Select(e => e.Text));
        }

        static void AddDialog(PhoneDialog dialog, List<Shown> lines)
        {
            var head = dialog.Kind == "actionsheet" ? "action sheet" : "dialog";
            lines.Add(new Shown { Depth = 0, Kind = ShownKind.Dialog, Line = "┌ " + head + (string.IsNullOrWhiteSpace(dialog.Title) ? "" : ": " + dialog.Title) });
            if (!string.IsNullOrWhiteSpace(dialog.Message))
                foreach (var part in dialog.Message.Replace("\r", "").Split('\n'))
                    lines.Add(new Shown { Depth = 0, Kind = ShownKind.Dialog, Line = "│ " + part });
            lines.Add(new Shown { Depth = 0, Kind = ShownKind.Dialog, Line = "└ " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")) });
        }

        static Shown Item(ShownKind kind, int depth, string line, Element element, params string[] texts)
        {
            var item = new Shown { Kind = kind, Depth = depth, Line = line, Element = element };
            foreach (var text in texts)
                if (!string.IsNullOrWhiteSpace(text))
                    item.Texts.Add(text.Trim());
            return item;
        }

        static string InputLine(string kind, InputView input, bool password)
        {
            var text = input.Text ?? string.Empty;
            if (password)
                text = string.Concat(Enumerable.Repeat(PasswordDot, text.Length));
            var name = string.IsNullOrWhiteSpace(input.Placeholder) ? "" : " " + Quote(input.Placeholder);
            return kind + name + ": " + (text.Length == 0 ? "___" : Quote(text)) + (input.IsReadOnly ? " (read-only)" : "") + Disabled(input);
        }

        static string PickerLine(Picker picker)
        {
            var selected = ScreenTree.GetText(picker);
            var items = picker.Items.ToList();
            // Up to 12 of the picker's items are listed inline, with a count of the rest. On
            // Android, a Forms Picker shows only its selected item until it is tapped, and then a
            // dialog lists the items.
            var list = items.Count == 0 ? "" : "  {" + string.Join(" | ", items.Take(12)) + (items.Count > 12 ? $" | … {items.Count - 12} more" : "") + "}";
            return "picker" + (string.IsNullOrWhiteSpace(picker.Title) ? "" : " " + Quote(picker.Title)) + ": " + (selected == null ? "___" : Quote(selected)) + list + Disabled(picker);
        }

        static string WebSource(WebViewSource source, AView native)
        {
            switch (source)
            {
                case UrlWebViewSource url:
                    return url.Url ?? "(empty)";
                case HtmlWebViewSource html:
                    // The page's <title>, as the web view shows it, when it has one.
                    var title = System.Text.RegularExpressions.Regex.Match(html.Html ?? "", "<title[^>]*>(.*?)</title>",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline).Groups[1].Value.Trim();
                    return "(html" + (title.Length > 0 ? " " + Quote(title) : "") + ", " + (html.Html?.Length ?? 0) + " characters)";
            }
            // A renderer that loads the page itself (the app's CustomWebView): the address and title its web view shows.
            var web = native as AWebView;
            for (var i = 0; web == null && native is AViewGroup group && i < group.ChildCount; i++)
                web = group.GetChildAt(i) as AWebView;
            if (string.IsNullOrEmpty(web?.Url))
                return "(empty)";
            return web.Url + (string.IsNullOrEmpty(web.Title) ? "" : " " + Quote(web.Title));
        }

        static Android.Gms.Maps.GoogleMap NativeMap(AView native)
        {
            if (native is Android.Gms.Maps.MapView mapView)
                return mapView.Map;
            for (var i = 0; native is AViewGroup group && i < group.ChildCount; i++)
                if (group.GetChildAt(i) is Android.Gms.Maps.MapView child)
                    return child.Map;
            return null;
        }

        // The name of a native image's drawable (its resource name), as the phone's accessibility tools would read it.
        static string DrawableName(Android.Graphics.Drawables.Drawable drawable) =>
            (drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap?.GetType()
                .GetProperty("Name", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                ?.GetValue(((Android.Graphics.Drawables.BitmapDrawable)drawable).Bitmap) as string;

        static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        /// <summary>
        /// The " ›" mark is added here for views with a tap gesture. A real screen shows no such
        /// mark, so a tappable label or image looks like any other.
        /// </summary>
        static string TapMark(View view) => HasTaps(view) ? " ›" : "";

        public static bool HasTaps(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static bool IsImage(View view) => view is Image || view.GetType().GetProperty("Source")?.PropertyType == typeof(ImageSource);

        static string Quote(string text) => "\"" + text.Replace("\r", "").Replace("\n", " ⏎ ") + "\"";
    }
}
