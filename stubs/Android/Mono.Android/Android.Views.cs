// Stand-in for Android.Views and Android.Views.InputMethods of Mono.Android (not served here): a view tree that
// holds values (ids, visibility, bounds, listeners) and draws nothing, a layout pass that measures nothing (each child
// fills its group), the window, touch events, the layout inflater (it reads the app's Resources/layout/*.xml) and the
// soft keyboard's state.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        LightStatusBar = 8192,
    }

    public class View : Java.Lang.Object
    {
        IOnTouchListener touchListener;
        int[] drawableState;
        bool attached;

        public View(Context context)
        {
            Context = context;
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public Context Context { get; }

        public Resources Resources => Context?.Resources ?? Android.App.Application.Context.Resources;

        /// <summary>
        /// Ids start at 0 here, while Android's views start at View.NO_ID (-1). FindViewById treats
        /// 0 as "no id", where Android treats only -1 so.
        /// </summary>
        public int Id { get; set; }

        public virtual ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        internal ViewGroup ParentGroup { get; set; }

        internal Android.Graphics.Color? BackgroundColor { get; private set; }

        public virtual Android.Content.Res.ColorStateList BackgroundTintList { get; set; }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public bool IsAttachedToWindow => attached;

        public IBinder WindowToken => attached ? (Context as Android.App.Activity)?.Window.Token : null;

        public bool IsLayoutRequested { get; private set; }

        public event EventHandler Click;

        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            IsLayoutRequested = false;
            // OnLayout always gets changed as true here, while Android passes whether the frame
            // actually moved or changed size.
            OnLayout(true, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewById(int id) => id == 0 ? null : FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

        // A touch reaches the view's listener first; an unconsumed "up" is a click.
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // A disabled view refuses every touch here. Android's disabled clickable view still
            // consumes touches without clicking. As in Android, the touch listener is skipped
            // while disabled.
            if (!Enabled)
                return false;
            if (touchListener != null && touchListener.OnTouch(this, e))
                return true;
            // Unlike Android, an Up alone makes a click: no earlier Down, no pressed state and no
            // check that the touch lies inside the view are needed.
            return e.Action == MotionEventActions.Up && PerformClick();
        }

        public virtual bool PerformClick()
        {
            var handler = Click;
            if (handler == null)
                return false;
            handler(this, EventArgs.Empty);
            return true;
        }

        public virtual void JumpDrawablesToCurrentState()
        {
        }

        public void RefreshDrawableState() => drawableState = OnCreateDrawableState(0);

        public int[] GetDrawableState() => drawableState ??= OnCreateDrawableState(0);

        public virtual int[] OnCreateDrawableState(int extraSpace)
        {
            var states = new List<int>();
            if (Enabled)
                states.Add(Android.Resource.Attribute.StateEnabled);
            var result = new int[states.Count + extraSpace];
            states.CopyTo(result);
            return result;
        }

        protected static int[] MergeDrawableStates(int[] baseState, int[] additionalState)
        {
            var i = baseState.Length - 1;
            while (i >= 0 && baseState[i] == 0)
                i--;
            Array.Copy(additionalState, 0, baseState, i + 1, additionalState.Length);
            return baseState;
        }

        public void ForceLayout() => IsLayoutRequested = true;

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        internal virtual void AttachToWindow()
        {
            if (attached)
                return;
            attached = true;
            OnAttachedToWindow();
        }

        internal virtual void DetachFromWindow()
        {
            if (!attached)
                return;
            attached = false;
            OnDetachedFromWindow();
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            // Android throws Java.Lang.IllegalStateException here, not InvalidOperationException.
            if (child.ParentGroup != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            // An index past the end appends here. Android appends only for a negative index and
            // throws IndexOutOfBoundsException for one above the child count.
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
            child.ParentGroup = this;
            if (IsAttachedToWindow)
                child.AttachToWindow();
        }

        public virtual void RemoveView(View view)
        {
            if (!children.Remove(view))
                return;
            view.ParentGroup = null;
            view.DetachFromWindow();
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children.ToArray())
                RemoveView(child);
        }

        // Nothing is measured: each child fills the group, as a match_parent child does.
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            foreach (var child in children.ToArray())
                child.Layout(0, 0, right - left, bottom - top);
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal override void AttachToWindow()
        {
            base.AttachToWindow();
            foreach (var child in children.ToArray())
                child.AttachToWindow();
        }

        internal override void DetachFromWindow()
        {
            foreach (var child in children.ToArray())
                child.DetachFromWindow();
            base.DetachFromWindow();
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        MotionEvent()
        {
        }

        public MotionEventActions Action { get; private set; }

        public float RawX { get; private set; }

        public float RawY { get; private set; }

        /// <summary>
        /// GetX and GetY give the raw screen coordinates here, while Android gives them relative to
        /// the view that receives the event.
        /// </summary>
        public float GetX() => RawX;

        public float GetY() => RawY;

        public long DownTime { get; private set; }

        public long EventTime { get; private set; }

        public static MotionEvent Obtain(long downTime, long eventTime, [GeneratedEnum] MotionEventActions action, float x, float y, [GeneratedEnum] MetaKeyStates metaState) =>
            new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, RawX = x, RawY = y };
    }

    public interface IMenu
    {
    }

    public interface IMenuItem
    {
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustUnspecified = 0,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48,
    }

    public sealed class WindowManagerLayoutParams : Java.Lang.Object
    {
        public SoftInput SoftInputMode { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        readonly FrameLayout decor;

        internal Window(Context context)
        {
            decor = new FrameLayout(context);
        }

        public View DecorView => decor;

        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;

        internal IBinder Token { get; } = new Binder();

        internal View CurrentFocus { get; set; }

        internal void SetContentView(View view)
        {
            decor.RemoveAllViews();
            decor.AddView(view);
        }
    }

    // Builds views from the app's layout files (Resources/layout/<name>.xml beside the app).
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidXml = "http://schemas.android.com/apk/res/android";

        readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public Context Context => context;

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var name = AppPackage.GetName("Layout", resource);
            var file = name == null ? null : AppPackage.ResourceFile("layout", name, ".xml");
            if (file == null)
                throw new Resources.NotFoundException("Resource ID #0x" + resource.ToString("x") + " is not a layout");
            var view = Build(XDocument.Load(file).Root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Build(XElement element)
        {
            var view = Create(element.Name.LocalName, element.HasElements);
            var id = (string)element.Attribute(AndroidXml + "id");
            if (id != null)
                view.Id = AppPackage.GetId("Id", id.Substring(id.IndexOf('/') + 1));
            switch ((string)element.Attribute(AndroidXml + "visibility"))
            {
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
            }
            var text = AppPackage.ResolveText((string)element.Attribute(AndroidXml + "text"));
            var hint = AppPackage.ResolveText((string)element.Attribute(AndroidXml + "hint"));
            if (view is TextView textView)
            {
                if (text != null)
                    textView.Text = text;
                if (hint != null)
                    textView.Hint = hint;
            }
            else if (view is Google.Android.Material.TextField.TextInputLayout inputLayout && hint != null)
            {
                inputLayout.Hint = hint;
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                    group.AddView(Build(child));
            }
            return view;
        }

        View Create(string tag, bool hasChildren)
        {
            switch (tag)
            {
                case "TextView":
                    return new TextView(context);
                case "Button":
                    return new Button(context);
                case "EditText":
                    return new EditText(context);
                case "ImageView":
                    return new ImageView(context);
                case "ImageButton":
                    return new ImageButton(context);
                case "LinearLayout":
                    return new LinearLayout(context);
                case "com.google.android.material.textfield.TextInputLayout":
                    return new Google.Android.Material.TextField.TextInputLayout(context);
                case "com.google.android.material.textfield.TextInputEditText":
                    return new Google.Android.Material.TextField.TextInputEditText(context);
                case "com.google.android.material.tabs.TabLayout":
                    return new Google.Android.Material.Tabs.TabLayout(context);
                case "View":
                    return new View(context);
                default:
                    // Android throws an InflateException for a tag that names no known class. This
                    // stub instead builds a FrameLayout for a tag with children or ending in
                    // Layout or Toolbar, and a plain View for any other.
                    return hasChildren || tag.EndsWith("Layout", StringComparison.Ordinal) || tag.EndsWith("Toolbar", StringComparison.Ordinal)
                        ? new FrameLayout(context)
                        : new View(context);
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    // The soft keyboard: only whether it is up.
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Phone = new InputMethodManager();

        bool shown;

        InputMethodManager()
        {
        }

        /// <summary>
        /// Android's IsActive reports whether a view is active in the input method, not whether the
        /// keyboard is shown as here.
        /// </summary>
        public bool IsActive() => shown;

        /// <summary>
        /// Any non-null token, with any flags, hides the keyboard here. Android acts only when the
        /// token is that of the window holding the focused input view.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, [GeneratedEnum] HideSoftInputFlags flags)
        {
            if (windowToken == null || !shown)
                return false;
            shown = false;
            return true;
        }

        public void ToggleSoftInput([GeneratedEnum] ShowFlags showFlags, [GeneratedEnum] HideSoftInputFlags hideFlags) => shown = !shown;
    }
}
