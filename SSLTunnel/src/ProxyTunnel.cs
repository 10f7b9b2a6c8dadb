/*
 * Opens a TCP connection to a proxy and negotiates a tunnel to a destination over SOCKS4, SOCKS5
 * or HTTP CONNECT. It returns the connected TcpClient once the proxy grants the request. Each
 * method builds its request bytes by hand, sends each request in one write and takes the reply
 * from a single Read. On a refusal, a method returns null; the SOCKS methods first close the
 * socket and log the reason. Exceptions from connecting, name lookup or I/O reach the caller
 * unhandled.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace SSLTunnel
{
    public class ProxyTunnel
    {
        public ProxyTunnel() { }

        /// <summary>
        /// userName and password are not used. The request carries an empty user id, ended by the
        /// zero at index 8.
        /// </summary>
        public static TcpClient createSocks4Tunnel(string proxyAddress, UInt16 proxyPort, string destAddress, UInt16 destPort, string userName, string password)
        {
            Log.info("creating Socks4 Proxy tunnel..");

            Byte[] sendBytes = new Byte[257];
            Byte[] recvBytes = new Byte[257];
            String errMsg = "";

            // The proxy connection is open before the name lookup below. First throws
            // InvalidOperationException if the destination resolves to no IPv4 address.
            TcpClient tunclient = new TcpClient(proxyAddress, proxyPort);
            // SOCKS4 carries an IPv4 address only
            Byte[] destIP = Dns.GetHostAddresses(destAddress).First(a => a.AddressFamily == AddressFamily.InterNetwork).GetAddressBytes();
            // BitConverter returns the port in machine byte order. On a little-endian host, 443
            // (0x01BB) gives {0xBB, 0x01}, so copying index 1 and then index 0 puts the high byte
            // on the wire first.
            Byte[] destP = BitConverter.GetBytes(destPort);

            // Request layout, nine bytes in all: version 4, command 1 (connect), two port bytes,
            // four IPv4 bytes, then the zero that ends the user id.
            sendBytes[0] = 4;
            sendBytes[1] = 1;
            sendBytes[2] = destP[1];
            sendBytes[3] = destP[0];
            destIP.CopyTo(sendBytes, 4);
            sendBytes[8] = 0;
            tunclient.GetStream().Write(sendBytes, 0, 9);

            // The reply must arrive as exactly 8 bytes in this one Read; any other count is
            // reported as a protocol error.
            int bytesread = tunclient.GetStream().Read(recvBytes, 0, 257);
            if (bytesread != 8)
                errMsg = "SOCKS4 Protocol error : Response should be 8 bytes long";
            else if (recvBytes[0] != 0)
                errMsg = "SOCKS4 Protocol error : First response bit should be 0 (reply code version)";
            else
                switch (recvBytes[1])
                {
                    // 90 is the grant code. Only this case returns the open client; every other
                    // outcome falls through to close it and return null.
                    case 90:
                        Log.debug("Request granted");
                        return tunclient;
                    case 91:
                        errMsg = "Request rejected or failed";
                        break;  
                    case 92:
                        errMsg = "Request rejected : SOCKS server cannot connect to identd on the client";
                        break;
                    case 93:
                        errMsg = "Request rejected : client and identd report different userids";
                        break;
                    default:
                        errMsg = "SOCKS4 Protocol error : invalid result code (" + recvBytes[1].ToString() + ")";
                        break;
                }

            tunclient.Close();
            Log.error(errMsg);
            return null;
        }

        /// <summary>
        /// Three steps run on one connection: method negotiation, then the optional
        /// username/password sub-negotiation, then the connect request. Each step goes ahead only
        /// while errMsg is still empty.
        /// </summary>
        public static TcpClient createSocks5Tunnel(string proxyAddress, int proxyPort, string destAddress, UInt16 destPort, string userName, string password)
        {
            Log.info("creating Socks5 Proxy tunnel..");

            Byte[] sendBytes = new Byte[257];
            Byte[] recvBytes = new Byte[257];
            String errMsg = "";

            TcpClient tunclient = new TcpClient(proxyAddress, proxyPort);

            sendBytes[0] = 5; // version
            sendBytes[1] = 2; // nmethods
            sendBytes[2] = 0; // no authentication
            sendBytes[3] = 2; // username/password
            // Offers two methods, none and username/password. The proxy names its choice in byte 1
            // of its two-byte reply; the version byte is not checked.
            tunclient.GetStream().Write(sendBytes, 0, 4);

            int bytesread = tunclient.GetStream().Read(recvBytes, 0, 257);
            if (bytesread != 2)
                errMsg = "SOCKS5 Protocol error : Response (message selection method) should be 2 bytes long";
            else
                switch (recvBytes[1])
                {
                    case 0:
                        Log.debug("SOCKS5 Protocol : No authentication required");
                        break;
                    case 1:
                        errMsg = "SOCKS5 protocol : GSSAPI authentication not implemented yet";
                        break;
                    case 2:
                        {
                            Log.debug("SOCKS5 protocol : Username/password authentication not implemented yet");
                            // Sub-negotiation layout: version 1, user length, user, password
                            // length, password. For user "ab" and password "xyz" this gives 01 02
                            // 'a' 'b' 03 'x' 'y' 'z', written as 2 + 2 + 1 + 3 = 8 bytes.
                            sendBytes[0] = 1; // subnegociation version
                            sendBytes[1] = (Byte)userName.Length;
                            Encoding.UTF8.GetBytes(userName).CopyTo(sendBytes, 2);
                            sendBytes[2 + userName.Length] = (Byte)password.Length;
                            Encoding.UTF8.GetBytes(password).CopyTo(sendBytes, 2 + userName.Length + 1);
                            tunclient.GetStream().Write(sendBytes, 0, 2 + userName.Length + 1 + password.Length);
                            bytesread = tunclient.GetStream().Read(recvBytes, 0, 257);
                            // Only byte 1 of the sub-negotiation reply is read, and 0 means
                            // success.
                            if (bytesread != 2)
                                errMsg = "SOCKS5 Protocol error : Response (username/password authentication) should be 2 bytes long";
                            else if (recvBytes[1] == 0)
                                Log.debug("successful username/password authentication");
                            else
                                errMsg = "username/password authentication failed";
                            break;
                        }
                    case 255:
                        errMsg = "SOCKS5 protocol : No authentication method accepted by socks server";
                        break;
                    default:
                        errMsg = "unsupported authentication method";
                        break;
                }

            // Any negotiation or authentication failure closes the socket before the connect
            // request is built.
            if (errMsg != "")
            {
                tunclient.Close();
                Log.error(errMsg);
                return null;
            }

            // build and send request
            sendBytes[0] = 0x5;   // version
            sendBytes[1] = 0x1;   // connect
            sendBytes[2] = 0x0;   // reserved
            //IP v4 or V6 or domain name
            IPAddress ip = Dns.GetHostAddresses(destAddress)[0];
            // Holds the address bytes copied after the four header bytes: 4 for IPv4, 16 for IPv6.
            // The type code set alongside is 1 or 4 respectively.
            Byte[] destAD;
            if (ip != null)
            {
                switch (ip.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        sendBytes[3] = 1;
                        break;
                    case AddressFamily.InterNetworkV6:
                        sendBytes[3] = 4;
                        break;
                }
                destAD = ip.GetAddressBytes();
            }
            else
            {
                sendBytes[3] = 3;
                destAD = Encoding.UTF8.GetBytes(destAddress);
            }

            destAD.CopyTo(sendBytes, 4);
            // The port follows the address, high byte first on a little-endian host. For IPv4 and
            // port 443 the request is 4 + 4 + 2 = 10 bytes: 05 01 00 01, the four address bytes,
            // then 01 BB.
            Byte[] destP = BitConverter.GetBytes(destPort);
            sendBytes[4 + destAD.Length] = destP[1];
            sendBytes[4 + destAD.Length + 1] = destP[0];

            tunclient.GetStream().Write(sendBytes, 0, 4 + destAD.Length + 2);

            // parse response
            bytesread = tunclient.GetStream().Read(recvBytes, 0, 257);
            // Only byte 1, the status, decides the result; the bound address in the rest of the
            // reply is not parsed. 0 returns the tunnel, and any other value closes it.
            switch (recvBytes[1])
            {
                case 0:
                    Log.debug("Request accepted");
                    return tunclient;
                case 1:
                    errMsg = "Request rejected : general failure";
                    break;
                case 2:
                    errMsg = "Request rejected : connection not allowed by ruleset";
                    break;
                case 3:
                    errMsg = "Request rejected : network unreachable";
                    break;
                case 4:
                    errMsg = "Request rejected : host unreachable";
                    break;
                case 5:
                    errMsg = "Request rejected : connection refused by destination host";
                    break;
                case 6:
                    errMsg = "Request rejected : TTL expired";
                    break;
                case 7:
                    errMsg = "Request rejected : command not supported / protocol error";
                    break;
                case 8:
                    errMsg = "Request rejected : address type not supported";
                    break;
                default:
                    errMsg = "SOCKS5 Protocol error : status code (" + recvBytes[1].ToString() + ") not defined in rfc";
                    break;
            }

            tunclient.Close();
            Log.error(errMsg);
            return null;
        }

        /// <summary>
        /// Sends a CONNECT request that always carries a Basic Proxy-Authorization header, even for
        /// empty credentials. Lines end with a bare "\n", and a blank line ends the request. On
        /// refusal it returns null without closing the client.
        /// </summary>
        public static TcpClient createHttpTunnel(String proxyipadd, int port, String struid, String strpwd, String desthost, String destport)
        {
            Log.info("creating HTTP Proxy tunnel..");

            TcpClient tunclient = new TcpClient(proxyipadd, port);
            string encoded = encodeUIDPWD(struid, strpwd);
            string connectRequest = "CONNECT " + desthost + ":" + destport + " HTTP/1.0\nProxy-Authorization:Basic " + encoded + "\n\n";
            Byte[] sendBytes = Encoding.UTF8.GetBytes(connectRequest);
            Byte[] result = new Byte[500];
            tunclient.GetStream().Write(sendBytes, 0, sendBytes.Length);
            tunclient.GetStream().Read(result, 0, 500);
            // The whole 500-byte buffer is decoded and searched, so "200" anywhere in the first
            // chunk read counts as success, not only as the status code.
            if (Encoding.UTF8.GetString(result).IndexOf("200") == -1)
                return null;
            return tunclient;
        }

        /// <summary>
        /// Builds the Basic credential as base64 of the UTF-8 text "uid:pwd". For example, "u" and
        /// "p" give "dTpw".
        /// </summary>
        private static String encodeUIDPWD(String uid, String pwd)
        {
            Byte[] userpwdBytes = Encoding.UTF8.GetBytes(uid + ":" + pwd);
            return Convert.ToBase64String(userpwdBytes);
        }
    }
}
