/*
 * Event data that holds one position array, stored as passed and readable by any handler.
 */
using System;

namespace MagicLens
{
    public class CommunicationEventArgs : EventArgs
    {
        public double[] position { get; private set; }

        public CommunicationEventArgs(double[] _position)
        {
            position = _position;
        }
    }
}
