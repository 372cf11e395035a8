// Stand-in for Xamarin.Forms.INavigation and its proxy. Every element has a proxy linked to its parent's, up to the
// NavigationPage (page stack) and the Application (modal stack). A proxy not linked yet keeps what is pushed on it
// and hands it on once it is linked, as Forms' NavigationProxy does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }

        IReadOnlyList<Page> ModalStack { get; }

        void InsertPageBefore(Page page, Page before);

        Task<Page> PopAsync();

        Task<Page> PopAsync(bool animated);

        Task<Page> PopModalAsync();

        Task<Page> PopModalAsync(bool animated);

        Task PopToRootAsync();

        Task PopToRootAsync(bool animated);

        Task PushAsync(Page page);

        Task PushAsync(Page page, bool animated);

        Task PushModalAsync(Page page);

        Task PushModalAsync(Page page, bool animated);

        void RemovePage(Page page);
    }

    internal class NavigationProxy : INavigation
    {
        NavigationProxy inner;
        List<Page> pendingPushes = new List<Page>();
        List<Page> pendingModals = new List<Page>();

        public NavigationProxy Inner
        {
            get => inner;
            set
            {
                if (ReferenceEquals(inner, value))
                    return;
                inner = value;
                if (value == null)
                    return;
                var pushes = pendingPushes;
                var modals = pendingModals;
                pendingPushes = new List<Page>();
                pendingModals = new List<Page>();
                foreach (var page in pushes)
                    value.PushAsync(page);
                foreach (var page in modals)
                    value.PushModalAsync(page);
            }
        }

        public virtual IReadOnlyList<Page> NavigationStack => inner?.NavigationStack ?? pendingPushes.ToList();

        public virtual IReadOnlyList<Page> ModalStack => inner?.ModalStack ?? pendingModals.ToList();

        public virtual void InsertPageBefore(Page page, Page before)
        {
            if (inner != null)
            {
                inner.InsertPageBefore(page, before);
                return;
            }
            var index = pendingPushes.IndexOf(before);
            if (index < 0)
                throw new ArgumentException("before must be in the pushed stack of the current context", nameof(before));
            pendingPushes.Insert(index, page);
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public virtual Task<Page> PopAsync(bool animated)
        {
            if (inner != null)
                return inner.PopAsync(animated);
            return Task.FromResult(PopLast(pendingPushes));
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public virtual Task<Page> PopModalAsync(bool animated)
        {
            if (inner != null)
                return inner.PopModalAsync(animated);
            return Task.FromResult(PopLast(pendingModals));
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public virtual Task PopToRootAsync(bool animated)
        {
            if (inner != null)
                return inner.PopToRootAsync(animated);
            if (pendingPushes.Count > 1)
                pendingPushes.RemoveRange(1, pendingPushes.Count - 1);
            return Task.CompletedTask;
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public virtual Task PushAsync(Page page, bool animated)
        {
            if (inner != null)
                return inner.PushAsync(page, animated);
            pendingPushes.Add(page ?? throw new ArgumentNullException(nameof(page)));
            return Task.CompletedTask;
        }

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public virtual Task PushModalAsync(Page page, bool animated)
        {
            if (inner != null)
                return inner.PushModalAsync(page, animated);
            pendingModals.Add(page ?? throw new ArgumentNullException(nameof(page)));
            return Task.CompletedTask;
        }

        public virtual void RemovePage(Page page)
        {
            if (inner != null)
                inner.RemovePage(page);
            else
                pendingPushes.Remove(page);
        }

        static Page PopLast(List<Page> pages)
        {
            if (pages.Count == 0)
                return null;
            var page = pages[pages.Count - 1];
            pages.RemoveAt(pages.Count - 1);
            return page;
        }
    }
}
