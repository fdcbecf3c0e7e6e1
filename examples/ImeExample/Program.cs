using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalneNex.WindowsPhone.Controls;
using Microsoft.Phone.Shell;
using StandIn;

namespace ImeExample
{
    // The host app's part: ImeExample <InputMode> <keys>, the keys a-z, ' ' Space, '.', ',', '<' Back, '>' Enter
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Must come first: the Application becomes Application.Current, whose lifetime objects
            // Phone.Close searches for services.
            var app = new Application();
            app.ApplicationLifetimeObjects.Add(new PhoneApplicationService());

            var textBox = new TextBox();
            var ime = new ImeControl();
            ime.TextBox = textBox;
            ime.InputMode = (InputMode)Enum.Parse(typeof(InputMode), args[0]);
            textBox.Focus();

            Phone.Type(args.Length > 1 ? args[1] : string.Empty);

            // the candidates as the bar's {Binding Word} shows them
            var items = ((ItemsControl)ime.FindName("itemsControl")).Items.Cast<object>();
            Console.WriteLine("text: " + textBox.Text);
            Console.WriteLine("code: " + ((TextBox)ime.FindName("txtInputCode")).Text);
            Console.WriteLine("candidates: " + string.Join(" ", items.Select(item => item.GetType().GetProperty("Word").GetValue(item))));

            Phone.Close();
        }
    }
}
