using System;
using System.Windows.Controls;

namespace MagicLens.Tablet
{
    /// <summary>
    /// Interaction logic for LensViewer.xaml: hosts the VTK view and starts the lens on it once the
    /// control has loaded its render window.
    /// </summary>
    public partial class LensViewer : UserControl
    {
        public Tablet settings;

        public LensViewer()
        {
            InitializeComponent();
            settings = new Tablet();
            renderWindowControl.Load += RenderWindowControlLoad;
        }

        private void RenderWindowControlLoad(object sender, EventArgs e)
        {
            settings.StartLens(renderWindowControl.RenderWindow);
        }
    }
}
