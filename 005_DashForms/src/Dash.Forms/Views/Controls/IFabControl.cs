using System;

namespace Dash.Forms.Views.Controls
{
    /// <summary>
    /// A platform floating action button, made by <see cref="DependencyServices.IFabControlFactory"/>.
    /// </summary>
    public interface IFabControl : IDisposable
    {
        bool IsVisible { get; set; }

        bool AddSelfToLayout();

        bool RemoveSelfFromLayout();

        void Close();
    }
}
