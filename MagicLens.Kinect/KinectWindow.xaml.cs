/*
 * Creates its own Kinect when constructed and writes each of its reports into HeadText, either the
 * head coordinates or a fixed message when no head is tracked.
 */
using System;
using System.Windows.Controls;

namespace MagicLens.Kinect
{
    /// <summary>
    /// Interaction logic for KinectWindow.xaml: owns the Kinect and shows the tracked head.
    /// </summary>
    public partial class KinectWindow : UserControl
    {
        public Kinect kinect;

        public KinectWindow()
        {
            InitializeComponent();
            kinect = new Kinect();
            kinect.NewSkeletonData += ShowHead;
            kinect.NoHead += ShowNoHead;
        }

        private void ShowHead(object sender, KinectEventArgs<double[]> e)
        {
            // Each coordinate is fixed to two decimals, so a head at (1.5, 2.1, 3.2) reads "Head
            // at 1.50 2.10 3.20".
            HeadText.Text = string.Format("Head at {0:0.00} {1:0.00} {2:0.00}", e.OldValue[0], e.OldValue[1], e.OldValue[2]);
        }

        private void ShowNoHead(object sender, EventArgs e)
        {
            HeadText.Text = "No head tracked";
        }
    }
}
