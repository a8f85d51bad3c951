/*
 * Builds D3IOChannel objects that share one codec's host, credentials, connection settings and
 * SNMP parameters, and keeps every one it builds so that Dispose can close them together. The
 * constructor reads its settings from the XstConnection once. Combined I/O is turned on whenever
 * that connection's feedbackSplit has text. CreateIoChannel may be called any number of times, and
 * each channel it returns stays in the list until Dispose calls ioClose on it and then empties the
 * list.
 */
using System;
using System.Collections.Generic;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    public class D3IOFactory : IDisposable
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private List<D3IOChannel> _ioChannels;
        private bool _combinedIO;
        
        private string _codecHost;
        private string _codecUsername;
        private string _codecPassword;

        private XstConnection _connection;
        private int _connTimeOut;

        private SnmpParams _snmpParams;

        public D3IOFactory(string codecHost, string codecUsername, string codecPassword, XstConnection connection, SnmpParams snmpParams) 
        {
            logger.Trace("D3IOFactory starting...");

            _connection = connection;
            _codecHost = codecHost;
            _codecUsername = codecUsername;
            _codecPassword = codecPassword;
            _connTimeOut = connection.timeout;
            _snmpParams = snmpParams;
            // Combined mode depends only on whether feedbackSplit is null or empty; the split text
            // itself is not read here.
            _combinedIO = !String.IsNullOrEmpty(connection.feedbackSplit);
            _ioChannels = new List<D3IOChannel>();
        }

        public D3IOChannel CreateIoChannel()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("CreateIoChannel"));
            // The port is converted on every call, so a value that Convert.ToInt32 can't convert
            // makes this call throw before any channel is built or tracked.
            int port = Convert.ToInt32(_connection.port);
            D3IOChannel c = new D3IOChannel(_codecHost, port, _codecUsername, _codecPassword,
                            _connection.protocol, _combinedIO, _connTimeOut, _snmpParams);
            c.TimeOutValue = _connection.timeout;
            // Adding the channel to the list is what lets Dispose close it later.
            _ioChannels.Add (c);
            return c;
        }

        #region IDisposable implementation

        public void Dispose()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod("Dispose"));

            // Channels are closed in creation order, and clearing the list afterwards means a
            // second Dispose closes nothing.
            _ioChannels.ForEach( (ch) => ch.ioClose() );
            _ioChannels.Clear ();
        }

        #endregion
    }
}
