/*
 * Keeps a TCP connection to the tracker and turns its text frames into the tablet pose. The caller
 * calls StartSocket until connected is true, then calls ReceiveData in a loop; each non-empty read
 * replaces receivedData and signals waitevent. The parser thread started by the constructor wakes
 * on that signal and decodes the bytes as ASCII. For a frame of 16 values, it writes the pose into
 * the existing Position and axis arrays while holding a lock on this object, the same lock
 * Communicator takes while reading them.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Text;


namespace MagicLens
{
    /// <summary>
    /// TCP client that reads tracking frames from the TrackerAddress server and parses a 4x4 pose matrix into
    /// position and axis vectors on a background thread.
    /// </summary>
    class Socket
    {
        System.Net.Sockets.Socket sock;
        IPEndPoint ipEndPoint;
        IPAddress ipAddress;
        int port;
        string address;
        byte[] receivedData;

        public bool connected;
        private long packages;
        private AutoResetEvent waitevent;
        private Thread SplitStringThread;
        double[] position;
        double[] xvector;
        double[] yvector;
        double[] zvector;
        public Socket()
        {
            packages = 0;
            address = Properties.Settings.Default.TrackerAddress;
            port = 54321;
            connected = false;
            receivedData = new byte[4096];
            waitevent = new AutoResetEvent(false);
            SplitStringThread = new Thread(new ThreadStart(this.splitString));
            SplitStringThread.Start();
            ipAddress = IPAddress.Parse(address);
            ipEndPoint = new IPEndPoint(ipAddress, port);
            Position = new double[3];
            XVector = new double[3];
            YVector = new double[3];
            ZVector = new double[3];
        }

        public void StartSocket()
        {
            try
            {
                // Releases the socket of a failed attempt or of a dropped connection.
                if (sock != null)
                    sock.Close();
                sock = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Connect blocks and throws on failure; the catch below logs the error, and
                // connected keeps its previous value.
                sock.Connect(ipEndPoint);
                connected = sock.Connected;

                if (sock.Connected)
                {
                    // A failing reverse lookup is caught below, after connected has already been
                    // set to true.
                    Console.WriteLine(Dns.GetHostEntry(ipAddress).HostName);
                    Console.WriteLine("Connection succesful");

                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }


        }

        public bool ReceiveData()
        {
            try
            {
                Thread.Sleep(10);
                byte[] tempreceivedData = new byte[4096];
                // A zero-byte read means the peer closed; nothing is signalled and the method
                // returns false.
                int tempreceived = sock.Receive(tempreceivedData);
                if (tempreceived != 0)
                {
                    packages = packages + 1;
                    // A new array sized to the read replaces the reference, so the parser's copy
                    // never holds trailing bytes from an earlier, longer packet.
                    receivedData = new byte[tempreceived];

                    for (int ii = 0; ii < tempreceived; ii++)
                    {
                        receivedData[ii] = tempreceivedData[ii];
                    }

                    waitevent.Set();
                }
                return tempreceived != 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Any exception, including a reset connection, ends the caller's receive loop.
                return false;
            }


        }

        public double[] Position
        {
            set { position = value; }
            get { return position; }

        }

        public double[] XVector
        {
            set { xvector = value; }
            get { return xvector; }

        }

        public double[] YVector
        {
            set { yvector = value; }
            get { return yvector; }

        }

        public double[] ZVector
        {
            set { zvector = value; }
            get { return zvector; }

        }


        /// <summary>
        /// Parses frames of the form %v0;v1;...;v15$ in row-major order. For
        /// %1;0;0;5;0;1;0;6;0;0;1;7;0;0;0;1$, the text after the first '%' splits into 16 fields,
        /// and the last field is cut at '$'. This gives the X axis (1,0,0), Y (0,1,0), Z (0,0,1)
        /// and Position (5,6,7) from elements 3, 7 and 11.
        /// </summary>
        private void splitString()
        {
            waitevent.WaitOne();
            while (true)
            {
                try
                {
                    waitevent.WaitOne();
                    byte[] data = new byte[receivedData.Length];
                    receivedData.CopyTo(data, 0);
                    String str = Encoding.ASCII.GetString(data);
                    // Discards any signal raised while the copy was made, so packets that arrive
                    // in that window are not parsed separately.
                    waitevent.Reset();
                    // Only text that starts with '%' is parsed; if one read holds several frames,
                    // only the text up to the next '%' is used.
                    if (str.IndexOf('%') == 0)
                    {
                        String[] splittedString = str.Split('%');
                        if (splittedString.Length > 1)
                        {
                            String realData = splittedString[1];
                            String[] splitData = realData.Split(';');
                            String[] finalData = (splitData[splitData.Length - 1]).Split('$');
                            splitData[splitData.Length - 1] = finalData[0];

                            double[] matrixData = new double[16];
                            // A field count other than 16 leaves the pose unchanged.
                            if (splitData.Length == 16)
                            {
                                for (int ii = 0; ii < 16; ii++)
                                {
                                    matrixData[ii] = Convert.ToDouble(splitData[ii]);

                                }


                                // Elements are written into the existing arrays, so references
                                // already handed out, such as Communicator's, see the new pose.
                                lock (this)
                                {
                                    XVector[0] = matrixData[0];
                                    XVector[1] = matrixData[4];
                                    XVector[2] = matrixData[8];
                                    YVector[0] = matrixData[1];
                                    YVector[1] = matrixData[5];
                                    YVector[2] = matrixData[9];
                                    ZVector[0] = matrixData[2];
                                    ZVector[1] = matrixData[6];
                                    ZVector[2] = matrixData[10];
                                    Position[0] = matrixData[3];
                                    Position[1] = matrixData[7];
                                    Position[2] = matrixData[11];
                                }
                            }
                            else
                                Console.WriteLine("MISSING ELEMENTS!");

                        }


                    }
                    else
                    {
                        Console.WriteLine(str);
                    }


                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

            }


        }

    }
}
