using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Kitware.VTK;
using Microsoft.Kinect;
using Xunit;

namespace MagicLens.Tests
{
    /// <summary>
    /// The lens jobs joined as MainWindow joins them, with a TcpListener on this machine as the
    /// tracking server and the Kinect stand-in's sensor as the viewer. The tests share the
    /// listener and the one sensor, so they stay in this class and run one after another.
    /// </summary>
    public class LensTests
    {
        // The tablet at (1, 2, 3), turned so that its X axis is (0, 1, 0), Y (0, 0, 1) and Z
        // (1, 0, 0). Row-major, the axes and the position are the columns.
        const string Pose = "%0;0;1;1;1;0;0;2;0;1;0;3;0;0;0;1$";
        // The same tablet moved to (1, 2, 4).
        const string MovedPose = "%0;0;1;1;1;0;0;2;0;1;0;4;0;0;0;1$";

        static KinectSensor sensor = KinectSensor.KinectSensors[0];
        static TcpListener listener = new TcpListener(IPAddress.Loopback, 54321);
        // The Communicator's last connection stays open, so it makes no new one while another test
        // accepts its own.
        static TcpClient lastTracker;

        static LensTests()
        {
            Properties.Settings.Default["TrackerAddress"] = "127.0.0.1";
            listener.Start();
        }

        [Fact]
        public void HeadAndTabletPoseMakeTheLensCamera()
        {
            Kinect.Kinect kinect = new Kinect.Kinect();
            Tablet.Tablet tablet = new Tablet.Tablet();
            vtkRenderWindow window = vtkRenderWindow.New();
            vtkRenderer renderer = vtkRenderer.New();
            window.AddRenderer(renderer);
            tablet.StartLens(window);
            new Communicator(kinect, tablet);
            using (TcpClient tracker = listener.AcceptTcpClient())
            {
                // The head sits 0.1 along the tablet's X, 0.2 along its Y and 0.5 along its normal.
                vtkCamera cam = Follow(tracker, Pose, renderer, 3.0);

                Assert.True(tablet.HasHeadPosition);
                AssertNear(new[] { 1.0, 2.0, 3.0 }, cam.GetFocalPoint());
                AssertNear(new[] { 1.5, 2.0, 3.0 }, cam.GetPosition());
                AssertNear(new[] { 0.0, 0.0, -1.0 }, cam.GetViewUp());
                AssertNear(new[] { 0.00001, 0.5 }, cam.GetClippingRange());
                Assert.Equal(15.111, cam.GetViewAngle(), 3);
                AssertNear(new[] { -0.2, 0.4, 1.0 }, cam.GetViewShear());

                sensor.DeliverSkeletonFrame(Viewer(1.5f, 2.1f, 3.2f, JointTrackingState.Inferred));
                Assert.False(tablet.HasHeadPosition);
                sensor.DeliverSkeletonFrame(Viewer(1.5f, 2.1f, 3.2f, JointTrackingState.Tracked));
                Assert.True(tablet.HasHeadPosition);
            }

            // The tracker drops the connection: the lens connects again and follows the new pose.
            Task<TcpClient> accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(5000));
            lastTracker = accept.Result;
            AssertNear(new[] { 1.0, 2.0, 4.0 }, Follow(lastTracker, MovedPose, renderer, 4.0).GetFocalPoint());
        }

        /// <summary>
        /// Sends the pose with a head frame until the lens camera looks at the tablet's new height;
        /// the pose is sent more than once, as the socket skips its first packet.
        /// </summary>
        static vtkCamera Follow(TcpClient tracker, string pose, vtkRenderer renderer, double z)
        {
            vtkCamera cam = null;
            for (int ii = 0; ii < 100 && (cam == null || cam.GetFocalPoint()[2] != z); ii++)
            {
                Send(tracker, pose);
                Thread.Sleep(50);
                sensor.DeliverSkeletonFrame(Viewer(1.5f, 2.1f, 3.2f, JointTrackingState.Tracked));
                cam = renderer.GetActiveCamera();
            }
            return cam;
        }

        [Fact]
        public void OnlyWholeFramesMoveThePose()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                Socket socket = new Socket();
                socket.StartSocket();
                using (TcpClient tracker = listener.AcceptTcpClient())
                {
                    for (int ii = 0; ii < 100 && socket.Position[2] != 3.0; ii++)
                    {
                        Send(tracker, Pose);
                        socket.ReceiveData();
                        Thread.Sleep(50);
                    }
                    AssertNear(new[] { 1.0, 2.0, 3.0 }, socket.Position);

                    Send(tracker, "%1;0;0;7;0;0;-1;8;0;1;0;9;0;0;0$");
                    socket.ReceiveData();
                    WaitFor(output, "MISSING ELEMENTS!");
                    Send(tracker, "tracker ready");
                    socket.ReceiveData();
                    WaitFor(output, "tracker ready");

                    AssertNear(new[] { 1.0, 2.0, 3.0 }, socket.Position);
                    AssertNear(new[] { 0.0, 0.0, 1.0 }, socket.YVector);
                }
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void TheHeadNearestTheTabletIsFollowed()
        {
            Kinect.Kinect kinect = new Kinect.Kinect();
            kinect.tabletPosition = new[] { 1.0, 2.0, 3.0 };
            double[] head = null;
            kinect.NewSkeletonData += (sender, e) => head = e.OldValue;

            Skeleton untracked = Viewer(1.0f, 2.0f, 3.0f, JointTrackingState.Tracked);
            untracked.TrackingState = SkeletonTrackingState.PositionOnly;
            Skeleton headless = Viewer(1.0f, 2.0f, 3.0f, JointTrackingState.Inferred);
            sensor.DeliverSkeletonFrame(Viewer(0.0f, 0.0f, 0.5f, JointTrackingState.Tracked), untracked, Viewer(1.0f, 2.0f, 2.5f, JointTrackingState.Tracked), headless, Viewer(3.0f, 2.0f, 3.0f, JointTrackingState.Tracked));

            AssertNear(new[] { 1.0, 2.0, 2.5 }, head);
        }

        static Skeleton Viewer(float x, float y, float z, JointTrackingState headState)
        {
            Skeleton skeleton = new Skeleton { TrackingState = SkeletonTrackingState.Tracked };
            skeleton.Joints[JointType.Head] = new Joint { Position = new SkeletonPoint { X = x, Y = y, Z = z }, TrackingState = headState };
            return skeleton;
        }

        static void Send(TcpClient tracker, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            tracker.GetStream().Write(data, 0, data.Length);
        }

        static void WaitFor(StringWriter output, string line)
        {
            for (int ii = 0; ii < 100 && !output.ToString().Contains(line); ii++)
            {
                Thread.Sleep(50);
            }
            Assert.Contains(line, output.ToString());
        }

        static void AssertNear(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int ii = 0; ii < expected.Length; ii++)
            {
                Assert.Equal(expected[ii], actual[ii], 5);
            }
        }
    }
}
