// Stand-in for Xamarin.Forms.ElementTemplate, DataTemplate and DataTemplateSelector.
using System;

namespace Xamarin.Forms
{
    public class ElementTemplate
    {
        readonly Func<object> loadTemplate;

        internal ElementTemplate()
        {
        }

        internal ElementTemplate(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            loadTemplate = () => Activator.CreateInstance(type);
        }

        internal ElementTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        }

        public object CreateContent()
        {
            if (loadTemplate == null)
                throw new InvalidOperationException("LoadTemplate should not be null");
            if (this is DataTemplateSelector)
                throw new InvalidOperationException("Cannot call CreateContent directly on a DataTemplateSelector");
            return loadTemplate();
        }
    }

    /// <summary>
    /// Unlike Forms' DataTemplate, this stub has no SetBinding or SetValue for the content it
    /// creates.
    /// </summary>
    public class DataTemplate : ElementTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Type type) : base(type)
        {
        }

        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate)
        {
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector)
                throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }
}
