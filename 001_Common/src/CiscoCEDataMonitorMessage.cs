/*
 * Collects call quality statistics from a video endpoint's web interface and returns an array
 * holding either one Call or nothing. Execute signs in with a form post, loads the web page to
 * scrape a CSRF token, then posts a batch status request with that token. It deserializes the JSON
 * reply into the CallQualityData tree of classes below. From the first media channel it fills six
 * Channel objects: incoming and outgoing audio, main video and presentation. Bitrate, jitter, loss
 * and packet counts come from the CallDiagnostics entry whose call id and channel id match. After
 * the Call is added, Execute signs out. An exception thrown before that point leaves the result
 * empty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Sellano.Codec.D3;

using Sellano.Common;

namespace Sellano.Codec
{
    public class CiscoCEDataMonitorMessage
    {           
        private XstMessage _message = null;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public CiscoCEDataMonitorMessage(XstMessage message)
        {
            _message = message;
        }
        /// <summary>
        /// Signs in to the endpoint and collects call quality statistics.
        /// </summary>
        public object Execute(Context ctx, bool bHandleException = true)
        {
            List<object> ret = new List<object>();

            // Credentials come from the context's local variables as strings and are set on the
            // HTTP client used for every request below.
            string username = (string)ctx.LocalVariables["username"];
            string password = (string)ctx.LocalVariables["password"];
            string destination = ctx.Args[1].ToString();            
            // Base address of the endpoint. Each request path is appended to it.
            string destAddress = _message.send;

            HttpInterface http = new HttpInterface();
            http.Username = username;
            http.Password = password;
            http.Timeout = _message.timeout;

            string sResponse = "";

            try
            {
                //signin
                var url = string.Format("{0}/web/signin/open", destAddress);
                http.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                // Headers are passed as "Name:Value" strings. No CSRF token exists before sign-in,
                // so the token header carries null here.
                var headers = new string[] { "X-Requested-With:XMLHttpRequest",
                                              "X-CSRFToken:null",
                                              "Accept-Encoding:gzip, deflate",
                "Accept-Language:en-US,en;q=0.8" };
                var requestString = "username=admin&password=<password>";

                // The sign-in response is not inspected. It is overwritten by the next request.
                sResponse = http.Post(url, requestString, headers);

                //get token
                url = string.Format("{0}/web", destAddress);

                sResponse = http.Get(url);

                var sCsrf = "";
                // Captures the word characters that follow csrfToken":" in the page. For example,
                // text containing csrfToken":"a1b2_c3" yields a1b2_c3. The match stops at the
                // first character that is not a letter, digit or underscore.
                string sMatchPattern = @"csrfToken\"":\""(\w+)";

                Match m = Regex.Match(sResponse, sMatchPattern, RegexOptions.IgnoreCase);
                // Without a match the token stays empty and the batch request is still sent, with
                // an empty X-CSRFToken header.
                if (m.Success)
                {
                    sCsrf = m.Groups[1].Value;
                }
                else {
                    logger.Error("Error during login and getting token value");
                }

                var s = string.Format("X-CSRFToken:{0}", sCsrf);

                // Replaces the sign-in headers, so only the token header goes with the batch
                // request.
                headers = new string[] { s };
                // Maps result names to status paths. Only the MediaChannels and CallDiagnostics
                // results bind to CallQualityData; Json.NET ignores the other keys by default.
                requestString = "{\"Call\":\"Status/Call\",\"Presentation\":\"Status/Conference/Presentation\",\"ConferenceCall\":\"Status/Conference/Call\",\"ExpConferenceCall\":\"Status/Experimental/Conference/Call\",\"CallDiagnostics\":\"Status/CallDiagnostics\",\"MediaChannels\":\"Status/MediaChannels/Call\"}";
                url = string.Format("{0}/web/api/batch", destAddress);

                http.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";

                sResponse = http.Post(url, requestString, headers);

                CallQualityData callQualityData = JsonConvert.DeserializeObject<CallQualityData>(sResponse);

                // All six channels are created up front, so a stream that is missing from the
                // reply leaves that channel with default values instead of null.
                var call = new Call();
                call.RxAudio = new Channel();
                call.RxPresentation = new Channel();
                call.RxVideo = new Channel();

                call.TxAudio = new Channel();
                call.TxPresentation = new Channel();
                call.TxVideo = new Channel();

                // No media channels means there is nothing to report, and an empty array is
                // returned.
                if (callQualityData != null && callQualityData.MediaChannels != null && callQualityData.MediaChannels.Count > 0 )
                {
                    // Only the first media channel is used. Its id serves as the call id that
                    // selects the matching CallDiagnostics entry.
                    var dataCallId = callQualityData.MediaChannels.FirstOrDefault().id;
                    call.id = dataCallId;

                    //Rx Audio
                    var rxAudio = callQualityData.MediaChannels.FirstOrDefault().IncomingAudioChannel.FirstOrDefault().Audio;
                    // For audio only the codec is recorded, taken from the first incoming audio
                    // channel. Audio diagnostics are not read.
                    if (rxAudio != null) call.RxAudio.Codec = rxAudio.Protocol.Value;

                    //Rx Video (Main) 
                    var rxVideoMain = callQualityData.MediaChannels.FirstOrDefault().IncomingVideoChannel.FirstOrDefault(ch => ch.ChannelRole.Value != "Presentation").Video;
                    // The main video is the first incoming video channel whose role is anything
                    // other than "Presentation".
                    if (rxVideoMain != null)
                    {
                        call.RxVideo.ResolutionX = rxVideoMain.ResolutionX.Value;
                        call.RxVideo.ResolutionY = rxVideoMain.ResolutionY.Value;                        
                        call.RxVideo.FrameRate = rxVideoMain.FrameRate.Value;
                        call.RxVideo.Codec = rxVideoMain.Protocol.Value;                      
                    }
                    // The same channel is looked up again for its id, which is used to find its
                    // diagnostics.
                    var rxVideoMainId = callQualityData.MediaChannels.FirstOrDefault().IncomingVideoChannel.FirstOrDefault(ch => ch.ChannelRole.Value != "Presentation").id;
                    // Walks from the diagnostics entry with the call's id, to the incoming video
                    // channel with the same id, to its first Netstat record.
                    var rxVideoMainDiag = callQualityData.CallDiagnostics.FirstOrDefault(cd => cd.id == dataCallId).Channels.IncomingVideoChannel.FirstOrDefault(ch => ch.id == rxVideoMainId).Netstat.FirstOrDefault();
                    if (rxVideoMainDiag != null)
                    {
                        // The Netstat fields map onto Channel fields: Loss becomes PacketsLost and
                        // Packets becomes PacketsSent.
                        call.RxVideo.BitRate = rxVideoMainDiag.ChannelRate.Value;
                        call.RxVideo.Jitter = rxVideoMainDiag.Jitter.Value;
                        call.RxVideo.PacketsLost = rxVideoMainDiag.Loss.Value;
                        call.RxVideo.PacketsSent = rxVideoMainDiag.Packets.Value;
                    }

                    //Rx Video (Presentation)
                    var rxVideoPresentation = callQualityData.MediaChannels.FirstOrDefault().IncomingVideoChannel.FirstOrDefault(ch => ch.ChannelRole.Value == "Presentation")?.Video;
                    // A presentation stream is optional. With no "Presentation" channel, ?. yields
                    // null and these fields keep their defaults.
                    if (rxVideoPresentation != null)
                    {
                        call.RxPresentation.ResolutionX = rxVideoPresentation.ResolutionX.Value;
                        call.RxPresentation.ResolutionY = rxVideoPresentation.ResolutionY.Value;                        
                        call.RxPresentation.FrameRate = rxVideoPresentation.FrameRate.Value;
                        call.RxPresentation.Codec = rxVideoPresentation.Protocol.Value;                       
                    }
                    var rxVideoPresentationId = callQualityData.MediaChannels.FirstOrDefault().IncomingVideoChannel.FirstOrDefault(ch => ch.ChannelRole.Value == "Presentation")?.id;
                    // With no presentation channel the id is null, so only a diagnostics channel
                    // without an id could match. On a miss, ?. turns the result into null.
                    var rxVideoPresentationDiag = callQualityData.CallDiagnostics.FirstOrDefault(cd => cd.id == dataCallId).Channels.IncomingVideoChannel.FirstOrDefault(ch => ch.id == rxVideoPresentationId)?.Netstat.FirstOrDefault();
                    if (rxVideoPresentationDiag != null)
                    {
                        call.RxPresentation.BitRate = rxVideoPresentationDiag.ChannelRate.Value;
                        call.RxPresentation.Jitter = rxVideoPresentationDiag.Jitter.Value;
                        call.RxPresentation.PacketsLost = rxVideoPresentationDiag.Loss.Value;
                        call.RxPresentation.PacketsSent = rxVideoPresentationDiag.Packets.Value;
                    }

                    //Tx Audio
                    var txAudio = callQualityData.MediaChannels.FirstOrDefault().OutgoingAudioChannel.FirstOrDefault().Audio;
                    // Outgoing audio mirrors incoming audio: only the codec, from the first
                    // outgoing audio channel.
                    if (txAudio != null) call.TxAudio.Codec = txAudio.Protocol.Value;

                    //Tx Video (Main)
                    var txVideoMain = callQualityData.MediaChannels.FirstOrDefault().OutgoingVideoChannel.FirstOrDefault(ch => ch.ChannelRole.Value != "Presentation").Video;
                    // Outgoing main video is the first outgoing channel whose role is not
                    // "Presentation", the same rule used for incoming video.
                    if (txVideoMain != null)
                    {
                        call.TxVideo.ResolutionX = txVideoMain.ResolutionX.Value;
                        call.TxVideo.ResolutionY = txVideoMain.ResolutionY.Value;                       
                        call.TxVideo.FrameRate = txVideoMain.FrameRate.Value;
                        call.TxVideo.Codec = txVideoMain.Protocol.Value;
                    }
                    
                    var txVideoMainId = callQualityData.MediaChannels.FirstOrDefault().OutgoingVideoChannel.FirstOrDefault(ch => ch.ChannelRole.Value != "Presentation").id;
                    // Outgoing diagnostics are found the same way: call id, then outgoing channel
                    // id, then the first Netstat record.
                    var txVideoMainDiag = callQualityData.CallDiagnostics.FirstOrDefault(cd => cd.id == dataCallId).Channels.OutgoingVideoChannel.FirstOrDefault(ch => ch.id == txVideoMainId).Netstat.FirstOrDefault();
                    if (txVideoMainDiag != null)
                    {
                        call.TxVideo.BitRate = txVideoMainDiag.ChannelRate.Value;
                        call.TxVideo.Jitter = txVideoMainDiag.Jitter.Value;
                        call.TxVideo.PacketsLost = txVideoMainDiag.Loss.Value;
                        call.TxVideo.PacketsSent = txVideoMainDiag.Packets.Value;
                    }
                    
                    //Tx Video (Presentation)
                    var txVideoPresentation = callQualityData.MediaChannels.FirstOrDefault().OutgoingVideoChannel.FirstOrDefault(ch => ch.ChannelRole.Value == "Presentation")?.Video;
                    // The outgoing presentation stream is also optional and is handled the same
                    // way as the incoming one.
                    if (txVideoPresentation != null)
                    {
                        call.TxPresentation.ResolutionX = txVideoPresentation.ResolutionX.Value;
                        call.TxPresentation.ResolutionY = txVideoPresentation.ResolutionY.Value;                        
                        call.TxPresentation.FrameRate = txVideoPresentation.FrameRate.Value;
                        call.TxPresentation.Codec = txVideoPresentation.Protocol.Value;
                    }
                    
                    var txVideoPresentationId = callQualityData.MediaChannels.FirstOrDefault().OutgoingVideoChannel.FirstOrDefault(ch => ch.ChannelRole.Value == "Presentation")?.id;
                    // The null-conditional operators make a missing outgoing presentation channel
                    // or diagnostics entry leave the Tx presentation statistics at their defaults.
                    var txVideoPresentationDiag = callQualityData.CallDiagnostics.FirstOrDefault(cd => cd.id == dataCallId).Channels.OutgoingVideoChannel.FirstOrDefault(ch => ch.id == txVideoPresentationId)?.Netstat.FirstOrDefault();
                    if (txVideoPresentationDiag != null)
                    {
                        call.TxPresentation.BitRate = txVideoPresentationDiag.ChannelRate.Value;
                        call.TxPresentation.Jitter = txVideoPresentationDiag.Jitter.Value;
                        call.TxPresentation.PacketsLost = txVideoPresentationDiag.Loss.Value;
                        call.TxPresentation.PacketsSent = txVideoPresentationDiag.Packets.Value;
                    } 
                }
                else
                {
                    return ret.ToArray();
                }
               
                // The Call is added only after every field has been mapped, so an exception during
                // mapping returns an empty array.
                ret.Add(call);

                url = string.Format("{0}/web/signin/signout", destAddress);
                // The sign-out response is discarded. Because the Call is already in the result, a
                // failure here still returns it.
                http.Get(url);
            }
            catch (Exception e)
            {                
                // An exception whose message starts with "Response code SeeOther" is treated as
                // the sign-out redirect and logged at debug level. Every other exception is logged
                // as an error.
                if (e.Message.StartsWith("Response code SeeOther"))
                {
                    logger.Debug("Sign out SX endpoint.");
                }
                else
                {
                    logger.Error(e, e.Message);
                }
            }

            return ret.ToArray();

        }
    }

    /// <summary>
    /// Plain classes that mirror the shape of the batch JSON reply. Json.NET binds its keys to
    /// these property names.
    /// </summary>
    [Serializable()]
    public class CallQualityData
{
    public List<MediaChannel> MediaChannels { get; set; }
    public List<CallDiagnostic> CallDiagnostics { get; set; }
}
    [Serializable()]
    public class MediaChannel
    {
        public string id { get; set; }
        public List<VideoChannel> OutgoingVideoChannel { get; set; }
        public List<AudioChannel> OutgoingAudioChannel { get; set; }
        public List<VideoChannel> IncomingVideoChannel { get; set; }
        public List<AudioChannel> IncomingAudioChannel { get; set; }

    }

    [Serializable()]
    public class VideoChannel
    {
        public string id { get; set; }
        public Video Video { get; set; }
        /// <summary>
        /// Compared against "Presentation" to tell shared-content streams apart from the main
        /// video.
        /// </summary>
        public ValueObject ChannelRole { get; set; }
    }

    [Serializable()]
    public class AudioChannel
    {
        public string id { get; set; }
        public Audio Audio { get; set; }
    }

    [Serializable()]
    public class Audio
    {
        public ValueObject Protocol { get; set; }

    }

    [Serializable()]
    public class Video
    {
        public ValueObject FrameRate { get; set; }
        public ValueObject Protocol { get; set; }
        public ValueObject ResolutionX { get; set; }
        public ValueObject ResolutionY { get; set; }
    }

    [Serializable()]
    public class CallDiagnostic
    {
        public string id { get; set; }
        public Channels Channels { get; set; }
    }

    [Serializable()]
    public class Channels
    {
        public List<ChannelDiag> IncomingVideoChannel { get; set; }
        public List<ChannelDiag> OutgoingAudioChannel { get; set; }
        public List<ChannelDiag> OutgoingVideoChannel { get; set; }
        public List<ChannelDiag> IncomingAudioChannel { get; set; }
    }
    [Serializable()]
    public class ChannelDiag
    {
        public string id { get; set; }
        /// <summary>
        /// Only the first Netstat record of each channel is read.
        /// </summary>
        public List<Netstat> Netstat { get; set; }
    }

    [Serializable()]
    public class Netstat
    {
        public string id { get; set; }
        public ValueIntObject Jitter { get; set; }
        public ValueIntObject ChannelRate { get; set; }
        public ValueIntObject Packets { get; set; }
        public ValueIntObject Loss { get; set; }
    }
  
    [Serializable()]
    public class ValueObject
    {
        public string Value { get; set; }
    }

    [Serializable()]
    public class ValueIntObject
    {
        public int Value { get; set; }
    }   
}
