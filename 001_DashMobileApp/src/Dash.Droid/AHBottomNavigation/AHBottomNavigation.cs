/*
 * Shows one tab per item, each with an icon, a title and a badge, and keeps four lists in step by
 * index: items and notification strings are appended together in AddItem, and CreateItems rebuilds
 * the title and badge views from them whenever items or display flags change. Taps and
 * SetCurrentItem both go through UpdateItems, which lets the listener veto the selection, moves
 * the current index, refreshes which titles show and then runs the Forms command. Badges are
 * re-applied from the stored strings after every rebuild, so a badge set before a later AddItem is
 * kept.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Dash.Droid.AHBottomNavigation
{
    /// <summary>
    /// The bottom navigation bar (our port of AHBottomNavigation): one tab per item, each with its icon,
    /// its title and a notification badge. A tap selects the tab through the listener, then reports the
    /// item to the handler Forms gave; on pages other than the main page a tap on the current tab is
    /// reported too, so that it can take the user back to that tab's root.
    /// </summary>
    public class AHBottomNavigation : FrameLayout
    {
        /// <summary>
        /// Index-aligned with _notifications: AddItem appends to both, so position i in one is
        /// position i in the other, which SetNotification and UpdateNotifications rely on.
        /// </summary>
        private readonly List<AHBottomNavigationItem> _items = new List<AHBottomNavigationItem>();
        private readonly List<string> _notifications = new List<string>();
        /// <summary>
        /// Rebuilt from scratch by CreateItems; entry i belongs to _items[i].
        /// </summary>
        private readonly List<TextView> _titleViews = new List<TextView>();
        private readonly List<TextView> _badgeViews = new List<TextView>();
        private readonly LinearLayout _itemsLayout;

        /// <summary>
        /// May veto a tap by returning false, in which case nothing changes and the Forms command
        /// is not run.
        /// </summary>
        private IOnTabSelectedListener _tabSelectedListener;
        private Xamarin.Forms.Command _updatedItemHandler;
        /// <summary>
        /// Starts at 0, so before any selection the first tab already counts as selected and a
        /// first tap on it is a reselect.
        /// </summary>
        private int _currentItem;
        /// <summary>
        /// Defaults to true, which means a tap on the current tab is not reported until a page says
        /// otherwise.
        /// </summary>
        private bool _isMainPage = true;
        private bool _behaviorTranslationEnabled = true;
        private bool _forceTint;
        private bool _forceTitlesDisplay;
        private bool _colored;

        public AHBottomNavigation(Context context) : base(context)
        {
            _itemsLayout = new LinearLayout(context);
            AddView(_itemsLayout);
        }

        public interface IOnTabSelectedListener
        {
            bool OnTabSelected(int position, bool wasSelected);
        }

        public void AddItem(AHBottomNavigationItem item)
        {
            _items.Add(item);
            _notifications.Add(string.Empty);
            // The whole row is rebuilt on each add, so adding n items builds views n times.
            CreateItems();
        }

        public void SetBehaviorTranslationEnabled(bool behaviorTranslationEnabled)
        {
            _behaviorTranslationEnabled = behaviorTranslationEnabled;
        }

        public void SetForceTint(bool forceTint)
        {
            _forceTint = forceTint;
            CreateItems();
        }

        public void SetForceTitlesDisplay(bool forceTitlesDisplay)
        {
            _forceTitlesDisplay = forceTitlesDisplay;
            CreateItems();
        }

        public void SetColored(bool colored)
        {
            _colored = colored;
            CreateItems();
        }

        public void SetNotification(int nbNotification, int itemPosition)
        {
            // Zero becomes the empty string, which hides the badge; 5 becomes "5".
            SetNotification(nbNotification == 0 ? string.Empty : nbNotification.ToString(), itemPosition);
        }

        public void SetNotification(string title, int itemPosition)
        {
            // Checked against _items.Count, which always equals the number of stored
            // notifications.
            if (itemPosition < 0 || itemPosition >= _items.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(itemPosition), $"The position is out of bounds (items: {_items.Count}).");
            }

            // Null is stored as empty so the badge is hidden rather than showing nothing.
            _notifications[itemPosition] = title ?? string.Empty;
            UpdateNotifications();
        }

        public void SetCurrentItem(int position, bool useCallback)
        {
            // An out-of-range position is ignored silently here, whereas SetNotification throws
            // for one.
            if (position < 0 || position >= _items.Count)
            {
                return;
            }

            UpdateItems(position, useCallback);
        }

        public void SetOnTabSelectedListener(IOnTabSelectedListener tabSelectedListener)
        {
            _tabSelectedListener = tabSelectedListener;
        }

        public void SetIsMainPage(bool isMainPage)
        {
            _isMainPage = isMainPage;
        }

        public void SetUpdatedItemHandler(Xamarin.Forms.Command updatedItemHandler)
        {
            _updatedItemHandler = updatedItemHandler;
        }

        private void CreateItems()
        {
            // All three view collections are cleared together so the new views line up again with
            // indices from 0.
            _itemsLayout.RemoveAllViews();
            _titleViews.Clear();
            _badgeViews.Clear();

            for (int i = 0; i < _items.Count; i++)
            {
                // A copy of the loop variable, because a for loop's variable is shared by all
                // iterations and every click handler would otherwise see the final value of i.
                var position = i;
                var itemView = new LinearLayout(Context);
                var icon = new ImageView(Context);
                var title = new TextView(Context) { Text = _items[i].Title };
                var badge = new TextView(Context);

                icon.SetImageResource(_items[i].DrawableRes);
                itemView.Click += (sender, e) => UpdateItems(position, true);
                // The title gets its own handler as well, so a tap on the text selects the tab
                // just like a tap on the item.
                title.Click += (sender, e) => UpdateItems(position, true);

                itemView.AddView(icon);
                itemView.AddView(title);
                itemView.AddView(badge);
                _itemsLayout.AddView(itemView);

                _titleViews.Add(title);
                _badgeViews.Add(badge);
            }

            UpdateTitles();
            UpdateNotifications();
        }

        private void UpdateItems(int itemIndex, bool useCallback)
        {
            // Example: current tab 2 and tab 2 is tapped gives true; tab 0 tapped gives false.
            var wasSelected = _currentItem == itemIndex;

            if (_tabSelectedListener != null && useCallback)
            {
                // The veto returns before the index changes and before the Forms command runs.
                if (!_tabSelectedListener.OnTabSelected(itemIndex, wasSelected))
                {
                    return;
                }
            }

            if (!wasSelected)
            {
                _currentItem = itemIndex;
                UpdateTitles();
            }

            // Tapping a new tab always runs the command; tapping the current tab runs it only off
            // the main page. SetCurrentItem with useCallback false skips both the listener and the
            // command.
            if (useCallback && (!wasSelected || !_isMainPage))
            {
                _updatedItemHandler?.Execute(itemIndex);
            }
        }

        /// <summary>
        /// With more than three items only the current one shows its title, unless titles are forced.
        /// </summary>
        private void UpdateTitles()
        {
            for (int i = 0; i < _titleViews.Count; i++)
            {
                // Example: four items, current 1, titles not forced: only index 1 shows its title;
                // with three items every title shows.
                var showTitle = _forceTitlesDisplay || _items.Count <= 3 || i == _currentItem;
                _titleViews[i].Visibility = showTitle ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdateNotifications()
        {
            for (int i = 0; i < _badgeViews.Count; i++)
            {
                _badgeViews[i].Text = _notifications[i];
                // An empty string hides the badge; any other text shows it.
                _badgeViews[i].Visibility = string.IsNullOrEmpty(_notifications[i]) ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }
}
