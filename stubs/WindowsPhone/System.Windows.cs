// Stand-in for the Windows Phone SDK (Silverlight for Windows Phone 7.1): only the members that InputToolkit,
// its generated ImeControl half, the example and the tests call. Nothing is drawn: there is no renderer.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Resources;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        private static readonly XName XamlName = XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml");

        public Application()
        {
            Current = this;
            this.ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        // "Assembly;component/path", with or without a leading '/': that file of that assembly
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // The path after ';component/' is taken as a manifest resource name of the assembly;
            // Silverlight looks the path up in the assembly's compiled resources instead.
            var parts = uriResource.OriginalString.TrimStart('/').Split(new string[] { ";component/" }, 2, StringSplitOptions.None);
            var stream = Assembly.Load(new AssemblyName(parts[0])).GetManifestResourceStream(parts[1]);
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        // Builds the elements of the XAML embedded in the assembly into the component
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Build((FrameworkElement)component, XDocument.Load(GetResourceStream(resourceLocator).Stream).Root, component);
        }

        private static object Build(FrameworkElement owner, XElement xaml, object element)
        {
            var type = element.GetType();
            foreach (var attribute in xaml.Attributes().Where(current => current.IsNamespaceDeclaration == false))
            {
                var handler = type.GetEvent(attribute.Name.LocalName);
                var property = type.GetProperty(attribute.Name.LocalName);
                if (attribute.Name == XamlName)
                {
                    owner.Names[attribute.Value] = element;
                }
                else if (handler != null)
                {
                    handler.AddEventHandler(element, Delegate.CreateDelegate(handler.EventHandlerType, owner, attribute.Value));
                }
                else if (attribute.Value == "{Binding}")
                {
                    ((FrameworkElement)element).Bindings.Add(property);
                }
                else if (property != null)
                {
                    property.SetValue(element, Parse(attribute.Value, property.PropertyType));
                }
            }

            // property elements (ItemsPanel, ItemTemplate) are templates, which are not drawn
            foreach (var child in xaml.Elements().Where(current => current.Name.LocalName.Contains('.') == false))
            {
                var value = Build(owner, child, Activator.CreateInstance(typeof(Application).Assembly.GetType("System.Windows.Controls." + child.Name.LocalName)));
                var children = type.GetProperty("Children");
                if (children != null)
                {
                    ((IList)children.GetValue(element)).Add(value);
                }
                else
                {
                    type.GetProperty("Content").SetValue(element, value);
                }
            }

            return element;
        }

        private static object Parse(string value, Type type)
        {
            if (type == typeof(Thickness))
            {
                var lengths = value.Split(',').Select(length => double.Parse(length, CultureInfo.InvariantCulture)).ToArray();
                return lengths.Length == 1 ? new Thickness(lengths[0]) : new Thickness(lengths[0], lengths[1], lengths[2], lengths[3]);
            }

            return type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public class DependencyObject
    {
        private Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return this.values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            var oldValue = this.GetValue(dp);
            this.values[dp] = value;
            if (object.Equals(oldValue, value) == false && dp.Callback != null)
            {
                dp.Callback(this, new DependencyPropertyChangedEventArgs(oldValue, value));
            }
        }
    }

    public class DependencyProperty
    {
        internal object DefaultValue { get; private set; }

        internal PropertyChangedCallback Callback { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty
            {
                DefaultValue = typeMetadata.DefaultValue ?? (propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null),
                Callback = typeMetadata.Callback
            };
        }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            this.DefaultValue = defaultValue;
            this.Callback = propertyChangedCallback;
        }

        internal object DefaultValue { get; private set; }

        internal PropertyChangedCallback Callback { get; private set; }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(object oldValue, object newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public class UIElement : DependencyObject
    {
        public event KeyEventHandler KeyDown;

        public event RoutedEventHandler GotFocus;

        public event RoutedEventHandler LostFocus;

        public event MouseEventHandler MouseEnter;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public Visibility Visibility { get; set; }

        internal void OnKeyDown(KeyEventArgs e)
        {
            this.KeyDown?.Invoke(this, e);
        }

        internal void OnGotFocus()
        {
            this.GotFocus?.Invoke(this, new RoutedEventArgs());
        }

        internal void OnLostFocus()
        {
            this.LostFocus?.Invoke(this, new RoutedEventArgs());
        }

        internal void OnTap()
        {
            this.MouseEnter?.Invoke(this, new MouseEventArgs());
            this.ManipulationCompleted?.Invoke(this, new ManipulationCompletedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;

        public Thickness Margin { get; set; }

        public double Height { get; set; }

        public object DataContext
        {
            get
            {
                return this.dataContext;
            }

            set
            {
                // "{Binding}" follows the DataContext
                this.dataContext = value;
                foreach (var property in this.Bindings)
                {
                    property.SetValue(this, value);
                }
            }
        }

        internal Dictionary<string, object> Names { get; } = new Dictionary<string, object>();

        internal List<PropertyInfo> Bindings { get; } = new List<PropertyInfo>();

        public object FindName(string name)
        {
            object element;
            return this.Names.TryGetValue(name, out element) ? element : null;
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }
    }

    public record struct Point(double X, double Y);

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        /// <summary>
        /// contentType is dropped: this stub has no ContentType property, which Silverlight's
        /// StreamResourceInfo exposes.
        /// </summary>
        public StreamResourceInfo(Stream stream, string contentType)
        {
            this.Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        // nothing here is a designer
        public static bool IsInDesignTool
        {
            get
            {
                return false;
            }
        }
    }
}
