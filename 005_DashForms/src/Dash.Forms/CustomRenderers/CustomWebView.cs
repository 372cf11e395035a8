/*
 * Adds three one-way bindable values to WebView: a JavaScript string, a URL string and a
 * dictionary of request headers. Other code reads them back; nothing here acts on them.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Dash.Forms.CustomRenderers 
{
    /// <summary>
    /// Extends the default WebView rendering to include a place to store javascript for injection elsewhere
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty JavascriptProperty = BindableProperty.Create(
            propertyName: "Javascript",
            returnType: typeof(string),
            declaringType: typeof(CustomWebView),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay);

        public string Javascript
        {
            get => (string)GetValue(JavascriptProperty);
            set => SetValue(JavascriptProperty, value);
        }
        
        /// <summary>
        /// Url is a plain string kept apart from WebView.Source, so setting it loads nothing by
        /// itself.
        /// </summary>
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(
            propertyName: "Url",
            returnType: typeof(string),
            declaringType: typeof(CustomWebView),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay);

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }
        
        /// <summary>
        /// Registered under the name RequestHeaders, which matches the CLR property rather than the
        /// field. The default dictionary is created once at registration, so every view that never
        /// sets RequestHeaders reads that same instance.
        /// </summary>
        public static readonly BindableProperty HeadersProperty = BindableProperty.Create(
            propertyName: "RequestHeaders",
            returnType: typeof(IDictionary<string, string>),
            declaringType: typeof(CustomWebView),
            defaultValue: new Dictionary<string, string>(),
            defaultBindingMode: BindingMode.OneWay);

        public IDictionary<string, string> RequestHeaders
        {
            get => (IDictionary<string, string>)GetValue(HeadersProperty);
            set => SetValue(HeadersProperty, value);
        }
    }
}
