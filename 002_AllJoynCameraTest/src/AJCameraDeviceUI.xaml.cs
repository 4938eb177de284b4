/*
 * Shows one camera as a list row bound to that camera, and its capture button asks that camera to
 * take a still picture.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace AllJoynCameraTest
{
    /// <summary>
    /// カメラ一台分の一覧行（DataContext はそのカメラ）
    /// </summary>
    public sealed partial class AJCameraDeviceUI : UserControl
    {
        /// <summary>
        /// Kept so the click handler can reach the camera without casting DataContext.
        /// </summary>
        private AJCameraDevice device;

        public AJCameraDeviceUI(AJCameraDevice device)
        {
            this.InitializeComponent();
            this.device = device;
            this.DataContext = device;
        }

        /// <summary>
        /// 撮影ボタン：静止画像を撮る
        /// </summary>
        private void CaptureButton_Click(object sender, RoutedEventArgs e)
        {
            device.takePictureAsync();
        }
    }
}
