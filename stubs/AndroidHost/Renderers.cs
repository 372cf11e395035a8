// Stand-in for the phone: the part of Forms' Android platform that lays the shown page out in native views. Each
// element of the shown page gets its renderer once (the one the app exports for its type, through Registrar), which
// attaches the element's effects; the renderers' views are nested like the elements, the page's view is the
// activity's content and the window's views are laid out across the screen. Renderers of elements that leave the
// page, or of pages that leave the app, are disposed.
using System;
using System.Collections.Generic;
using System.Linq;
using Activity = Android.App.Activity;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using ViewStates = Android.Views.ViewStates;

namespace AndroidHost
{
    internal sealed class Renderers
    {
        readonly Activity activity;
        readonly Action<Exception> crashed;
        readonly Dictionary<Page, HashSet<VisualElement>> byPage = new Dictionary<Page, HashSet<VisualElement>>();
        readonly Dictionary<AView, AViewGroup> parents = new Dictionary<AView, AViewGroup>();
        readonly HashSet<VisualElement> failed = new HashSet<VisualElement>();
        Page shownPage;

        public Renderers(Activity activity, Action<Exception> crashed)
        {
            this.activity = activity;
            this.crashed = crashed;
        }

        // Brings the native views in line with what the application shows now (on the main thread).
        public void Update(Application application)
        {
            var page = application == null ? null : ScreenTree.GetShownPage(application);
            if (page == null)
                return;
            var now = new HashSet<VisualElement>();
            var pageRenderer = Ensure(page, null, now);
            if (pageRenderer == null)
                return;
            Visit(page, pageRenderer.View as AViewGroup, now);
            if (!ReferenceEquals(page, shownPage))
            {
                shownPage = page;
                activity.SetContentView(pageRenderer.View);
            }
            var screen = activity.Resources.DisplayMetrics;
            activity.Window.DecorView.Layout(0, 0, screen.WidthPixels, screen.HeightPixels);
            if (byPage.TryGetValue(page, out var before))
                foreach (var gone in before.Where(e => !now.Contains(e)).ToList())
                    Release(gone);
            byPage[page] = now;
            foreach (var left in byPage.Keys.Where(p => !InApplication(p, application)).ToList())
            {
                foreach (var element in byPage[left])
                    Release(element);
                byPage.Remove(left);
            }
        }

        void Visit(Element element, AViewGroup parentView, HashSet<VisualElement> now)
        {
            foreach (var child in ScreenTree.GetChildren(element))
            {
                var view = parentView;
                if (child is VisualElement visual)
                    view = Ensure(visual, parentView, now)?.View as AViewGroup ?? parentView;
                Visit(child, view, now);
            }
        }

        IVisualElementRenderer Ensure(VisualElement element, AViewGroup parent, HashSet<VisualElement> now)
        {
            now.Add(element);
            if (failed.Contains(element))
                return null;
            var renderer = Platform.GetRenderer(element);
            if (renderer == null)
            {
                try
                {
                    renderer = Platform.CreateRendererWithContext(element, activity);
                }
                catch (Exception e)
                {
                    failed.Add(element);
                    crashed(e);
                    return null;
                }
            }
            var view = renderer.View;
            if (view == null)
                return renderer;
            view.Visibility = element.IsVisible ? ViewStates.Visible : ViewStates.Gone;
            if (parent != null && (!parents.TryGetValue(view, out var current) || !ReferenceEquals(current, parent)))
            {
                current?.RemoveView(view);
                parent.AddView(view);
                parents[view] = parent;
            }
            return renderer;
        }

        void Release(VisualElement element)
        {
            var renderer = Platform.GetRenderer(element);
            if (renderer == null)
                return;
            if (renderer.View != null && parents.TryGetValue(renderer.View, out var parent))
            {
                parent.RemoveView(renderer.View);
                parents.Remove(renderer.View);
            }
            try
            {
                renderer.Dispose();
            }
            catch (Exception e)
            {
                crashed(e);
            }
        }

        static bool InApplication(Element element, Application application)
        {
            for (var e = element; e != null; e = e.Parent)
                if (ReferenceEquals(e, application))
                    return true;
            return false;
        }
    }
}
