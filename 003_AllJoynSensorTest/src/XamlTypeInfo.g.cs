namespace AllJoynSensorTest.AllJoynSensorTest_XamlTypeInfo
{
    /// <summary>
    /// The app's own XAML types: each user type of this assembly, made by its parameterless constructor.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks", " 14.0.0.0")]
    internal partial class XamlTypeInfoProvider
    {
        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)
        {
            return type.Assembly == typeof(XamlTypeInfoProvider).Assembly ? new XamlUserType(type) : null;
        }

        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            var type = typeof(XamlTypeInfoProvider).Assembly.GetType(typeName);
            return type == null ? null : new XamlUserType(type);
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks", " 14.0.0.0")]
    internal class XamlUserType : global::Windows.UI.Xaml.Markup.IXamlType
    {
        public XamlUserType(global::System.Type type) { UnderlyingType = type; }
        public global::System.Type UnderlyingType { get; }
        public object ActivateInstance() => global::System.Activator.CreateInstance(UnderlyingType);
    }
}
