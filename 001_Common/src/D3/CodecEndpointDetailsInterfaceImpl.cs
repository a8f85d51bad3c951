/*
 * Queries a D3 command channel for endpoint details. Each getter runs one named command and reads
 * the object-array reply, returning null when no reply arrives so callers can tell that apart from
 * false or zero.
 */
using System;

namespace Sellano.Codec.D3
{
    public class CodecEndpointDetailsInterfaceImpl :ICodecDetailsInterface
    {
        public ICodecDriver Parent { get; set; }

        public int? GetRoomAnalyticsPeopleCount(ID3CommandChannel commandChannel)
        {
            var res = (object[])commandChannel.ExecCommand("PeopleCount");
            return res != null && res.Length > 0 ? Convert.ToInt32(res[0])  : (int?)null ;
        }

        public bool? GetLocalPresentationState(ID3CommandChannel commandChannel)
        {
            var res = (object[])commandChannel.ExecCommand("LocalPresentationState");
            return res != null && res.Length > 0 ? Convert.ToBoolean(res[0]) : (bool?)null;
        }

        public bool? GetPeripheralsTouchPanelState( ID3CommandChannel commandChannel)
        {
            var res = (object[])commandChannel.ExecCommand("TouchPanelState");

            if (res != null)
            {
                var index = Array.IndexOf(res, "TouchPanel");
                // The state word comes just before the marker: {"x", "Connected", "TouchPanel"}
                // finds the marker at index 2 and yields true. A marker that is absent or sits
                // before index 2 yields false.
                if (index >= 2)
                    return ((string)(res[index - 1]) == "Connected");
                else
                    return false;
            }
            return null;         
        }       
    }

}
