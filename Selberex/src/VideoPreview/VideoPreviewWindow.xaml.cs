/*
 * Hosts a video preview for one filegroup, with a view model that receives the kernel, the
 * filegroup and this window.
 */
using MahApps.Metro.Controls;
using Ninject;
using Selberex.Models;

namespace Selberex.VideoPreview
{
    /// <summary>
    /// Interaction logic for VideoPreviewWindow.xaml
    /// </summary>
    public partial class VideoPreviewWindow : MetroWindow
    {
        public VideoPreviewWindow(IKernel kernel, Filegroup filegroup)
        {
            // Set before InitializeComponent, so bindings resolve against the view model as the
            // markup loads.
            DataContext = new VideoPreviewWindowViewModel(kernel, filegroup, this);
            
            InitializeComponent();
        }
    }
}
