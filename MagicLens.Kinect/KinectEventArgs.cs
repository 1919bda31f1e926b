using System;

namespace MagicLens.Kinect
{
    /// <summary>
    /// Carries a value from the Kinect to event subscribers, such as the head position as {x, y, z}.
    /// </summary>
    public class KinectEventArgs<T> : EventArgs
    {
        public T OldValue { get; private set; }

        public KinectEventArgs(T _oldValue)
        {
            OldValue = _oldValue;
        }
    }
}
