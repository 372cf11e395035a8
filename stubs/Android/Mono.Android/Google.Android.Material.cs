// Stand-in for Xamarin.Google.Android.Material (not served here): the floating action button, the text input
// layout and the tab layout, holding their state; tabs are child views that can be tapped.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context)
            : base(context)
        {
        }

        public bool UseCompatPadding { get; set; }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context)
            : base(context)
        {
        }

        // The edit text inside this layout.
        public EditText EditText => Find(this);

        public string Hint { get; set; }

        static EditText Find(ViewGroup group)
        {
            for (var i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                if (child is EditText editText)
                    return editText;
                if (child is ViewGroup inner && Find(inner) is EditText found)
                    return found;
            }
            return null;
        }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context)
            : base(context)
        {
        }
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout : FrameLayout
    {
        readonly List<Tab> tabs = new List<Tab>();
        Tab selected;

        public TabLayout(Context context)
            : base(context)
        {
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public int SelectedTabPosition => selected?.Position ?? -1;

        public Tab NewTab() => new Tab(this);

        // As on Android, the first tab added is selected.
        public void AddTab(Tab tab)
        {
            tabs.Add(tab);
            AddView(tab.View);
            if (tabs.Count == 1)
                SelectTab(tab);
        }

        public void RemoveAllTabs()
        {
            tabs.Clear();
            RemoveAllViews();
            selected = null;
        }

        void SelectTab(Tab tab)
        {
            // Selecting the tab that is already selected raises nothing in this stub, and no event
            // reports the tab that lost selection, unlike Android's TabLayout, which reports both
            // the reselected tab and the unselected one.
            if (selected == tab)
                return;
            selected = tab;
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }

        public class Tab : Java.Lang.Object
        {
            readonly TabLayout parent;

            internal Tab(TabLayout parent)
            {
                this.parent = parent;
                View = new TextView(parent.Context);
                View.Click += (sender, e) => Select();
            }

            // The tab's own view: its text, and a tap selects it.
            internal TextView View { get; }

            public string Text => View.Text;

            public int Position => parent.tabs.IndexOf(this);

            public bool IsSelected => parent.selected == this;

            public Tab SetText(string text)
            {
                View.Text = text;
                return this;
            }

            public void Select()
            {
                if (parent.tabs.Contains(this))
                    parent.SelectTab(this);
            }
        }
    }
}
