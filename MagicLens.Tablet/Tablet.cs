using Kitware.VTK;

namespace MagicLens.Tablet
{
    /// <summary>
    /// The lens's state: whether a head is tracked, the tablet pose, and the render window whose
    /// first renderer shows the scene through the lens camera.
    /// </summary>
    public class Tablet
    {
        private vtkRenderWindow renderWindow;
        private vtkRenderer renderer;
        private vtkMatrix4x4 tabletMatrix = vtkMatrix4x4.New();

        public bool HasHeadPosition { get; private set; }
        public bool LensStarted { get; private set; }
        public bool HasInitialTablet { get; private set; }

        public void NewHead()
        {
            HasHeadPosition = true;
        }

        public void NoHead()
        {
            HasHeadPosition = false;
        }

        public void StartLens(vtkRenderWindow _renderWindow)
        {
            renderWindow = _renderWindow;
            renderer = renderWindow.GetRenderers().GetFirstRenderer();
            LensStarted = true;
        }

        /// <summary>
        /// Keeps a copy of the pose, since the caller goes on rewriting its matrix.
        /// </summary>
        public void setTabletMatrix(vtkMatrix4x4 matrix)
        {
            tabletMatrix.DeepCopy(matrix);
            HasInitialTablet = true;
        }

        public void changecam(vtkCamera cam)
        {
            renderer.SetActiveCamera(cam);
            renderWindow.Render();
        }
    }
}
