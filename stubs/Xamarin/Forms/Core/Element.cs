// Stand-in for Xamarin.Forms.Element and NavigableElement: the element tree. Setting Parent hands down the
// BindingContext and links the element's navigation proxy to its parent's, so an element's Navigation captured
// early starts working once the element is placed in a page that is pushed or shown.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        Element parent;
        readonly List<Element> logicalChildren = new List<Element>();
        ObservableCollection<Effect> effects;

        protected Element()
        {
        }

        internal NavigationProxy NavigationProxy { get; set; } = new NavigationProxy();

        public Element Parent
        {
            get => parent;
            set
            {
                if (ReferenceEquals(parent, value))
                    return;
                parent?.logicalChildren.Remove(this);
                parent = value;
                if (value != null && !value.logicalChildren.Contains(this))
                    value.logicalChildren.Add(this);
                NavigationProxy.Inner = value?.NavigationProxy;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        public IList<Effect> Effects => effects ?? (effects = new ObservableCollection<Effect>());

        public Guid Id { get; } = Guid.NewGuid();

        internal IReadOnlyList<Element> LogicalChildren => logicalChildren;

        // What is on screen under this element, in order (for the host's screen and the ScreenTree hook).
        internal virtual IEnumerable<Element> ScreenChildren => Enumerable.Empty<Element>();

        // Hook: what the user does on screen (typing, toggling, picking) arrives like this; bindings stay and TwoWay ones write back.
        public void SetValueFromRenderer(BindableProperty property, object value) =>
            SetValueCore(property ?? throw new ArgumentNullException(nameof(property)), value, ValueSource.Platform);

        internal void AddLogicalChild(Element child)
        {
            if (child != null)
                child.Parent = this;
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child != null && ReferenceEquals(child.parent, this))
                child.Parent = null;
        }

        protected virtual void OnParentSet()
        {
        }

        protected override void OnBindingContextChanged()
        {
            var context = BindingContext;
            foreach (var child in logicalChildren.ToArray())
                SetInheritedBindingContext(child, context);
            base.OnBindingContextChanged();
        }
    }

    public class NavigableElement : Element
    {
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(
            nameof(Style), typeof(Style), typeof(NavigableElement), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((Style)oldValue)?.Unapply(bindable);
                ((Style)newValue)?.Apply(bindable);
            });

        internal NavigableElement()
        {
        }

        public INavigation Navigation => NavigationProxy;

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }
    }
}
