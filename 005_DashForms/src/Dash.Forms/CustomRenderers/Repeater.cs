/*
 * A stack layout that builds one child view per item of a bound list and keeps those children in
 * step with the list. Setting ItemsSource rebuilds the children. If the list raises change
 * notifications, Items_CollectionChanged is subscribed and maps each Add, Remove, Replace, Move or
 * Reset onto inserts and removals in Children. Each child comes from CreateChildView, which uses
 * the item itself when it is a View and a template otherwise, then attaches a tap recognizer that
 * highlights the child and runs ItemTappedCommand.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Dash.Forms.CustomRenderers
{
	public sealed class Repeater : StackLayout
	{
		/// <summary>
		/// The change callback detaches from the old collection before attaching to the new one, so
		/// a replaced list stops driving this repeater.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
			"ItemsSource",
			typeof(IList),
			typeof(Repeater),
			null,
			BindingMode.TwoWay,
			null,
			ItemsPropertyChanged);

		// The following members are done for the DataTemplate to be settable in the xaml {Binding}
		private DataTemplate _itemTemplate;
		private DataTemplateSelector _itemTemplateSelector;

		public DataTemplate ItemTemplate
		{
			get => _itemTemplate;
			set
			{
				_itemTemplate = value;
				// When the template is a DataTemplateSelector it is also kept here, so
				// CreateChildView can pick a template per item. For a plain template this field
				// becomes null.
				_itemTemplateSelector = value as DataTemplateSelector;
			}
		}

		public IList ItemsSource
		{
			get => (IList)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public ICommand ItemTappedCommand { get; set; }

		/// <summary>
		/// Shared by every child's tap recognizer. Because OnItemTapped is static, the parameter
		/// has to carry the repeater, the child view and the item.
		/// </summary>
		private ICommand ItemTapped { get; } = new Command<ItemTappedCommandParameter>(OnItemTapped);
		private class ItemTappedCommandParameter
		{
			public object Sender { get; }
			public View View { get; }
			public object Item { get; }
			public ItemTappedCommandParameter(object sender, View view, object item)
			{
				Sender = sender;
				View = view;
				Item = item;
			}
		}

		private static void ItemsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var oldObservableCollection = oldValue as INotifyCollectionChanged;
			var newObservableCollection = newValue as INotifyCollectionChanged;
			var newList = newValue as IList;

			var repeater = bindable as Repeater;
			if (repeater != null)
			{
				if (oldObservableCollection != null)
				{
					oldObservableCollection.CollectionChanged -= repeater.Items_CollectionChanged;
				}

				if (newObservableCollection != null)
				{
					newObservableCollection.CollectionChanged += repeater.Items_CollectionChanged;
				}

				if (newList != null)
				{
					// Children are rebuilt only when the new value is a list. Setting ItemsSource
					// to null unsubscribes but leaves the existing children in place.
					repeater.Children.Clear();
					repeater.AddChildren(newList, -1);
				}
			}
		}

		private void AddChildren(IList newItems, int newStartingIndex)
		{
			if (newStartingIndex > -1)
			{
				// Add at the given index.
				for (var i = newItems.Count - 1; i >= 0; i--)
				{
					// Inserting from last to first at the same index keeps the original order. For
					// example, items A and B at index 2 end up as A at 2 and B at 3.
					Children.Insert(newStartingIndex, CreateChildView(newItems[i]));
				}
			}
			else
			{
				// Add in FIFO order.
				foreach (var i in newItems)
				{
					Children.Add(CreateChildView(i));
				}
			}
		}

		private void RemoveChildren(IList oldItems, int oldStartingIndex)
		{
			if (oldStartingIndex > -1)
			{
				// Remove from the given index
				foreach (var i in oldItems)
				{
					// Each removal shifts later children down, so removing at the same index once
					// per old item drops the whole contiguous run.
					Children.RemoveAt(oldStartingIndex);
				}
			}
			else
			{
				// Remove in FIFO order
				foreach (View child in oldItems)
				{
					Children.Remove(child);
				}
			}
		}

		private void ReplaceChildren(IList oldItems, IList newItems, int oldStartingIndex, int newStartingIndex)
		{
			RemoveChildren(oldItems, oldStartingIndex);

			if (newStartingIndex == -1)
			{
				AddChildren(newItems, newStartingIndex);
				return;
			}

			// Replace from the given index.
			for (var i = newItems.Count - 1; i >= 0; i--)
			{
				Children.Insert(newStartingIndex, CreateChildView(newItems[i]));
			}
		}

		private void MoveChildren(IList oldItems, IList newItems, int oldStartingIndex, int newStartingIndex)
		{
			RemoveChildren(oldItems, oldStartingIndex);
			AddChildren(newItems, newStartingIndex);
		}

		private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					AddChildren(e.NewItems, e.NewStartingIndex);
					break;
				case NotifyCollectionChangedAction.Remove:
					RemoveChildren(e.OldItems, e.OldStartingIndex);
					break;
				case NotifyCollectionChangedAction.Reset:
					// Reset only clears the children; nothing is rebuilt from the list's current
					// contents.
					Children.Clear();
					break;
				case NotifyCollectionChangedAction.Replace:
					ReplaceChildren(e.OldItems, e.NewItems, e.OldStartingIndex, e.NewStartingIndex);
					break;
				case NotifyCollectionChangedAction.Move:
					MoveChildren(e.OldItems, e.NewItems, e.OldStartingIndex, e.NewStartingIndex);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private View CreateChildView(object item)
		{
			// If the item is a View
			var view = item as View;

			// Otherwise use the control template if set
			if (view == null)
			{
				if (ItemTemplate == null)
				{
					ItemTemplate = new DataTemplate(CreateDefaultView);
				}

				// If a selector is present it chooses the template for this item. The chosen
				// template, or the plain one, is instantiated and cast to View, which gives null
				// when the content is not a View.
				view = (_itemTemplateSelector?.SelectTemplate(item, this) ?? ItemTemplate).CreateContent() as View;

				// Set the control's binding context
				if (view != null)
				{
					view.BindingContext = item;
				}
			}

			// Add a tap gesture
			view?.GestureRecognizers.Add(
				new TapGestureRecognizer
				{
					Command = ItemTapped,
					CommandParameter = new ItemTappedCommandParameter(this, view, item)
				});

			return view;
		}

		private View CreateDefaultView()
		{
			return new ContentView { Content = new Label { Text = BindingContext?.ToString() } };
		}

		/// <summary>
		/// Declared async void so it can await the highlight delay. The colour changes to #BABABA
		/// for 250 ms and is then restored, but only when a command is set. Execute is skipped when
		/// CanExecute returns false.
		/// </summary>
		private static async void OnItemTapped(ItemTappedCommandParameter parameter)
		{
			if (parameter != null)
			{
				var repeater = parameter.Sender as Repeater;
				if (repeater != null)
				{
					var originalBgColor = Color.Transparent;
					if (parameter.View != null && repeater.ItemTappedCommand != null)
					{
						originalBgColor = parameter.View.BackgroundColor;
						parameter.View.BackgroundColor = Color.FromHex("#BABABA");
						await Task.Delay(250);
					}

					if (repeater.ItemTappedCommand != null && repeater.ItemTappedCommand.CanExecute(parameter.Item))
					{
						repeater.ItemTappedCommand.Execute(parameter.Item);
					}

					if (parameter.View != null && repeater.ItemTappedCommand != null)
					{
						parameter.View.BackgroundColor = originalBgColor;
					}
				}
			}
		}
	}

}
