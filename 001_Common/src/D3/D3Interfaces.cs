using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sellano.Common.Expression;

namespace Sellano.Codec.D3
{
    public enum DataOutputMode
    {
        Line,
        Buffered
    }

    public interface IContext : IMacroResolver
    {
        void Assert(string key, object val, int scope);
    }

    internal interface ICustomActionBase
    {
        void DoAction(D3CodecDriver driver);
    }

    internal interface ICustomCommand
    {
        object DoCommand(D3CodecDriver driver, string cmd, params object[] args);
    }

    internal interface ICustomTransformer
    {
        object Transform(D3CodecDriver driver, object input);
    }

    public interface ID3CodecDriver : ICodecDriver
    {
        IXstCodec DriverDefinition { get; }
        string DriverId { get; }
        XstCodec FindDefinitionWithId(string id);
        CodecInfo TransferCodecInfo(CodecInfo codecInfo, Context ctx);
        Dictionary<XstCommandChannelProtocol, ID3CommandChannel> commandChannel { get; set; }
        ID3CommandChannel tracerouteChannel { get; set; }
    }

    public interface ID3CodecIOInterface
    {
        string GetConnectionInfo();
        string ChannelDescription { get; set; }
        int TimeOutValue { get; set; }
        bool TimeoutCalibration { get; set; }
        int TimeoutDeviationAmount { get; set; }
        int TimeoutDeviationPercent { get; set; }
        int ChannelFailureRate { get; set; }
        long ChannelId { get; set; }
        void ioWrite(string command);
        string ioRead();
        string ioRead(string endOfData);
        string ioWriteSync(string cmd);
        void ioFlush();
        void ioClose();
        EventHandler OnError { get; set; }
        EventHandler OnConnectionEstablished { get; set; }
        EventHandler OnInit { get; set; }
        InputHandler OnInput { get; set; }
        List<string> EndOfDataMarkers { get; }
        void RegisterFeedbackSplit(string splitStr);
    }

    public interface ID3CommandChannel
    {
        List<object> DataMonitor();
        List<object> DataMonitor(params object[] args);
        void Dispose();
        object ExecCommand(string cmd, params object[] args);
        Context GetContext();
        void Init();
        void Ping();
        string PingCommand { get; set; }
        bool HasDataMonitor { get; }
        CallStatsEntry[] PollCalls();
    }

    internal interface ID3LineProcessor
    {
        object Process(Context ctx, string input);
    }

    public interface ID3Normalizer
    {
        object ToNative(object value);
        object ToNormalized(object value);
    }

    internal interface IResponseTransformer
    {
        object ToObject(string response);
    }

    public interface IXstCodec
    {
        XstAssert[] Assert { get; set; }
        XstCommand FindCommand(string cmd);
        XstCommand FindCommand(string cmd, XstCommandChannelProtocol connectionProtocol);
        string[] Capability { get; set; }
        XstCommandChannel[] CommandChannel { get; set; }
        string description { get; set; }
        XstFeedbackChannel FeedbackChannel { get; set; }
        XstListener[] Listener { get; set; }
        XstNormalizer[] Normalizer { get; set; }
        string qualification { get; set; }
        XstTransformer[] Transformer { get; set; }
        XstCodec Clone();
        string CreateHashCode();
        XstCodec MergeDriver(XstCodec secondary);
        void PostConstruct(XstCodecSeries parent);
        string SerializeObject(XstCodec codec);
        XstCommandChannelProtocol GetDefaultConnectionProtocol();
    }

    public delegate void InputHandler(string input);

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://schemas.example/CodecDriver")]
    public enum XstCommandChannelProtocol
    {
        ssh,
        telnet,
        http,
        https,
        snmp,
        httprest
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://schemas.example/CodecDriver")]
    [GeneratedCode("xsd", "4.6.1055.0")]
    public enum XstConnectionProtocol
    {
        ssh,
        telnet,
        http,
        https,
        snmp,
        httprest
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://schemas.example/CodecDriver")]
    public enum XstResponseType
    {
        xml,
        text
    }
}
