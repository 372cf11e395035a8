// Stand-in for Xamarin.Forms.Cell, ViewCell and MenuItem (the cells' context actions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>
    /// Forms' Cell also has Tapped, Appearing and Disappearing events; this stub has none of them.
    /// </summary>
    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        readonly ElementCollection<MenuItem> contextActions;

        protected Cell()
        {
            contextActions = new ElementCollection<MenuItem>(this);
        }

        public IList<MenuItem> ContextActions => contextActions;

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public double Height { get; set; } = -1;
    }

    public class ViewCell : Cell
    {
        View view;

        public ViewCell()
        {
        }

        public View View
        {
            get => view;
            set
            {
                if (ReferenceEquals(view, value))
                    return;
                RemoveLogicalChild(view);
                view = value;
                AddLogicalChild(value);
                OnPropertyChanged();
            }
        }

        internal override IEnumerable<Element> ScreenChildren => view == null ? Enumerable.Empty<Element>() : new Element[] { view };
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public MenuItem()
        {
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public bool IsDestructive
        {
            get => (bool)GetValue(IsDestructiveProperty);
            set => SetValue(IsDestructiveProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public event EventHandler Clicked;

        // Hook: the user chose this item (a cell's context action).
        public void Activate()
        {
            var command = Command;
            var parameter = CommandParameter;
            if (command != null && IsEnabled && command.CanExecute(parameter))
                command.Execute(parameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
