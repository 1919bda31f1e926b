// Stand-in for the Kinect for Windows SDK 1.x (Microsoft.Kinect) and its sensor, a device and driver
// that this machine lacks. It holds only the members that MagicLens.Kinect calls, with one connected
// sensor. DeliverSkeletonFrame is its own addition: it hands a frame of skeletons to
// SkeletonFrameReady in place of a person in front of the sensor.
using System;

namespace Microsoft.Kinect
{
    public enum KinectStatus { Disconnected, Connected }

    public enum SkeletonTrackingState { NotTracked, PositionOnly, Tracked }

    public enum JointTrackingState { NotTracked, Inferred, Tracked }

    public enum JointType { Head }

    public class KinectSensor
    {
        private bool running;

        public static KinectSensor[] KinectSensors { get; } = { new KinectSensor() };

        public KinectStatus Status { get { return KinectStatus.Connected; } }

        public SkeletonStream SkeletonStream { get; } = new SkeletonStream();

        public event EventHandler<SkeletonFrameReadyEventArgs> SkeletonFrameReady;

        public void Start()
        {
            running = true;
        }

        /// <summary>
        /// Raises SkeletonFrameReady with one frame of these skeletons, as the sensor does once it
        /// is started with its skeleton stream enabled.
        /// </summary>
        public void DeliverSkeletonFrame(params Skeleton[] skeletons)
        {
            if (running && SkeletonStream.enabled && SkeletonFrameReady != null)
            {
                SkeletonFrameReady(this, new SkeletonFrameReadyEventArgs(new SkeletonFrame(skeletons)));
            }
        }
    }

    public class SkeletonStream
    {
        internal bool enabled;

        public void Enable()
        {
            enabled = true;
        }
    }

    public class SkeletonFrameReadyEventArgs : EventArgs
    {
        private SkeletonFrame frame;

        internal SkeletonFrameReadyEventArgs(SkeletonFrame _frame)
        {
            frame = _frame;
        }

        public SkeletonFrame OpenSkeletonFrame()
        {
            return frame;
        }
    }

    public class SkeletonFrame : IDisposable
    {
        private Skeleton[] skeletons;

        internal SkeletonFrame(Skeleton[] _skeletons)
        {
            skeletons = _skeletons;
        }

        public int SkeletonArrayLength { get { return skeletons.Length; } }

        public void CopySkeletonDataTo(Skeleton[] skeletonData)
        {
            skeletons.CopyTo(skeletonData, 0);
        }

        public void Dispose()
        {
        }
    }

    public class Skeleton
    {
        public SkeletonTrackingState TrackingState { get; set; }

        public JointCollection Joints { get; } = new JointCollection();
    }

    public class JointCollection
    {
        private Joint[] joints = new Joint[Enum.GetValues(typeof(JointType)).Length];

        public Joint this[JointType jointType]
        {
            get { return joints[(int)jointType]; }
            set { joints[(int)jointType] = value; }
        }
    }

    public struct Joint
    {
        public JointTrackingState TrackingState { get; set; }

        public SkeletonPoint Position { get; set; }
    }

    public struct SkeletonPoint
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }
    }
}
