// Stand-in for the UWP XAML loader behind Application.LoadComponent: reads a component's XAML from
// its assembly's embedded resources, creates the elements, sets plain attributes, wires events to the
// component's methods, binds {Binding} to the DataContext and fills the x:Name fields. Attached
// properties, property elements, sizes, margins and theme resources are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Windows.UI.Xaml.Controls;

namespace Windows.UI.Xaml.Data
{
    internal static class XamlLoader
    {
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        public static void Load(object component, Uri resourceLocator)
        {
            var name = resourceLocator.AbsolutePath.TrimStart('/');
            using var stream = component.GetType().Assembly.GetManifestResourceStream(name)
                ?? throw new ArgumentException("No XAML resource " + name);
            var bindings = new List<Binding>();
            Fill(component, XElement.Load(stream), component, bindings);
            if (component is FrameworkElement root)
            {
                root.Bindings.AddRange(bindings);
                root.DataContext = root.DataContext;
            }
        }

        private static void Fill(object element, XElement xml, object component, List<Binding> bindings)
        {
            foreach (var a in xml.Attributes().Where(a => !a.IsNamespaceDeclaration && !a.Name.LocalName.Contains('.')))
            {
                if (a.Name.NamespaceName == Xaml && a.Name.LocalName == "Name")
                    component.GetType().GetField(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(component, element);
                if (a.Name.NamespaceName != "")
                    continue;
                // This stub drops any other markup extension, such as {StaticResource}, where UWP
                // resolves it.
                if (a.Value.StartsWith("{Binding"))
                    bindings.Add(new Binding(element, a.Name.LocalName, a.Value));
                else if (a.Value.StartsWith("{"))
                    continue;
                else if (element.GetType().GetEvent(a.Name.LocalName) is EventInfo e)
                    e.AddEventHandler(element, Delegate.CreateDelegate(e.EventHandlerType, component, a.Value));
                else if (element.GetType().GetProperty(a.Name.LocalName) is PropertyInfo p && p.CanWrite)
                {
                    var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    // Only string and primitive types are converted, so an enum value such as
                    // Orientation="Horizontal" is ignored here, where UWP parses it; an attribute
                    // that names no event or writable property is ignored too, where UWP's XAML
                    // parser rejects it.
                    if (type.IsAssignableFrom(typeof(string)))
                        p.SetValue(element, a.Value);
                    else if (type.IsPrimitive)
                        p.SetValue(element, Convert.ChangeType(a.Value, type, CultureInfo.InvariantCulture));
                }
            }
            foreach (var x in xml.Elements().Where(x => !x.Name.LocalName.Contains('.')))
            {
                var ns = x.Name.NamespaceName;
                // Only types in a using: namespace of the component's assembly or directly in
                // Windows.UI.Xaml.Controls are found, so an element such as a Shapes Rectangle
                // throws ArgumentException here, where UWP creates it.
                var type = ns.StartsWith("using:")
                    ? component.GetType().Assembly.GetType(ns.Substring(6) + "." + x.Name.LocalName)
                    : ns == Presentation ? typeof(Control).Assembly.GetType("Windows.UI.Xaml.Controls." + x.Name.LocalName) : null;
                var child = (UIElement)Activator.CreateInstance(type ?? throw new ArgumentException("Unknown XAML element " + x.Name));
                Fill(child, x, component, bindings);
                // A child of any other element, such as a Border, is created and then dropped,
                // where UWP would make it the Border's Child.
                if (element is Panel panel)
                    panel.Children.Add(child);
                else if (element is UserControl control)
                    control.Content = child;
                else if (element is ContentControl content)
                    content.Content = child;
            }
        }
    }

    /// <summary>
    /// {Binding Path[, Mode=TwoWay]}: the source's value goes to the element's property and follows
    /// a dependency property's changes; TwoWay writes the element's changes back, a dependency
    /// property through SetValue.
    /// </summary>
    internal sealed class Binding
    {
        private readonly Member target;
        private readonly string path;
        private readonly bool twoWay;
        private Member source;
        private bool updating;

        public Binding(object element, string property, string expression)
        {
            foreach (var part in expression.Trim('{', '}').Substring("Binding".Length).Split(',').Select(p => p.Trim()))
            {
                if (part.StartsWith("Mode="))
                    twoWay = part == "Mode=TwoWay";
                else if (part.Length > 0)
                    path = part.StartsWith("Path=") ? part.Substring(5) : part;
            }
            target = Member.Of(element, property);
            if (target.Owner is DependencyObject d)
                d.ValueChanged += dp => { if (dp == target.Property && twoWay && !updating && source != null) source.Set(target.Get()); };
        }

        public void Attach(object dataContext)
        {
            if (source?.Owner is DependencyObject old)
                old.ValueChanged -= SourceChanged;
            source = dataContext == null ? null : Member.Of(dataContext, path);
            if (dataContext == null)
                return;
            if (source == null)
            {
                Application.Current?.DebugSettings.OnBindingFailed($"BindingExpression path error: '{path}' property not found on '{dataContext.GetType()}'.");
                return;
            }
            if (source.Owner is DependencyObject d)
                d.ValueChanged += SourceChanged;
            ToTarget();
        }

        private void SourceChanged(DependencyProperty dp)
        {
            if (dp == source.Property)
                ToTarget();
        }

        private void ToTarget()
        {
            updating = true;
            try { target.Set(source.Get()); }
            finally { updating = false; }
        }

        /// <summary>
        /// A dependency property (a static XProperty field or property) or else a plain property.
        /// </summary>
        private sealed class Member
        {
            public object Owner;
            public DependencyProperty Property;
            private PropertyInfo plain;
            private Type type;

            public static Member Of(object owner, string name)
            {
                const BindingFlags statics = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                var t = owner.GetType();
                var dp = (t.GetField(name + "Property", statics)?.GetValue(null) ?? t.GetProperty(name + "Property", statics)?.GetValue(null)) as DependencyProperty;
                if (dp != null && owner is DependencyObject)
                    return new Member { Owner = owner, Property = dp, type = dp.PropertyType };
                var p = t.GetProperty(name);
                return p == null ? null : new Member { Owner = owner, plain = p, type = p.PropertyType };
            }

            public object Get() => Property != null ? ((DependencyObject)Owner).GetValue(Property) : plain.GetValue(Owner);

            public void Set(object value)
            {
                if (value != null && !type.IsInstanceOfType(value))
                    value = type == typeof(string) ? Convert.ToString(value) : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
                if (Property != null)
                    ((DependencyObject)Owner).SetValue(Property, value);
                else
                    plain.SetValue(Owner, value);
            }
        }
    }
}
