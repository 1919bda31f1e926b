/*
 * Combines Kinect head positions with the tablet pose from the socket into an off-axis camera for
 * the lens. Each NewSkeletonData event refreshes the head and pose arrays, fills tabletMatrix
 * under the socket's lock, passes it to the tablet and, once an initial tablet pose exists, builds
 * a camera in renderit. A chain of threads keeps the connection alive: connect, receive until
 * failure, then start the chain again.
 */
using System;
using System.Threading;
using MagicLens.Kinect;
using Kitware.VTK;
using MagicLens.Tablet;

namespace MagicLens
{
    class Communicator
    {
        private Tablet.Tablet lens;
        private Kinect.Kinect kinect;
        private Socket socket;
        private Thread handleSocketThread;
        private Thread startSocketThread;
        private Thread runSocketThread;
        double[] tabletPosition;
        double[] headPosition;
        double[] tabletXVector;
        double[] tabletYVector;
        double[] tabletZVector;
        /// <summary>
        /// Tablet pose as a 4x4 matrix: columns 0, 1 and 2 hold the X, Y and Z axis vectors and
        /// column 3 the position, while the bottom row keeps its identity values.
        /// </summary>
        public vtkMatrix4x4 tabletMatrix;
        vtkCamera cam;
        /// <summary>
        /// Static, so every Communicator shares these events; waitevent holds the receive thread
        /// until a connect succeeds, and restartevent lets restartSocket proceed only after
        /// handleSocket has started both threads.
        /// </summary>
        static AutoResetEvent waitevent;
        static AutoResetEvent restartevent;

        public Communicator(Kinect.Kinect _kinect, Tablet.Tablet _tablet)
        {
            lens = _tablet;
            kinect = _kinect;

            socket = new Socket();
            restartevent = new AutoResetEvent(false);
            waitevent = new AutoResetEvent(false);
            handleSocketThread = new Thread(new ThreadStart(handleSocket));
            handleSocketThread.Start();

            kinect.NewSkeletonData += NewSkeletonData;

            kinect.NoHead += SendNoHead;

            tabletPosition = new double[3];
            headPosition = new double[3];
            tabletXVector = new double[3];
            tabletYVector = new double[3];
            tabletZVector = new double[3];
            tabletMatrix = vtkMatrix4x4.New();
            tabletMatrix.Identity();

            cam = new vtkCamera();
            
        }

        private void NewSkeletonData(Object sender, KinectEventArgs<double[]> e)
        {
            if(!lens.HasHeadPosition)
            {
                lens.NewHead();
            }
            // Takes the socket arrays by reference; the matrix is filled under the socket's lock, so
            // one frame never mixes values from two packets.
            headPosition = e.OldValue;
            tabletPosition = socket.Position;
            tabletXVector = socket.XVector;
            tabletYVector = socket.YVector;
            tabletZVector = socket.ZVector;
            Console.WriteLine(tabletPosition[0] + " " + tabletPosition[1] + " " + tabletPosition[2]);

            
            MagicLens.Kinect.Kinect kinectsender = sender as MagicLens.Kinect.Kinect;
            // Hands the Kinect that raised the event the socket's live position array, not a copy.
            kinectsender.tabletPosition = socket.Position;

            // Until the lens has started, tabletMatrix keeps its previous contents, which are the
            // identity at first, and the tablet gets no new matrix.
            if (lens.LensStarted)
            {
                lock (socket)
                {
                    tabletMatrix.SetElement(0, 3, tabletPosition[0]);
                    tabletMatrix.SetElement(1, 3, tabletPosition[1]);
                    tabletMatrix.SetElement(2, 3, tabletPosition[2]);

                    tabletMatrix.SetElement(0, 2, tabletZVector[0]);
                    tabletMatrix.SetElement(1, 2, tabletZVector[1]);
                    tabletMatrix.SetElement(2, 2, tabletZVector[2]);

                    tabletMatrix.SetElement(0, 1, tabletYVector[0]);
                    tabletMatrix.SetElement(1, 1, tabletYVector[1]);
                    tabletMatrix.SetElement(2, 1, tabletYVector[2]);

                    tabletMatrix.SetElement(0, 0, tabletXVector[0]);
                    tabletMatrix.SetElement(1, 0, tabletXVector[1]);
                    tabletMatrix.SetElement(2, 0, tabletXVector[2]);
                }

                lens.setTabletMatrix(tabletMatrix);
            }
            if (lens.HasInitialTablet)
            {
                renderit();
            }
        }

