using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Markup;

namespace AllJoynCameraTest
{
    sealed partial class App : Application, IXamlMetadataProvider
    {
        private AllJoynCameraTest_XamlTypeInfo.XamlTypeInfoProvider _provider;

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            this.InitializeComponent();
            this.Suspending += OnSuspending;
        }

        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used such as when the application is launched to open a specific file.
        /// </summary>
        /// <param name="e">Details about the launch request and process.</param>
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
#if DEBUG
            if (System.Diagnostics.Debugger.IsAttached)
            {
                this.DebugSettings.EnableFrameRateCounter = true;
            }
#endif
            Frame rootFrame = Window.Current.Content as Frame;

            // アプリケーションのウィンドウにコンテンツが確実に入るように、すばやくウィンドウを初期化を行います。
            // (アプリケーションがツールに表示されるし実行中もそれは変わりませんが)

            // 従来のウィンドウが初期化されていない場合は、フレームを作成してください
            if (rootFrame == null)
            {
                // 既定の要素として Frame を作成し、簡単にナビゲートできるようにします
                rootFrame = new Frame();

                rootFrame.NavigationFailed += OnNavigationFailed;

                // Frame を現在のウィンドウに配置します
                Window.Current.Content = rootFrame;
            }

            if (rootFrame.Content == null)
            {
                // ナビゲーション スタックが復元される前にナビゲーションが実行されないとき、
                // 最初のページへ戻り、構成の新しいページにパラメーターを渡します。
                // (新しいページを最初のページとして構成させることで、保存済み状態、
                // 事前初期化を利用できなくなり、RAM 内許容量が減少します。)
                // パラメーターは、必要な情報を渡すのに使用されます。
                // ( SuspensionManager.SessionState[] に格納されて、使用可能です )
                rootFrame.Navigate(typeof(MainPage), e.Arguments);
            }
            // 現在のウィンドウがアクティブであることを確認します
            Window.Current.Activate();
        }

        /// <summary>
        /// 特定のページへの移行が失敗したときに呼び出されます
        /// </summary>
        /// <param name="sender">移行に失敗したフレーム</param>
        /// <param name="e">ナビゲーション エラーの詳細</param>
        void OnNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            throw new Exception("Failed to load Page " + e.SourcePageType.FullName);
        }

        /// <summary>
        /// アプリケーションの実行が中断されたときに呼び出されます。
        /// アプリケーションが終了されるか、メモリの内容がそのままで再開されるかどうかに関係なく、
        /// アプリケーションの状態が保存されます。
        /// </summary>
        /// <param name="sender">中断要求の発信元。</param>
        /// <param name="e">中断要求の詳細。</param>
        private void OnSuspending(object sender, SuspendingEventArgs e)
        {
            var deferral = e.SuspendingOperation.GetDeferral();
            deferral.Complete();
        }

        /// <summary>
        /// Get the XAML type metadata by XAML type.
        /// The generated partial class contains the
        /// XAML type information and XAML property values
        /// encapsulated in the application.
        /// </summary>
        /// <param name="type">XAML type</param>
        public IXamlType GetXamlType(Type type)
        {
            if (_provider == null)
            {
                _provider = new AllJoynCameraTest_XamlTypeInfo.XamlTypeInfoProvider();
            }
            return _provider.GetXamlTypeByType(type);
        }

        /// <summary>
        /// Get the XAML type metadata by XAML type name.
        /// The generated partial class contains the
        /// XAML type information and XAML property values
        /// encapsulated in the application.
        /// </summary>
        /// <param name="fullName">XAML type name</param>
        public IXamlType GetXamlType(string fullName)
        {
            if (_provider == null)
            {
                _provider = new AllJoynCameraTest_XamlTypeInfo.XamlTypeInfoProvider();
            }
            return _provider.GetXamlTypeByName(fullName);
        }

        /// <summary>
        /// Return all the XML namespace definitions that are used
        /// by the application.
        /// </summary>
        public XmlnsDefinition[] GetXmlnsDefinitions()
        {
            return new XmlnsDefinition[0];
        }
    }
}
