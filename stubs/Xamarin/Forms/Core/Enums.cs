// Stand-in for Xamarin.Forms' enumerations used by the app.
using System;

namespace Xamarin.Forms
{
    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2,
    }

    public enum NamedSize
    {
        Default,
        Micro,
        Small,
        Medium,
        Large,
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End,
    }

    public enum LineBreakMode
    {
        NoWrap,
        WordWrap,
        CharacterWrap,
        HeadTruncation,
        TailTruncation,
        MiddleTruncation,
    }

    public enum Aspect
    {
        AspectFit,
        AspectFill,
        Fill,
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal,
    }

    public enum ScrollOrientation
    {
        Vertical,
        Horizontal,
        Both,
    }

    public enum ScrollBarVisibility
    {
        Default,
        Always,
        Never,
    }

    public enum ScrollToPosition
    {
        MakeVisible,
        Start,
        Center,
        End,
    }

    public enum SeparatorVisibility
    {
        Default,
        None,
    }

    /// <summary>
    /// Forms also has RecycleElementAndDataTemplate in this enum; this stub keeps only these two
    /// values.
    /// </summary>
    public enum ListViewCachingStrategy
    {
        RetainElement,
        RecycleElement,
    }

    public enum ReturnType
    {
        Default,
        Done,
        Go,
        Next,
        Search,
        Send,
    }

    [Flags]
    public enum KeyboardFlags
    {
        None = 0,
        CapitalizeSentence = 1,
        Spellcheck = 2,
        Suggestions = 4,
        CapitalizeWord = 8,
        CapitalizeCharacter = 16,
        CapitalizeNone = 32,
        All = -1,
    }

    public enum EditorAutoSizeOption
    {
        Disabled,
        TextChanges,
    }

    public enum TableIntent
    {
        Menu,
        Settings,
        Form,
        Data,
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = 3,
        SizeProportional = 12,
        All = -1,
    }

    public enum DependencyFetchTarget
    {
        GlobalInstance,
        NewInstance,
    }

    public enum TargetIdiom
    {
        Unsupported,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch,
    }

    public enum MeasureFlags
    {
        None,
        IncludeMargins,
    }
}
