// Stand-in for Xamarin.Forms.Effect and RoutingEffect. The platform part (stubs/Android's PlatformEffect, created by the
// host from Registrar.GetEffectType) is attached to an element with SendAttached.
using System.ComponentModel;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract class Effect
    {
        protected Effect()
        {
        }

        public Element Element { get; private set; }

        public bool IsAttached { get; private set; }

        public string ResolveId { get; internal set; }

        // The effect registered under that id ("Group.Name"), or null.
        public static Effect Resolve(string name)
        {
            var type = Registrar.GetEffectType(name);
            if (type == null)
                return null;
            var effect = (Effect)System.Activator.CreateInstance(type);
            effect.ResolveId = name;
            return effect;
        }

        protected abstract void OnAttached();

        protected abstract void OnDetached();

        protected virtual void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
        }

        // Hook: the platform attaches the effect to the element it decorates.
        public void SendAttached(Element element)
        {
            if (IsAttached)
                return;
            Element = element;
            if (element != null)
                element.PropertyChanged += ElementPropertyChanged;
            IsAttached = true;
            OnAttached();
        }

        public void SendDetached()
        {
            if (!IsAttached)
                return;
            OnDetached();
            IsAttached = false;
            if (Element != null)
                Element.PropertyChanged -= ElementPropertyChanged;
        }

        void ElementPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(e);
    }

    // The cross-platform handle of an effect: only its id; the platform finds the real effect by it.
    public class RoutingEffect : Effect
    {
        protected RoutingEffect(string effectId)
        {
            ResolveId = effectId;
        }

        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }
    }
}
