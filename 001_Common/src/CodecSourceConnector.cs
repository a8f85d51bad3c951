/*
 * One input connector of a source, holding its signals and the string that names the selected one.
 * GetSelectedSignal resolves that string the same way CodecSource resolves its selected connector.
 */
namespace Sellano.Codec
{
    using System.Collections.Generic;

    public class CodecSourceConnector
    {
        int __connectorID;
        string __connectorStatus;
        string __connectorState;
        string __connectorStr;
        string __selectedSignal;
        // added (str json tag) - same as __connectorStr but code has issues interchanging their values [1.7]
        string __connectorLabel;
        bool __connectorEnabled;
        public List<CodecSourceConnectorSignal> Signals;

        public int ConnectorID { get { return __connectorID; } set { __connectorID = value; } }
        public string ConnectorStatus { get { return __connectorStatus; } set { __connectorStatus = value; } }
        public string ConnectorState { get { return __connectorState; } set { __connectorState = value; } }
        public string ConnectorString { get { return __connectorStr; } set { __connectorStr = value; } }
        public string SelectedSignal { get { return __selectedSignal; } set { __selectedSignal = value; } }
        public string ConnectorLabel { get { return __connectorLabel; } set { __connectorLabel = value; } }
        public bool ConnectorEnabled { get { return __connectorEnabled; } set { __connectorEnabled = value; } }

        /// <summary>
        /// Returns the first signal whose SignalString equals SelectedSignal, or null, including
        /// when the list is empty; Signals itself must not be null.
        /// </summary>
        public CodecSourceConnectorSignal GetSelectedSignal()
        {
            foreach (var signal in Signals)
            {
                if (signal.SignalString == SelectedSignal) return signal;
            }
            return null;
        }

        /// <summary>
        /// Signals starts as an empty list and ConnectorEnabled as true. The string fields start
        /// empty, so an unset selection is "".
        /// </summary>
        public CodecSourceConnector()
        {
            __connectorID = 0;
            __connectorState = "";
            __connectorStatus = "";
            __connectorStr = "";
            __selectedSignal = "";
            __connectorLabel = "";
            __connectorEnabled = true;
            Signals = new List<CodecSourceConnectorSignal>();
        }
    }
}
