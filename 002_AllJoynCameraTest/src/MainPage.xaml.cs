/*
 * Builds an AJComm over a new AllJoyn bus attachment, subscribes to its motion and camera events,
 * starts device discovery, and binds the list box to its camera UI collection. When a device
 * reports motion and has auto-capture enabled, the page shows a status message and requests a
 * still picture. The JPEG bytes come back through CameraDataReceived and are decoded into the
 * image control, along with the device name and the time. Both handlers post their UI work through
 * the main view's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.Devices.AllJoyn;
using Windows.Foundation.Collections;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Popups;
using Windows.Devices.I2c;
using Windows.Foundation;
using System.Runtime.CompilerServices;
using System.Collections;
using Windows.Media.Capture;
using Windows.Storage.Streams;

namespace AllJoynCameraTest
{
    /// <summary>
    /// それ自体で使用できる空白ページまたはフレーム内に移動できる空白ページ。
    /// </summary>
    public sealed partial class MainPage : Page
    {
    AJComm AJDevices;
    CoreDispatcher coreDispatcher;

        public MainPage()
        {
            this.InitializeComponent();
            // Captured once here so that handlers running on other threads can post UI updates.
            this.coreDispatcher = Windows.ApplicationModel.Core.CoreApplication.MainView.Dispatcher;

            this.AJDevices = new AJComm(new AllJoynBusAttachment());
            AJDevices.MotionSensorEventReceived += AJDevices_MotionSensorEventReceived;
            AJDevices.CameraDataReceived += AJDevices_CameraDataReceived;

            // カメラデバイスが検出されるよう準備する
            AJDevices.StartWatcher();

            // カメラUI一覧

            listBox.ItemsSource = AJDevices.CamerasUI;
        }

        /// <summary>
        /// モーションセンサのイベントハンドラ
        /// </summary>
        private async void AJDevices_MotionSensorEventReceived(AJCameraDevice sender, bool bMoving)
        {
            // 動くものを検知したらプレビュー表示する
            if (bMoving && sender.AutoCaptureEnableOnMotionSensorEvent)
            {
                // The sensor signal may come on a bus thread, so the text is set on the UI dispatcher.
                await this.coreDispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                {
                    textBlock_Status.Text = "モーションセンサ撮影：データ取得中..";
                });

                // 静止画像を撮る
                sender.takePictureAsync();
            }
        }

        /// <summary>
        /// カメラからのJPEGデータを受信する。
        /// </summary>
        private async void AJDevices_CameraDataReceived(AJCameraDevice sender, IList<byte> jpegData)
        {
            // The dispatcher handler returns when the async lambda first awaits, so this await
            // finishes before the bitmap is displayed.
            await this.coreDispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, async () =>
            {
                // The byte list is copied into an array, and the stream wrapped around it feeds
                // SetSourceAsync.
                var stream = new MemoryStream(jpegData.ToArray());
                {
                    var bitmap = new BitmapImage();
                    bitmap.CreateOptions = BitmapCreateOptions.None;
                    await bitmap.SetSourceAsync(stream.AsRandomAccessStream());

                    image.Source = bitmap;
                    var now = DateTime.Now;
                    // With the default name and a picture received at 14:05:09, the status reads
                    // "Unknown : 14:05:09".
                    this.textBlock_Status.Text = $"{sender.DeviceName} : {now.ToString("HH:mm:ss")}";
                }
            });
        }
    }
}
