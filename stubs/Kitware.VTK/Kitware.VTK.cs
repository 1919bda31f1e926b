// Stand-in for VTK through ActiViz .NET (Kitware.VTK), a renderer that this machine can't run. It
// holds only the members that MagicLens calls: vtkMatrix4x4 and vtkCamera keep real values, while
// the renderer, render window and RenderWindowControl draw nothing.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Kitware.VTK
{
    public class vtkMatrix4x4
    {
        private double[,] elements = new double[4, 4];

        public static vtkMatrix4x4 New()
        {
            vtkMatrix4x4 matrix = new vtkMatrix4x4();
            matrix.Identity();
            return matrix;
        }

        public void Identity()
        {
            for (int ii = 0; ii < 4; ii++)
            {
                for (int jj = 0; jj < 4; jj++)
                {
                    elements[ii, jj] = ii == jj ? 1.0 : 0.0;
                }
            }
        }

        public double GetElement(int i, int j)
        {
            return elements[i, j];
        }

        public void SetElement(int i, int j, double value)
        {
            elements[i, j] = value;
        }

        public void DeepCopy(vtkMatrix4x4 source)
        {
            Array.Copy(source.elements, elements, elements.Length);
        }
    }

    public class vtkCamera
    {
        private double[] position = { 0, 0, 1 };
        private double[] focalPoint = { 0, 0, 0 };
        private double[] viewUp = { 0, 1, 0 };
        private double[] clippingRange = { 0.01, 1000.01 };
        private double[] viewShear = { 0, 0, 1 };
        private double viewAngle = 30;

        public void SetPosition(double x, double y, double z) { position = new[] { x, y, z }; }

        public double[] GetPosition() { return position; }

        public void SetFocalPoint(double x, double y, double z) { focalPoint = new[] { x, y, z }; }

        public double[] GetFocalPoint() { return focalPoint; }

        public void SetViewUp(double x, double y, double z) { viewUp = new[] { x, y, z }; }

        public double[] GetViewUp() { return viewUp; }

        public void SetClippingRange(double near, double far) { clippingRange = new[] { near, far }; }

        public double[] GetClippingRange() { return clippingRange; }

        public void SetViewAngle(double angle) { viewAngle = angle; }

        public double GetViewAngle() { return viewAngle; }

        public void SetViewShear(double dxdz, double dydz, double center) { viewShear = new[] { dxdz, dydz, center }; }

        public double[] GetViewShear() { return viewShear; }

        /// <summary>
        /// Removes from the view up its part along the direction of projection and normalizes it.
        /// </summary>
        public void OrthogonalizeViewUp()
        {
            double[] direction = Normalized(new[] { focalPoint[0] - position[0], focalPoint[1] - position[1], focalPoint[2] - position[2] });
            double along = viewUp[0] * direction[0] + viewUp[1] * direction[1] + viewUp[2] * direction[2];
            viewUp = Normalized(new[] { viewUp[0] - along * direction[0], viewUp[1] - along * direction[1], viewUp[2] - along * direction[2] });
        }

        private static double[] Normalized(double[] vec)
        {
            double length = Math.Sqrt(vec[0] * vec[0] + vec[1] * vec[1] + vec[2] * vec[2]);
            return new[] { vec[0] / length, vec[1] / length, vec[2] / length };
        }
    }

    public class vtkRenderer
    {
        private vtkCamera activeCamera;

        public static vtkRenderer New() { return new vtkRenderer(); }

        public void SetActiveCamera(vtkCamera camera) { activeCamera = camera; }

        /// <summary>
        /// Gives null until a camera is set in this stub, unlike VTK, which creates a camera on the
        /// first call.
        /// </summary>
        public vtkCamera GetActiveCamera() { return activeCamera; }
    }

    public class vtkRendererCollection : List<vtkRenderer>
    {
        public vtkRenderer GetFirstRenderer() { return Count > 0 ? this[0] : null; }
    }

    public class vtkRenderWindow
    {
        private vtkRendererCollection renderers = new vtkRendererCollection();

        public static vtkRenderWindow New() { return new vtkRenderWindow(); }

        public void AddRenderer(vtkRenderer renderer) { renderers.Add(renderer); }

        public vtkRendererCollection GetRenderers() { return renderers; }

        /// <summary>
        /// Draws nothing in this stub, unlike VTK, which renders each renderer's scene into the
        /// window.
        /// </summary>
        public void Render() { }
    }

    /// <summary>
    /// The Windows Forms control that shows a render window, made with one renderer in it.
    /// </summary>
    public class RenderWindowControl : UserControl
    {
        public RenderWindowControl()
        {
            RenderWindow = vtkRenderWindow.New();
            RenderWindow.AddRenderer(vtkRenderer.New());
        }

        public vtkRenderWindow RenderWindow { get; private set; }
    }
}
