/*
 * Implements the codec I/O channel over SNMP. Each write is taken as an OID and sent as one GET in
 * its own UDP exchange, and the decoded value is kept until the next read. Get builds the
 * BER-encoded request from Tlv, Integer, EncodeOid and Concat. DecodeResponse walks the reply with
 * Read, checks the request id and the error status, and turns the first binding's value into text
 * through ToInteger or DecodeOid. ioRead returns what the latest ioWriteSync stored until ioFlush
 * clears it, so a write must come before a read.
 */
namespace Sellano.Codec.D3
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using NLog;
    using Sellano.Common;

    /// <summary>
    /// An SNMP channel: writing a command (an OID) performs an SNMP GET over UDP (v1 or v2c, community from SnmpParams)
    /// and reading returns the value as text.
    /// </summary>
    internal class SnmpChannel : ID3CodecIOInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by every channel; System.Random is not thread-safe, so Get takes a lock around
        /// it.
        /// </summary>
        private static readonly Random random = new Random();

        private readonly string _host;
        private readonly int _port;
        private readonly SnmpParams _snmpParams;
        private string _lastResponse;

        public SnmpChannel(string host, int port, SnmpParams snmpParams)
        {
            logger.Trace("SnmpChannel starting...");
            _host = host;
            // A port of 0 selects the standard SNMP agent port 161.
            _port = port == 0 ? 161 : port;
            _snmpParams = snmpParams;
            // Receive timeout in milliseconds, applied to each GET.
            TimeOutValue = 2000;
            // Stays empty: each reply is one datagram, so no end markers are needed.
            EndOfDataMarkers = new List<string>();
        }

        #region ID3CodecIOInterface

        public string ChannelDescription { get; set; }
        public int TimeOutValue { get; set; }
        public bool TimeoutCalibration { get; set; }
        public int TimeoutDeviationAmount { get; set; }
        public int TimeoutDeviationPercent { get; set; }
        public int ChannelFailureRate { get; set; }
        public long ChannelId { get; set; }
        public EventHandler OnError { get; set; }
        public EventHandler OnConnectionEstablished { get; set; }
        public EventHandler OnInit { get; set; }
        public InputHandler OnInput { get; set; }
        public List<string> EndOfDataMarkers { get; private set; }

        public string GetConnectionInfo()
        {
            return String.Format("{0}:{1}", _host, _port);
        }

        public void ioWrite(string command)
        {
            ioWriteSync(command);
        }

        public string ioRead()
        {
            // The value of the latest GET; null before the first write, after ioFlush, or when the
            // agent returned NULL or an exception value.
            return _lastResponse;
        }

        public string ioRead(string endOfData)
        {
            // The marker is ignored, because a whole reply has already been read.
            return ioRead();
        }

        /// <summary>
        /// Performs an SNMP GET of the OID and returns its value as text
        /// </summary>
        public string ioWriteSync(string cmd)
        {
            logger.Trace("{0} started. Parameters: cmd: ({1})", LogHelper.LogMethod(), cmd);
            // Trim drops surrounding whitespace, such as a trailing newline on a command, before
            // the OID is parsed.
            _lastResponse = Get(cmd.Trim());
            return _lastResponse;
        }

        public void ioFlush()
        {
            _lastResponse = null;
        }

        /// <summary>
        /// Nothing stays open, since each GET creates and disposes its own UdpClient.
        /// </summary>
        public void ioClose()
        {
        }

        public void RegisterFeedbackSplit(string splitStr)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region SNMP GET

        private string Get(string oid)
        {
            int requestId;
            lock (random)
            {
                requestId = random.Next(1, int.MaxValue);
            }
            // "v1" or "1" gives version 0 (SNMPv1); any other value, null included, gives 1
            // (SNMPv2c).
            int version = _snmpParams.version == "v1" || _snmpParams.version == "1" ? 0 : 1;
            // The message is a SEQUENCE of version, community and a GetRequest PDU (0xA0). The PDU
            // holds the request id, an error status of 0, an error index of 0, and a list with one
            // binding of the OID to NULL (05 00).
            byte[] request = Tlv(0x30, Concat(
                Integer(version),
                Tlv(0x04, Encoding.ASCII.GetBytes(_snmpParams.community ?? "public")),
                Tlv(0xA0, Concat(Integer(requestId), Integer(0), Integer(0),
                    Tlv(0x30, Tlv(0x30, Concat(EncodeOid(oid), new byte[] { 0x05, 0x00 })))))));

            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = TimeOutValue;
                udp.Connect(_host, _port);
                udp.Send(request, request.Length);
                IPEndPoint remote = null;
                byte[] response;
                try
                {
                    response = udp.Receive(ref remote);
                }
                catch (SocketException e)
                {
                    // Any SocketException from Receive, the receive timeout included, is rethrown
                    // as a TimeoutException.
                    var timeout = new TimeoutException(string.Format("Read Timeout: SNMP GET {0} on {1}", oid, GetConnectionInfo()), e);
                    logger.Error(timeout, timeout.Message);
                    throw timeout;
                }
                return DecodeResponse(response, requestId);
            }
        }

        private static string DecodeResponse(byte[] data, int requestId)
        {
            int pos = 0;
            // Read moves pos past a whole element, while setting pos to the element's Start steps
            // into its content; the nested sequences are walked this way.
            var message = Read(data, ref pos);
            pos = message.Start;
            Read(data, ref pos); // version
            Read(data, ref pos); // community
            var pdu = Read(data, ref pos);
            pos = pdu.Start;
            long id = ToInteger(data, Read(data, ref pos));
            long errorStatus = ToInteger(data, Read(data, ref pos));
            Read(data, ref pos); // error index
            // A reply carrying another id, such as a late answer to an earlier request, is
            // rejected.
            if (id != requestId)
            {
                throw new InvalidDataException("SNMP response to another request");
            }
            if (errorStatus != 0)
            {
                throw new InvalidDataException("SNMP error status " + errorStatus);
            }
            // Only the first variable binding is decoded.
            var bindings = Read(data, ref pos);
            pos = bindings.Start;
            var binding = Read(data, ref pos);
            pos = binding.Start;
            Read(data, ref pos); // oid
            var value = Read(data, ref pos);
            switch (value.Tag)
            {
                case 0x02:
                case 0x41:
                case 0x42:
                case 0x43:
                case 0x46:
                    // INTEGER, Counter32, Gauge32, TimeTicks and Counter64 are returned as decimal
                    // text.
                    return ToInteger(data, value).ToString();
                case 0x04:
                case 0x44:
                    return Encoding.UTF8.GetString(data, value.Start, value.Length);
                case 0x06:
                    return DecodeOid(data, value);
                case 0x40:
                    return string.Join(".", new[] { data[value.Start], data[value.Start + 1], data[value.Start + 2], data[value.Start + 3] });
                case 0x05:
                case 0x80:
                case 0x81:
                case 0x82:
                    // NULL and the v2c noSuchObject, noSuchInstance and endOfMibView values all
                    // yield null.
                    return null;
                default:
                    throw new InvalidDataException("Unsupported SNMP value type " + value.Tag);
            }
        }

        /// <summary>
        /// Start is the offset of the element's content, and Length is the number of content bytes.
        /// </summary>
        private struct Element
        {
            public int Tag;
            public int Start;
            public int Length;
        }

        private static Element Read(byte[] data, ref int pos)
        {
            var e = new Element { Tag = data[pos++] };
            int length = data[pos++];
            // Long form: the low 7 bits give the number of big-endian length bytes that follow, so
            // 82 01 2C gives 300.
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | data[pos++];
                }
            }
            e.Start = pos;
            e.Length = length;
            pos += length;
            return e;
        }

        private static long ToInteger(byte[] data, Element e)
        {
            // Only INTEGER is sign-extended. For FF FE the value starts at -1 and becomes -2. The
            // other tags are read as unsigned, so tag 0x41 with 00 FF gives 255.
            long value = e.Tag == 0x02 && e.Length > 0 && (data[e.Start] & 0x80) != 0 ? -1 : 0;
            for (int i = 0; i < e.Length; i++)
            {
                value = (value << 8) + data[e.Start + i];
            }
            return value;
        }

        private static string DecodeOid(byte[] data, Element e)
        {
            // The first byte packs the first two arcs as 40*x+y, so 43 gives "1" and "3".
            var parts = new List<string> { (data[e.Start] / 40).ToString(), (data[e.Start] % 40).ToString() };
            long sub = 0;
            for (int i = e.Start + 1; i < e.Start + e.Length; i++)
            {
                // Arcs are base 128, and a set high bit means more bytes follow: 82 2C gives 2,
                // then 2*128+44 = 300.
                sub = (sub << 7) + (data[i] & 0x7F);
                if ((data[i] & 0x80) == 0)
                {
                    parts.Add(sub.ToString());
                    sub = 0;
                }
            }
            return string.Join(".", parts);
        }

        private static byte[] EncodeOid(string oid)
        {
            // A leading dot is allowed; "1.3.6.1.2.1.1.1.0" starts with the byte 1*40+3 = 43.
            string[] parts = oid.TrimStart('.').Split('.');
            var bytes = new List<byte> { (byte)(int.Parse(parts[0]) * 40 + int.Parse(parts[1])) };
            for (int i = 2; i < parts.Length; i++)
            {
                long sub = long.Parse(parts[i]);
                var encoded = new List<byte> { (byte)(sub & 0x7F) };
                while ((sub >>= 7) > 0)
                {
                    // Higher 7-bit groups are put in front with the continuation bit set, so 300
                    // encodes as 82 2C.
                    encoded.Insert(0, (byte)(0x80 | (sub & 0x7F)));
                }
                bytes.AddRange(encoded);
            }
            return Tlv(0x06, bytes.ToArray());
        }

        private static byte[] Integer(int value)
        {
            var bytes = new List<byte>(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)));
            // Leading bytes are dropped to give minimal two's complement: 200 becomes 00 C8, 0
            // becomes 00, and -1 becomes FF.
            while (bytes.Count > 1 && ((bytes[0] == 0 && (bytes[1] & 0x80) == 0) || (bytes[0] == 0xFF && (bytes[1] & 0x80) != 0)))
            {
                bytes.RemoveAt(0);
            }
            return Tlv(0x02, bytes.ToArray());
        }

        private static byte[] Tlv(int tag, byte[] value)
        {
            var bytes = new List<byte> { (byte)tag };
            // Short form up to 127 bytes; longer values use 0x82 followed by a two-byte big-endian
            // length.
            if (value.Length < 0x80)
            {
                bytes.Add((byte)value.Length);
            }
            else
            {
                bytes.Add(0x82);
                bytes.Add((byte)(value.Length >> 8));
                bytes.Add((byte)value.Length);
            }
            bytes.AddRange(value);
            return bytes.ToArray();
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var bytes = new List<byte>();
            foreach (byte[] part in parts)
            {
                bytes.AddRange(part);
            }
            return bytes.ToArray();
        }

        #endregion
    }
}
