/*
 * Tracks one camera's connection state and position on four axes, each held as a normalized value
 * and a raw value. Setting any normalized axis rebuilds Status as comma-separated text, and Merge
 * applies a partial update that leaves axes marked -1 untouched.
 */
namespace Sellano.Codec
{
    public class CameraStatusEntry 
    {
        public int CameraId;
        public string Status;
        public bool Connected;
        private int _Pan;
        private int _Tilt;
        private int _Zoom;
        private int _Focus;
        private int _rawPan;
        private int _rawTilt;
        private int _rawZoom;
        private int _rawFocus;

        /// <summary>
        /// -1 marks an axis as unknown; raw values are left at 0 and Status stays empty until an
        /// axis is set.
        /// </summary>
        public CameraStatusEntry()
        {
            CameraId = -1;
            Status = "";
            Connected = false;
            _Pan = -1;
            _Tilt = -1;
            _Zoom = -1;
            _Focus = -1;
        }

        /// <summary>
        /// Copies straight into the backing fields, so Status is taken from the source as it stands
        /// rather than rebuilt from the axes.
        /// </summary>
        public CameraStatusEntry(CameraStatusEntry srcEntry)
        {
            CameraId    = srcEntry.CameraId; 
            Status      = string.Copy(srcEntry.Status);
            Connected   = srcEntry.Connected;        
            _Pan        = srcEntry.Pan;
            _Tilt       = srcEntry.Tilt;
            _Zoom       = srcEntry.Zoom;
            _Focus      = srcEntry.Focus;
            _rawPan     = srcEntry.rawPan;
            _rawTilt    = srcEntry.rawTilt;
            _rawZoom    = srcEntry.rawZoom;
            _rawFocus   = srcEntry.rawFocus;
        }
        
        public int Pan
        {
            get { return _Pan; }
            // Every axis setter refreshes Status; with Pan set to 10 and the other axes unknown it
            // reads "10,-1,-1,-1".
            set
            {
                _Pan = value;
                Status = GeneratePosStatusString();
            }
        }

        public int Tilt
        {
            get { return _Tilt; }
            set
            {
                _Tilt = value;
                Status = GeneratePosStatusString();
            }
        }

        public int Zoom
        {
            get { return _Zoom; }
            set
            {
                _Zoom = value;
                Status = GeneratePosStatusString();
            }
        }

        public int Focus
        {
            get { return _Focus; }
            set
            {
                _Focus = value;
                Status = GeneratePosStatusString();
            }
        }

        public int rawPan
        {
            get { return _rawPan; }
            set { _rawPan = value; }
        }

        public int rawTilt
        {
            get { return _rawTilt; }
            set { _rawTilt = value; }
        }

        public int rawZoom
        {
            get { return _rawZoom; }
            set { _rawZoom = value; }
        }

        public int rawFocus
        {
            get { return _rawFocus; }
            set { _rawFocus = value; }
        }

        /// <summary>
        /// Only axes whose normalized value is not -1 are taken, and the raw value goes along
        /// whatever it holds; an update carrying just Zoom 5 changes Zoom, rawZoom and Status and
        /// keeps pan, tilt and focus.
        /// </summary>
        public void Merge(CameraStatusEntry updatedData)
        {
            if (updatedData.Pan != -1)
            {
                Pan = updatedData.Pan;
                rawPan = updatedData.rawPan;
            }
            if (updatedData.Tilt != -1)
            {
                Tilt = updatedData.Tilt;
                rawTilt = updatedData.rawTilt;
            }
            if (updatedData.Zoom != -1)
            {
                Zoom = updatedData.Zoom;
                rawZoom = updatedData.rawZoom;
            }
            if (updatedData.Focus != -1)
            {
                Focus = updatedData.Focus;
                rawFocus = updatedData.rawFocus;
            }
        }

        /// <summary>
        /// Requires exact type CameraStatusEntry, so subclass instances never match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(CameraStatusEntry)) return false;
            return Equals((CameraStatusEntry)obj);
        }

        /// <summary>
        /// Entries match by CameraId alone, so two positions of the same camera compare equal.
        /// </summary>
        public bool Equals(CameraStatusEntry other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.CameraId == CameraId;
        }

        private string GeneratePosStatusString()
        {
            return string.Format("{0},{1},{2},{3}", _Pan, _Tilt, _Zoom, _Focus);
        }

        /// <summary>
        /// Reports the raw axis values, not the normalized ones that Status shows.
        /// </summary>
        public string Print()
        {
            return string.Format("camera pos: {0},{1},{2},{3},{4}",
                CameraId, _rawPan, _rawTilt, _rawZoom, _rawFocus);
        }
    }
}
