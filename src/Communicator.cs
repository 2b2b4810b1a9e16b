/*
 * Moves and rotates the attached object according to commands received over UDP, and reports the
 * current action back. Start binds a UDP socket on port 8889 of the host's IPv4 address and starts
 * a background thread that sends one initial packet, then loops on ReceiveFrom and maps command
 * ids to an action string. Update reads that action every frame to move the object, and sends a
 * status packet every 5000 frames. The action string is the only state shared between the threads.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;


public class Communicator : MonoBehaviour
{
    private Socket client;
    private EndPoint point;
    /// <summary>
    /// Frames since the last status packet. It resets to zero at 5000.
    /// </summary>
    private int cnt;

    /// <summary>
    /// Stop matches no movement branch, so the object stays still until a command arrives.
    /// </summary>
    private string action = "Stop";
    /// <summary>
    /// Static, so every instance locks on the same object.
    /// </summary>
    private static object locker = new object();

    private string GetAction()
    {
        lock (locker)
        {
            return action;
        }
    }

    private void SetAction(string s)
    {
        lock (locker)
        {
            action = s;
        }
    }

    private void Start()
    {
        Debug.Log("Starting...");
        string ipAddress = "";
        client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
        // Keeps the last IPv4 address in the list. If there is none, ipAddress stays empty and
        // IPAddress.Parse throws at the bind.
        for (int i = 0; i < host.AddressList.Length; i++)
        {
            if (host.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
            {
                ipAddress = host.AddressList[i].ToString();
            }
        }
        Debug.Log(ipAddress);

        client.Bind(new IPEndPoint(IPAddress.Parse(ipAddress), 8889));
        point = new IPEndPoint(IPAddress.Parse(ipAddress), 8888);

        // Started only after point is set, because the thread sends to it at once.
        new Thread(CommunicatorThread).Start();
    }

    private void OnDestroy()
    {
        client.Close();
    }

    private void Update()
    {
        // Movement is per frame and not scaled by time. For example, 0.01 units per frame at 60
        // fps is 0.6 units per second.
        if (GetAction().Equals("MoveUp"))
        {
            transform.Translate(Vector3.up * 0.01f, Space.World);
        }else if (GetAction().Equals("MoveDown"))
        {
            transform.Translate(Vector3.down * 0.01f, Space.World);
        }else if (GetAction().Equals("Roate"))
        {
            transform.Rotate(Vector3.up * 1f);
        }

        cnt += 1;
        // Only the first nine bytes are set, and the whole 100-byte buffer is sent.
        byte[] bytes = new byte[100];
        bytes[0] = 0x43;
        if (GetAction().Equals("MoveUp"))
        {
            // Uses the same low-byte-first id that the receive thread maps to this action.
            bytes[1] = 0x02;
            bytes[2] = 0x00;
        }
        else if (GetAction().Equals("MoveDown"))
        {
            bytes[1] = 0x03;
            bytes[2] = 0x00;
        }
        else if (GetAction().Equals("Roate"))
        {
            bytes[1] = 0x01;
            bytes[2] = 0x00;
        }
        else
        {
            bytes[1] = 0x00;
            bytes[2] = 0x00;
        }

        bytes[3] = 0x00;
        bytes[4] = 0x00;
        bytes[5] = 0x00;
        bytes[6] = 0x00;
        bytes[7] = 0x34;
        bytes[8] = 0xF8;
        // The packet is built every frame but sent only when cnt reaches 5000, which is about
        // every 83 seconds at 60 fps.
        if (cnt >= 5000) {
            Debug.Log("cnt reach 5000...");
            client.SendTo(bytes, point);
            cnt = 0;
        }
    }

    public void CommunicatorThread()
    {
        byte[] bytes = new byte[100];
            bytes[0] = 0x53;
            bytes[1] = 0x00;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            bytes[4] = 0x00;
            bytes[5] = 0x00;
            bytes[6] = 0x00;
            client.SendTo(bytes, point);
            Debug.Log("SetupReady sent");
        // ReceiveFrom blocks; the loop ends when OnDestroy closes the socket.
        while (true)
        {

            byte[] arr = new byte[1024];
            EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                client.ReceiveFrom(arr, ref ep);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
            {
                // Windows can report ConnectionReset on UDP after an earlier send reached a closed
                // port, so the loop keeps listening.
                continue;
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.Interrupted)
            {
                return;
            }
            catch (System.ObjectDisposedException)
            {
                return;
            }
            // Ids other than 1, 2 and 3 leave the action unchanged.
            if (arr[0] == 0x43)
            {
                // Reads a little-endian 16-bit id. For example, arr[1]=0x02 and arr[2]=0x00 give
                // 2.
                int cmd_id = (arr[2] << 8) | arr[1];

                switch (cmd_id)
                {
                    case 0x01:
                        Debug.Log("cmd_id 1");
                        SetAction("Roate");
                        break;
                    case 0x02:
                        Debug.Log("cmd_id 2");
                        SetAction("MoveUp");
                        break;
                    case 0x03:
                        Debug.Log("cmd_id 3");
                        SetAction("MoveDown");
                        break;
                }
            }
        }

    }
}
