/*
 * Starts the air-conditioner app. The constructor loads App.xaml and hooks suspension, and
 * OnLaunched makes sure the window holds a Frame showing MainPage before activating it. Through
 * IXamlMetadataProvider it also answers the XAML parser's type lookups by passing them to a
 * provider that is created on first use and then reused.
 */
using System;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Navigation;

namespace AJAirconTest
{
    sealed partial class App : Application, IXamlMetadataProvider
    {
        /// <summary>
        /// Left null until the first GetXamlType call, then shared by both overloads.
        /// </summary>
        private AJAirconTest_XamlTypeInfo.XamlTypeInfoProvider _provider;

        public App()
        {
            this.InitializeComponent();
            this.Suspending += OnSuspending;
        }

        /// <summary>
        /// Puts a Frame in the window, shows MainPage in it and activates the window.
        /// </summary>
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            // The as-cast yields null on first launch or when the content is something other than
            // a Frame; either way a new Frame replaces it.
            Frame rootFrame = Window.Current.Content as Frame;

            if (rootFrame == null)
            {
                rootFrame = new Frame();
                rootFrame.NavigationFailed += OnNavigationFailed;
                Window.Current.Content = rootFrame;
            }

            // Navigating only into an empty frame keeps a page that is already shown.
            if (rootFrame.Content == null)
            {
                rootFrame.Navigate(typeof(MainPage), e.Arguments);
            }
            Window.Current.Activate();
        }

        void OnNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            throw new Exception("Failed to load Page " + e.SourcePageType.FullName);
        }

        private void OnSuspending(object sender, SuspendingEventArgs e)
        {
            var deferral = e.SuspendingOperation.GetDeferral();
            // Completing the deferral at once means nothing is saved before the app is suspended.
            deferral.Complete();
        }

        public IXamlType GetXamlType(Type type)
        {
            if (_provider == null)
                _provider = new AJAirconTest_XamlTypeInfo.XamlTypeInfoProvider();
            return _provider.GetXamlTypeByType(type);
        }

        public IXamlType GetXamlType(string fullName)
        {
            if (_provider == null)
                _provider = new AJAirconTest_XamlTypeInfo.XamlTypeInfoProvider();
            return _provider.GetXamlTypeByName(fullName);
        }

        public XmlnsDefinition[] GetXmlnsDefinitions()
        {
            // An empty array means no extra XAML namespaces are declared.
            return new XmlnsDefinition[0];
        }
    }
}
