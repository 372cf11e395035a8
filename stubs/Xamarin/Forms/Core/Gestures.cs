// Stand-in for Xamarin.Forms' gesture recognizers. A tap (TapGestureRecognizer.SendTapped, called by the host)
// runs the Command with the CommandParameter when it can execute.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public interface IGestureRecognizer : INotifyPropertyChanged
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
        public GestureRecognizer()
        {
        }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public int NumberOfTapsRequired
        {
            get => (int)GetValue(NumberOfTapsRequiredProperty);
            set => SetValue(NumberOfTapsRequiredProperty, value);
        }

        // Hook: the user tapped the view this recognizer is on.
        public void SendTapped(View sender)
        {
            var command = Command;
            var parameter = CommandParameter;
            // Only the command runs here; Xamarin.Forms, after running the command, also raises
            // the recognizer's Tapped event, which this stub does not have.
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
