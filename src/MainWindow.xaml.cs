/*
 * Creates the Communicator from the Kinect control's sensor and the lens viewer's settings;
 * closing calls Environment.Exit because the socket threads are foreground threads and would
 * otherwise keep the process running.
 */
using MagicLens.Kinect;
using System;
using System.ComponentModel;
using System.Windows;


namespace MagicLens
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            communicator = new Communicator(KinectWindowControl.kinect, LensViewerControl.settings);
        }

        private void Close(object sender, CancelEventArgs e)
        {
            Environment.Exit(0);
        }
        private Communicator communicator;
    }
}
