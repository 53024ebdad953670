using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using UnityEngine;

public static class ServerTime
{
    private const int SERVER_PORT = 123;
    private const int NTP_PACKET_SIZE = 48;

    private static int RetryLimit = 3;
    private static string[] ServerList = new string[] { "time.windows.com", "0.pool.ntp.org", "1.pool.ntp.org", "2.pool.ntp.org", "3.pool.ntp.org" };

    private static System.Random Rand { get; set; }
    private static int NextServerIndex { get; set; }
    private static Thread LastThread { get; set; }

    /// <summary>
    /// The callback runs on a socket worker thread, not on Unity's main thread, and gets null on
    /// failure.
    /// </summary>
    public static void Get(Action<DateTime?> callback)
    {
        // Attempts to connect to an NTP server asynchronously
        // It's possible that the NTP server will return an invalid packet or cant
        // connect at all, in which case we pass in a null packet and let the outer
        // decide what to do.

        // This also includes a naive load balancing scheme: we start at a random
        // server and cycle through the list on each further attempt
        string serverAddress = GetNextAddress();

        try {

            LastThread = new Thread(() => {

                var socketRequest = new SocketRequest() {
                    Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp),
                    Callback = callback,
                };

                socketRequest.Socket.SendTimeout = 3000;
                socketRequest.Socket.ReceiveTimeout = 3000;

                // DNS resolution runs on this thread, so a slow lookup doesn't block the caller.
                try {
                    socketRequest.Socket.BeginConnect(GetNextEndpoint(), OnConnectCallback, socketRequest);
                } catch (Exception e) {
                    Debug.LogError("ServerTime.cs Get():" + e.Message);
                    socketRequest.Socket.Close();
                    socketRequest.TriggerCallback(null);
                }
            });

            LastThread.Start();

        } catch (Exception e) {
            Debug.LogError("ServerTime.cs Get():" + e.Message);
            callback(null);
        }
    }

    private static string GetNextAddress()
    {
        // Start at a random server the first time, then cycle through the available addresses
        if (Rand == null) {
            Rand = new System.Random();
            // The first call picks a random start to spread load across servers; after that the
            // index cycles.
            NextServerIndex = Rand.Next(ServerList.Length);
        } else {
            NextServerIndex = (NextServerIndex + 1) % ServerList.Length;
        }

        return ServerList[NextServerIndex];
    }

    private static IPEndPoint GetNextEndpoint()
    {
        return new IPEndPoint(Dns.GetHostEntry(GetNextAddress()).AddressList[0], SERVER_PORT);
    }

    private static void OnConnectCallback(IAsyncResult asyncResult)
    {
        // We should be connected at this point, so begin the send async callback
        var socketRequest = (SocketRequest)asyncResult.AsyncState;
        var socket = socketRequest.Socket;

        try {

            // Close up shop here, since we've connected and have nothing left to do but send and receive
            socket.EndConnect(asyncResult);
            if (!socket.Connected) {
                socketRequest.AttemptRetry();
                return;
            }

            // Send, specifically send the NTP packet... which is 48 bytes containing mostly 0's
            byte[] buffer = new byte[NTP_PACKET_SIZE];
            // First byte sets leap indicator 0, version 3, mode 3 (client), in NTP header layout.
            buffer[0] = 0x1B; // This is the first byte of the packet in the NTP protocol
            socketRequest.Buffer = buffer;
            socket.BeginSend(buffer, 0, NTP_PACKET_SIZE, 0, OnSendCallback, socketRequest);

        } catch (Exception e) {
            Debug.LogError("ServerTime.cs OnConnectCallback(): " + e.Message);
            socketRequest.TriggerCallback(null);
        }
    }

    private static void OnSendCallback(IAsyncResult asyncResult)
    {
        // We should now try to receive the packet back, which we already have a buffer allocated for
        var socketRequest = (SocketRequest)asyncResult.AsyncState;
        var socket = socketRequest.Socket;

        try {

            int length = socket.EndSend(asyncResult);
            if (length <= 0) {
                // Failed to even send
                socketRequest.AttemptRetry();
                return;
            }

            // begin receive here, then convert it back to us timestamps
            IAsyncResult receiveResult = socket.BeginReceive(socketRequest.Buffer, 0, socketRequest.Buffer.Length, 0, OnReceiveCallback, socketRequest);
            ThreadPool.RegisterWaitForSingleObject(receiveResult.AsyncWaitHandle, (state, timedOut) => {
                if (timedOut) {
                    socket.Close();
                }
            }, null, socket.ReceiveTimeout, true);

        } catch (Exception e) {
            Debug.LogError("ServerTime.cs OnSendCallback(): " + e.Message);
            socketRequest.TriggerCallback(null);
        }
    }

    private static void OnReceiveCallback(IAsyncResult asyncResult)
    {
        var socketRequest = (SocketRequest)asyncResult.AsyncState;
        var socket = socketRequest.Socket;

        try {

            // FINALLY got our response. We should now have all the data we need, stashed in our object.
            // we need to convert the raw byte data into an actual timestamp struct that we can deal with in C#.
            int length = socket.EndReceive(asyncResult);
            if (length <= 0) {
                // Again failed, retry
                socketRequest.AttemptRetry();
                return;
            }

            // Either way we're done with the socket, lets close it up and bail
            socket.Close();

            // If we got the result properly, convert it to a UTC timestamp
            socketRequest.TriggerCallback(socketRequest.TryConvertToDateTime());

        } catch (Exception e) {
            Debug.LogError("ServerTime.cs OnReceiveCallback(): " + e.Message);
            socketRequest.TriggerCallback(null);
        }
    }

    private static uint SwapEndianness(ulong x)
    {
        // Swap endianness   http://stackoverflow.com/questions/3294029/endianness-of-bitconverter-on-iphone-doesnt-swap-bytes-properly
        return (uint)(
            ((x & 0x000000ff) << 24) +
            ((x & 0x0000ff00) << 8) +
            ((x & 0x00ff0000) >> 8) +
            ((x & 0xff000000) >> 24)
        );
    }

    // Owned by single thread
    private class SocketRequest
    {
        public Socket Socket { get; set; }
        public Action<DateTime?> Callback { get; set; }

        public int RetryCount { get; set; }
        public byte[] Buffer { get; set; }

        /// <summary>
        /// Reuses the same socket for up to RetryLimit attempts in total, each to the next server.
        /// </summary>
        public void AttemptRetry()
        {
            // Retry count + 1, and retry to the next server, if we've failed enough times already, bail out with null
            RetryCount++;
            if (RetryCount < ServerTime.RetryLimit) {
                Socket.BeginConnect(ServerTime.GetNextEndpoint(), ServerTime.OnConnectCallback, this);
            } else {
                Debug.Log("Failed to get server time after " + ServerTime.RetryLimit + " attempts");
                TriggerCallback(null);
            }
        }

        public DateTime? TryConvertToDateTime()
        {
            try {

                // Transmit timestamp at byte 40: seconds since 1900 and a 32-bit fraction, both
                // big-endian.
                ulong intPart = BitConverter.ToUInt32(Buffer, 40);
                ulong fractPart = BitConverter.ToUInt32(Buffer, 44);

                intPart = SwapEndianness(intPart);
                fractPart = SwapEndianness(fractPart);

                // Fraction scaled to ms; e.g. 0x80000000 gives 500.
                ulong milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
                DateTime networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

                /* UTC TIME PLEASE <3 */
                return networkDateTime;
            } catch (Exception e) {

                // The parsing didnt go through, you're out of the race!
                Debug.Log("Failed to convert server response to timestamp: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Clears the callback after the first call, so a result is delivered at most once.
        /// </summary>
        public void TriggerCallback(DateTime? result)
        {
            // Calls the callback method without breaking it
            if (this.Callback == null) {
                return;
            }

            Callback(result);
            Callback = null;
        }
    }
}
