/*
 * Holds the app's shared look as static values: a page margin, sizes, per-platform font families,
 * a color palette, and ready-made Xamarin.Forms Style objects that a view takes by having one
 * assigned to its Style property. Fonts and colors come first and the styles are built from them
 * in static initializers. C# runs those initializers in textual order, so the font fields, Gray1
 * to Gray3 and ButtonSize must stay declared above any style that reads them, or that style gets
 * null or default values. Colors written with => are parsed from hex on every read, while members
 * set with { get; } = and the fields are computed once, when the class first initializes. The last
 * member sets browser-launch options from Xamarin.Essentials.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dash.Forms.Helpers
{
    /// <summary>
    /// Static and never instantiated; every view given one of these styles shares the single Style
    /// object its property returns, since each get-only property hands back the same instance on
    /// every read.
    /// </summary>
    public static class Styles

    {
        /// <summary>
        /// Thickness takes left, top, right, bottom, so this gives 20 on the sides and top and 5 at
        /// the bottom. It is a plain static field without readonly, so an assignment anywhere
        /// changes the value for every later reader.
        /// </summary>
        public static Thickness AppMargin = new Thickness(20, 20, 20, 5);

        /// <summary>
        /// RuntimePlatform.On gets a first value of 50 plus an iOS value of 44 and an Android value
        /// of 60, and picks one. The result is read once, during class initialization, and reused
        /// by the action and danger button styles for their height.
        /// </summary>
        private static int ButtonSize { get; } = RuntimePlatform.On(50, RuntimePlatform.iOS(44), RuntimePlatform.Android(60));
        /// <summary>
        /// These two sizes ignore the platform, unlike ButtonSize; the expression body returns the
        /// same literal on every read.
        /// </summary>
        public static int BannerImageSize => 175;
        public static int NavigationBarSize => 40;

        // Font-family
        private static readonly string _sansSerifFont = RuntimePlatform.On(RuntimePlatform.iOS("OpenSans-Regular"),
                                                           RuntimePlatform.Android("OpenSans-Regular.ttf#Regular"));
        /// <summary>
        /// Each font is named in two forms: iOS gets the font's own name, while Android gets the
        /// bundled file name followed by # and the style, the form Xamarin.Forms uses to find a
        /// font among Android assets. Unlike ButtonSize, no first default value is passed, so what
        /// other platforms receive rests on RuntimePlatform.On.
        /// </summary>
        private static readonly string _lightFontFamily = RuntimePlatform.On(RuntimePlatform.iOS("OpenSans-Light"),
                                                           RuntimePlatform.Android("OpenSans-Light.ttf#Light"));
        /// <summary>
        /// The bold family that TitleFontFamily copies below; titles and buttons reach it only
        /// through that alias.
        /// </summary>
        private static readonly string _montserratFontFamily = RuntimePlatform.On(RuntimePlatform.iOS("Montserrat-Bold"),
                                                           RuntimePlatform.Android("Montserrat-Bold.ttf#Bold"));


        /// <summary>
        /// These aliases copy the private fields while the class initializes, so they must stay
        /// below them. Most styles read DefaultFontFamily; the light family has no alias and is
        /// read directly by three styles.
        /// </summary>
        public static readonly string TitleFontFamily = _montserratFontFamily;
        public static readonly string DefaultFontFamily = _sansSerifFont;

        /// <summary>
        /// Plain numbers for FontSize, outside the NamedSize scale the styles use. As const values
        /// they are copied into each caller at compile time, so a changed number only reaches code
        /// that is rebuilt. Title at 35 falls between Xl (30) and Xxl (45).
        /// </summary>
        public static class CustomFontSize
        {
            public const double Xs = 8;
            public const double Xl = 30;
            public const double Xxl = 45;
            public const double Xxxl = 60;
            public const double Title = 35;
        }

        // Colors
        public static Color PriledorGreen => Color.FromHex("#8cb63c");
        /// <summary>
        /// Like the rest of the palette, these are expression-bodied, so Color.FromHex parses the
        /// string again on each read and returns the same color every time.
        /// </summary>
        public static Color PriledorBlue => Color.FromHex("#0094d8");
        public static Color PriledorNavy => Color.FromHex("#003043");
        public static Color PriledorPinkColor => Color.FromHex("#e83e8c");

        /// <summary>
        /// Role colors point at brand colors or at their own hex values, so changing a brand entry
        /// also changes every role and style built on it. PrimaryColor feeds the input and option
        /// labels and the outgoing message frame.
        /// </summary>
        public static Color PrimaryColor => PriledorNavy;
        public static Color SecondaryColor => Color.FromHex("#6C757D");
        public static Color InfoColor => PriledorBlue;
        /// <summary>
        /// SuccessColor backs the accept button; DangerColor below backs both the danger and
        /// decline buttons.
        /// </summary>
        public static Color SuccessColor => PriledorGreen;
        public static Color WarningColor => Color.FromHex("#f1c21b");
        public static Color DangerColor => Color.FromHex("#920A0A");
        public static Color PearlColor => Color.FromHex("#f1f1f1");
        /// <summary>
        /// An alias of SecondaryColor; changing the secondary hex changes gray text too.
        /// </summary>
        public static Color GrayTextColor => SecondaryColor;
        public static Color BlackTextColor => Color.FromHex("#2b2b2b");
        /// <summary>
        /// Resolves through InfoColor to the blue brand entry, the same color the action button
        /// reads directly from the brand entry.
        /// </summary>
        public static Color LinkColor => InfoColor;
        public static Color FabColor => PriledorPinkColor;
        /// <summary>
        /// Text color for the disabled entry and picker and the placeholder of the floating entry.
        /// </summary>
        public static Color LightBlackTextColor => Color.FromHex("#5c5a59");


        #region PopUp-Styles
        /// <summary>
        /// Same hex as LightBlackTextColor, but built once during initialization rather than on
        /// each read. The two are separate, so editing one leaves the other as it was.
        /// </summary>
        public static Color LightBlackColor { get; } = Color.FromHex("#5c5a59");
        #endregion

        /// <summary>
        /// Built once and read by styles below, so these must stay declared above them. Gray1
        /// colors the light bold labels, Gray2 the disabled input backgrounds, Gray3 the gray
        /// labels and gray separators.
        /// </summary>
        public static Color Gray1 { get; } = Color.FromHex("#c3cdd4");
        public static Color Gray2 { get; } = Color.FromHex("#c2c0c5");
        public static Color Gray3 { get; } = Color.FromHex("#8b8d90");

        #region Label Styles

        

        /// <summary>
        /// Label styles read font sizes through Device.GetNamedSize while the class initializes, so
        /// each size is fixed once for the platform the app runs on and is not looked up again.
        /// This one gives bold, small, black text in the default family.
        /// </summary>
        public static Style TimeLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters = {
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                new Setter { Property = Label.TextColorProperty, Value = BlackTextColor },
                new Setter{Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) },
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }
           
            }
        };

        #endregion

        #region Input and Picker Styles

        /// <summary>
        /// Looks disabled only through its colors and font; it sets no IsEnabled, so the entry
        /// still accepts input unless the page turns that off itself.
        /// </summary>
        public static Style DisabledEntryStyle { get; } = new Style(typeof(Entry))
        {
            Setters = {
                new Setter {Property = Entry.TextColorProperty, Value = LightBlackTextColor},
                new Setter{Property = Entry.BackgroundColorProperty, Value = Gray2},
                new Setter{Property = Entry.FontFamilyProperty, Value = DefaultFontFamily }
           }
        };

        /// <summary>
        /// The picker counterpart of the disabled entry, with the same three setters and values.
        /// </summary>
        public static Style DisabledPickerStyle { get; } = new Style(typeof(Picker))
        {
            Setters = {
                new Setter {Property = Picker.TextColorProperty, Value = LightBlackTextColor},
                new Setter{Property = Picker.BackgroundColorProperty, Value = Gray2},
                new Setter{Property = Picker.FontFamilyProperty, Value = DefaultFontFamily }
           }
        };

        /// <summary>
        /// Sets text and placeholder colors and the font but no background, so the platform's own
        /// entry background stays.
        /// </summary>
        public static Style FloatingEntryStyle { get; } = new Style(typeof(Entry))
        {
            Setters = {
                new Setter {Property = Entry.TextColorProperty, Value = BlackTextColor},
                new Setter {Property = Entry.PlaceholderColorProperty, Value = LightBlackTextColor},
                new Setter{Property = Entry.FontFamilyProperty, Value = DefaultFontFamily }
           }
        };

        #endregion

        #region Utils Styles
        /// <summary>
        /// Medium text in PrimaryColor; LinkLabelStyle below has the same size and font and differs
        /// only in color.
        /// </summary>
        public static Style MapOptionLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = PrimaryColor },
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label))},
                    new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }
                }
        };
        /// <summary>
        /// Colored like a link but carries no gesture, so a tap does nothing unless the view adds a
        /// recognizer.
        /// </summary>
        public static Style LinkLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = LinkColor },
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }

            }
        };
        #endregion

        #region Sections and Titles Labels

        /// <summary>
        /// Adds a top margin from RuntimePlatform.On, which gets a first value of 5 and an iOS
        /// value of 10, with 0 on the other three sides. The margin goes through
        /// View.MarginProperty, which Label inherits.
        /// </summary>
        public static Style InputLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = PrimaryColor },
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label))},
                new Setter { Property = View.MarginProperty, Value = new Thickness(0, RuntimePlatform.On(5, RuntimePlatform.iOS(10)), 0, 0) },
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }
            }
        };
        /// <summary>
        /// Small bold text in Gray1 using the title family rather than the default one.
        /// </summary>
        public static Style LightGrayBoldLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Gray1 },
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) },
                new Setter{Property = Label.FontFamilyProperty, Value = TitleFontFamily }
            }
        };
        /// <summary>
        /// Identical to NormalGrayLabelStyle below except for the bold setter.
        /// </summary>
        public static Style NormalBoldGrayLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Gray3},
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }

            }
        };
        public static Style NormalGrayLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Gray3},
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }
            }
        };

        /// <summary>
        /// Large bold white text in the default family, while BlackTitleStyle uses the title
        /// family, so the two titles do not share a font.
        /// </summary>
        public static Style WhiteTitleStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Color.White},
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }
            }
        };
        /// <summary>
        /// Matches BlackBoldLabelStyle setter for setter: black, bold, large, title family; either
        /// name gives the same look.
        /// </summary>
        public static Style BlackTitleStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = BlackTextColor},
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = TitleFontFamily }

            }
        };
        /// <summary>
        /// White medium text in the private light family.
        /// </summary>
        public static Style WhiteLightMediumStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Color.White},
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = _lightFontFamily }
            }
        };
        /// <summary>
        /// The plain black label; the small and bold variants below change only size or weight.
        /// </summary>
        public static Style BlackLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = BlackTextColor},
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }

            }
        };
        public static Style BlackBoldLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = BlackTextColor},
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = TitleFontFamily }

            }
        };
        public static Style BlackSmallLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = BlackTextColor},
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }

            }
        };

        public static Style BlackSmallBoldLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = BlackTextColor},
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }
            }
        };
        /// <summary>
        /// The white twin of BlackSmallBoldLabelStyle, with the same size, weight and family.
        /// </summary>
        public static Style WhiteSmallBoldLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Color.White},
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label))},
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }
            }
        };
        /// <summary>
        /// Large black text in the light family; the font setter comes before the size setter,
        /// which does not matter here because each setter targets a different property.
        /// </summary>
        public static Style BlackLightLabelStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = BlackTextColor},
                new Setter{Property = Label.FontFamilyProperty, Value = _lightFontFamily },
                new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label))},
            }
        };
        #endregion

        #region Button Styles
        /// <summary>
        /// The last three setters compare Device.RuntimePlatform with the literal "iOS". There the
        /// button gets an 8-unit corner radius and a 1-unit transparent border; elsewhere each
        /// property is set to its own BindableProperty default. As one branch is an int and the
        /// other an object, each conditional yields an object holding the chosen value. Height
        /// comes from ButtonSize, whose iOS and Android arguments are 44 and 60.
        /// </summary>
        public static Style ActionButtonStyle { get; } = new Style(typeof(Button))
        {
            Setters =
            {
                new Setter { Property = Button.TextColorProperty, Value = Color.White},
                new Setter { Property = Button.FontFamilyProperty, Value = TitleFontFamily },
                new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                new Setter { Property = Button.BackgroundColorProperty, Value = PriledorBlue },
                new Setter { Property = Button.HeightRequestProperty, Value = ButtonSize },
                new Setter { Property = Button.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                new Setter { Property = Button.CornerRadiusProperty, Value = Device.RuntimePlatform == "iOS" ? 8 : Button.CornerRadiusProperty.DefaultValue},
                new Setter { Property = Button.BorderWidthProperty, Value =  Device.RuntimePlatform == "iOS" ? 1 : Button.BorderWidthProperty.DefaultValue },
                new Setter { Property = Button.BorderColorProperty, Value = Device.RuntimePlatform == "iOS" ? Color.Transparent : Button.BorderColorProperty.DefaultValue}
            }
        };
        /// <summary>
        /// Built like ActionButtonStyle but with DangerColor as background and without the bold
        /// setter.
        /// </summary>
        public static Style DangerButtonStyle { get; } = new Style(typeof(Button))
        {
            Setters =
            {
                new Setter { Property = Button.TextColorProperty, Value = Color.White},
                new Setter { Property = Button.FontFamilyProperty, Value = TitleFontFamily },
                new Setter { Property = Button.BackgroundColorProperty, Value = DangerColor },
                new Setter { Property = Button.HeightRequestProperty, Value = ButtonSize },
                new Setter { Property = Button.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                new Setter { Property = Button.CornerRadiusProperty, Value = Device.RuntimePlatform == "iOS" ? 8 : Button.CornerRadiusProperty.DefaultValue},
                new Setter { Property = Button.BorderWidthProperty, Value =  Device.RuntimePlatform == "iOS" ? 1 : Button.BorderWidthProperty.DefaultValue },
                new Setter { Property = Button.BorderColorProperty, Value = Device.RuntimePlatform == "iOS" ? Color.Transparent : Button.BorderColorProperty.DefaultValue }
            }
        };
        /// <summary>
        /// Sets no height or horizontal options, so unlike the action and danger buttons it keeps
        /// its natural height and the layout's default placement.
        /// </summary>
        public static Style AcceptButtonStyle { get; } = new Style(typeof(Button))
        {
            Setters =
            {
                new Setter { Property = Button.TextColorProperty, Value = Color.White},
                new Setter { Property = Button.FontFamilyProperty, Value = TitleFontFamily },
                new Setter { Property = Button.BackgroundColorProperty, Value = SuccessColor },
                new Setter { Property = Button.CornerRadiusProperty, Value = Device.RuntimePlatform == "iOS" ? 8 : Button.CornerRadiusProperty.DefaultValue},
                new Setter { Property = Button.BorderWidthProperty, Value =  Device.RuntimePlatform == "iOS" ? 1 : Button.BorderWidthProperty.DefaultValue },
                new Setter { Property = Button.BorderColorProperty, Value = Device.RuntimePlatform == "iOS" ? Color.Transparent : Button.BorderColorProperty.DefaultValue}
            }
        };

        /// <summary>
        /// Same colors as DangerButtonStyle but sized like AcceptButtonStyle, with no height or
        /// fill setters.
        /// </summary>
        public static Style DeclineButtonStyle { get; } = new Style(typeof(Button))
        {
            Setters =
            {
                new Setter { Property = Button.TextColorProperty, Value = Color.White},
                new Setter { Property = Button.FontFamilyProperty, Value = TitleFontFamily },
                new Setter { Property = Button.BackgroundColorProperty, Value = DangerColor },
                new Setter { Property = Button.CornerRadiusProperty, Value = Device.RuntimePlatform == "iOS" ? 8 : Button.CornerRadiusProperty.DefaultValue},
                new Setter { Property = Button.BorderWidthProperty, Value =  Device.RuntimePlatform == "iOS" ? 1 : Button.BorderWidthProperty.DefaultValue },
                new Setter { Property = Button.BorderColorProperty, Value = Device.RuntimePlatform == "iOS" ? Color.Transparent : Button.BorderColorProperty.DefaultValue}
            }
        };
        #endregion

        #region Image
        /// <summary>
        /// Targets Label even though it sits among image styles, so it must be applied to a Label
        /// or a type derived from it. It centers white light-family text both ways and sets no
        /// size, leaving the Label default.
        /// </summary>
        public static Style TitleImageStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Color.White},
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter{Property = Label.FontFamilyProperty, Value = _lightFontFamily}
            }
        };
        #endregion

        #region Views Styles

        /// <summary>
        /// A BoxView with height 1 and a filled background draws a one-unit line stretched across
        /// the parent's width.
        /// </summary>
        public static Style GrayHorizontalSeparator { get; } = new Style(typeof(BoxView))
        {
            Setters =
            {
                new Setter{Property = VisualElement.HeightRequestProperty, Value = 1},
                new Setter{Property = VisualElement.BackgroundColorProperty, Value = Gray3},
                new Setter{Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
            }
        };
        /// <summary>
        /// Uses its own inline hex rather than Gray1 to Gray3, so changing those grays leaves this
        /// line's color as it is.
        /// </summary>
        public static Style LightGrayHorizontalSeparator { get; } = new Style(typeof(BoxView))
        {
            Setters =
            {
                new Setter{Property = VisualElement.HeightRequestProperty, Value = 1},
                new Setter{Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4c3c3")},
                new Setter{Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand }
            }
        };
        /// <summary>
        /// The vertical form: width 1 and vertical fill, so it shows only as tall as the parent
        /// lets it stretch.
        /// </summary>
        public static Style GrayVerticalSeparator { get; } = new Style(typeof(BoxView))
        {
            Setters =
            {
                new Setter{Property = VisualElement.WidthRequestProperty, Value = 1},
                new Setter{Property = VisualElement.BackgroundColorProperty, Value = Gray3},
                new Setter{Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand }
            }
        };

        #endregion


        #region Message Styles
        /// <summary>
        /// White text meant to sit on the PrimaryColor background of OutgoingMessageFrame; no size
        /// is set, so the label keeps its default size.
        /// </summary>
        public static Style OutgoingMessageLabel { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Color.White},
                new Setter { Property = Label.FontFamilyProperty, Value = DefaultFontFamily },
            }
        };
        /// <summary>
        /// EndAndExpand pushes the bubble to the end of its row, and a left margin of 100 keeps
        /// long text from reaching the opposite edge. The 20f suffix keeps the corner radius a
        /// float, matching Frame.CornerRadius. HasShadow is true only when the platform string
        /// equals "Android".
        /// </summary>
        public static Style OutgoingMessageFrame { get; } = new Style(typeof(Frame))
        {
            Setters =
            {
                new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.EndAndExpand},
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = PrimaryColor},
                new Setter { Property = Frame.CornerRadiusProperty, Value = 20f },
                new Setter { Property = Frame.HasShadowProperty, Value = (Device.RuntimePlatform == "Android") },
                new Setter { Property = Layout.PaddingProperty, Value = new Thickness(10) },
                new Setter { Property = View.MarginProperty, Value = new Thickness(100, 0, 0, 0) }
            }
        };

        /// <summary>
        /// Black text for the light background of IncomingMessageFrame.
        /// </summary>
        public static Style IncomingMessageLabel { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }
            }
        };
        /// <summary>
        /// Mirrors OutgoingMessageFrame: StartAndExpand with the 100-unit margin on the right.
        /// RuntimePlatform.On gets PearlColor as first value and white for Android.
        /// </summary>
        public static Style IncomingMessageFrame { get; } = new Style(typeof(Frame))
        {
            Setters =
            {
                new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand},
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = RuntimePlatform.On(PearlColor, RuntimePlatform.Android(Color.White))},//Android bug, it does not apply background Color Style
                new Setter { Property = Frame.CornerRadiusProperty, Value = 20f },
                new Setter { Property = Frame.HasShadowProperty, Value = (Device.RuntimePlatform == "Android") },
                new Setter { Property = Layout.PaddingProperty, Value = new Thickness(10) },
                new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 100, 0) }
            }
        };

        /// <summary>
        /// Centers black text inside EventMessageFrame.
        /// </summary>
        public static Style EventMessageLabel { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center},
                new Setter { Property = Label.TextColorProperty, Value = Color.Black},
                new Setter{Property = Label.FontFamilyProperty, Value = DefaultFontFamily }
            }
        };
        /// <summary>
        /// Background and border are transparent and the shadow is off, so the frame draws nothing
        /// itself; only its 10-unit padding and centered position remain.
        /// </summary>
        public static Style EventMessageFrame { get; } = new Style(typeof(Frame))
        {
            Setters =
            {
                new Setter { Property = View.HorizontalOptionsProperty, Value =  LayoutOptions.CenterAndExpand},
                new Setter { Property = Layout.PaddingProperty, Value = new Thickness(10) },
                new Setter { Property = Frame.HasShadowProperty, Value = false},
                new Setter { Property = Frame.BorderColorProperty, Value = Color.Transparent},
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent},
            }
        };


        /// <summary>
        /// Uses a fixed size of 12 rather than a named size, so unlike the other labels it stays at
        /// 12 on every platform.
        /// </summary>
        public static Style TimestampStyle { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.FontSizeProperty, Value = 12},
                new Setter { Property = Label.TextColorProperty, Value = Color.DarkGray},
                new Setter { Property = Label.FontFamilyProperty, Value = DefaultFontFamily},
            }
        };

        #endregion


        #region Browser Styles

        /// <summary>
        /// Uses System.Drawing.Color, not the Xamarin.Forms Color of the styles above, hence
        /// ColorConverters.FromHex. The toolbar hex is the same string as the brand entry behind
        /// PrimaryColor but is written separately, so changing that entry does not change the
        /// toolbar. The field is readonly, but its object's properties can still be set, and such a
        /// change would be seen by every later reader of this one shared instance.
        /// </summary>
        public static readonly BrowserLaunchOptions BrowserLaunchStyle = new BrowserLaunchOptions()
        {
            //Android & IOS
            PreferredControlColor = System.Drawing.Color.White,
            PreferredToolbarColor = ColorConverters.FromHex("#003043"),

            //Android Style
            LaunchMode = BrowserLaunchMode.SystemPreferred,
            TitleMode = BrowserTitleMode.Default
        };

        #endregion
    }
}
