/*
 * Picks the first sensor whose status is Connected, enables its skeleton stream and starts it,
 * then reports one head on every skeleton frame. Among skeletons that are tracked and whose head
 * joint is also tracked, it keeps the head with the smallest squared distance to tabletPosition
 * and raises NewSkeletonData with it as {x, y, z}. If no skeleton qualifies, it raises NoHead
 * instead. tabletPosition starts at the origin and is read on every frame, so a caller can move it
 * between frames.
 */
using System;
using Microsoft.Kinect;

namespace MagicLens.Kinect
{
    /// <summary>
    /// Tracks the viewer's head with the first connected sensor and reports it on every skeleton
    /// frame; with several heads it follows the one nearest the tablet, held by the lens's user.
    /// </summary>
    public class Kinect
    {
        private KinectSensor sensor;
        public double[] tabletPosition;

        public event EventHandler<KinectEventArgs<double[]>> NewSkeletonData;
        public event EventHandler NoHead;

        public Kinect()
        {
            tabletPosition = new double[3];
            foreach (KinectSensor potentialSensor in KinectSensor.KinectSensors)
            {
                if (potentialSensor.Status == KinectStatus.Connected)
                {
                    sensor = potentialSensor;
                    break;
                }
            }
            // With no connected sensor nothing is started, so neither event is ever raised.
            if (sensor != null)
            {
                sensor.SkeletonStream.Enable();
                sensor.SkeletonFrameReady += SkeletonFrameReady;
                sensor.Start();
            }
        }

        private void SkeletonFrameReady(object sender, SkeletonFrameReadyEventArgs e)
        {
            Skeleton[] skeletons;
            using (SkeletonFrame frame = e.OpenSkeletonFrame())
            {
                // A frame that can no longer be opened comes back null and raises neither event.
                if (frame == null)
                {
                    return;
                }
                skeletons = new Skeleton[frame.SkeletonArrayLength];
                frame.CopySkeletonDataTo(skeletons);
            }

            double[] headPosition = null;
            double nearest = double.MaxValue;
            foreach (Skeleton skeleton in skeletons)
            {
                Joint head = skeleton.Joints[JointType.Head];
                // A skeleton that is tracked but whose head is only inferred is skipped like an
                // untracked one.
                if (skeleton.TrackingState != SkeletonTrackingState.Tracked || head.TrackingState != JointTrackingState.Tracked)
                {
                    continue;
                }
                double[] position = { head.Position.X, head.Position.Y, head.Position.Z };
                double distance = 0.0;
                for (int ii = 0; ii < 3; ii++)
                {
                    // The squared distance is enough for ranking: with the tablet at (1, 2, 3), a
                    // head at (1, 2, 2.5) scores 0.25 and one at (3, 2, 3) scores 4.
                    distance = distance + (position[ii] - tabletPosition[ii]) * (position[ii] - tabletPosition[ii]);
                }
                // The strict comparison keeps the earlier skeleton when two heads are equally
                // near.
                if (distance < nearest)
                {
                    nearest = distance;
                    headPosition = position;
                }
            }

            if (headPosition != null)
            {
                NewSkeletonData?.Invoke(this, new KinectEventArgs<double[]>(headPosition));
            }
            else
            {
                NoHead?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