        /// <summary>
        /// Multiplies the transpose of the matrix by vec: element i is the sum over j of
        /// M[j,i]·vec[j], so for i below 3 it is the dot product of vec with axis column i. With
        /// identity axes and vec (0.1, 0.05, 0.5, 0), the result starts (0.1, 0.05, 0.5).
        /// </summary>
        private double[] MultiplyMatrixandVector(double[] vec, vtkMatrix4x4 tempMatrix)
        {
            double[] tempVec = new double[4];

            tempVec[0] = 0.0;
            tempVec[1] = 0.0;
            tempVec[2] = 0.0;
            tempVec[3] = 0.0;

            for (int ii = 0; ii < 4; ii++)
            {
                for (int jj = 0; jj < 4; jj++)
                {
                    tempVec[ii] = tempVec[ii] + tempMatrix.GetElement(jj, ii) * vec[jj];
                }
            }
            return tempVec;
        }

        

        /// <summary>
        /// Builds an off-axis camera: the head's offset from the tablet centre is expressed along
        /// the tablet axes, the camera is placed on the tablet's Z axis at the head's distance
        /// along it and looks at the tablet centre, and a view shear shifts the frustum by the
        /// head's sideways offset.
        /// </summary>
        private void renderit()
        {
            double[] camdist = new double[4];
            camdist[0] = headPosition[0] - tabletMatrix.GetElement(0, 3);
            camdist[1] = headPosition[1] - tabletMatrix.GetElement(1, 3);
            camdist[2] = headPosition[2] - tabletMatrix.GetElement(2, 3);
            camdist[3] = 0.0;
            double[] tempVec = MultiplyMatrixandVector(camdist, tabletMatrix);
            cam = new vtkCamera();
            cam.SetPosition(tabletMatrix.GetElement(0, 3) + tempVec[2] * tabletMatrix.GetElement(0, 2), tabletMatrix.GetElement(1, 3) + tempVec[2] * tabletMatrix.GetElement(1, 2), tabletMatrix.GetElement(2, 3) + tempVec[2] * tabletMatrix.GetElement(2, 2));

            cam.SetFocalPoint(tabletMatrix.GetElement(0, 3), tabletMatrix.GetElement(1, 3), tabletMatrix.GetElement(2, 3));

            cam.SetViewUp(-tabletMatrix.GetElement(0, 1), -tabletMatrix.GetElement(1, 1), -tabletMatrix.GetElement(2, 1));

            cam.OrthogonalizeViewUp();

            cam.SetClippingRange(0.00001, Math.Abs(tempVec[2]));            
            // 57.3 converts radians to degrees; with tempVec[2] = 0.5, atan(0.27) ≈ 0.2637 rad
            // gives a view angle of about 15.1 degrees.
            cam.SetViewAngle(Math.Atan(0.135 / Math.Abs(tempVec[2])) * 57.3);
            // The shear is the sideways offset divided by the distance: for tempVec (0.1, 0.05,
            // 0.5) it is (-0.2, 0.1, 1), with only the X term negated.
            cam.SetViewShear(-tempVec[0] / tempVec[2], tempVec[1] / tempVec[2], 1);
            lens.changecam(cam);
        }

        private void SendNoHead(object sender, EventArgs e)
        {
            lens.NoHead();
        }

        /// <summary>
        /// Starts one connect/receive cycle; restartevent is set last, so restartSocket cannot
        /// replace this thread before both child threads are running.
        /// </summary>
        private void handleSocket()
        {
            restartevent.Reset();
            waitevent = new AutoResetEvent(false);

            startSocketThread = new Thread(new ThreadStart(this.startSocket));
            startSocketThread.Start();

            runSocketThread = new Thread(new ThreadStart(this.runSocket));
            runSocketThread.Start();
            
            restartevent.Set();
            
        }

        private void startSocket()
        {
            while(!socket.connected)
            {
                Console.WriteLine("Socket started");
                socket.StartSocket();
                System.Threading.Thread.Sleep(500);
            }
            waitevent.Set();   
        }

        private void runSocket()
        {
            waitevent.WaitOne();
            Console.WriteLine("Receive started");
            // Receives until the connection fails or the server closes it, then connects again.
            while(socket.ReceiveData())
            {
            }
            // Marks the link as down so that the next cycle's startSocket loop tries to connect
            // again.
            socket.connected = false;
            restartSocket();
            
        }

        /// <summary>
        /// Waits until the current handleSocket has started its threads and exited, then starts a
        /// fresh one; the old connect and receive threads have already returned or are about to.
        /// </summary>
        private void restartSocket()
        {
            restartevent.WaitOne();
            while(handleSocketThread.IsAlive)
            {
                
            }
            handleSocketThread = new Thread(new ThreadStart(this.handleSocket));
            handleSocketThread.Start();            
        }
    }
}
