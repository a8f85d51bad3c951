/*
 * Keeps a local mirror of one codec layout as a fixed row of frame slots. A frame's slot index is
 * sent to the codec as its layer, and FrameID -1 marks an empty slot. The constructor creates the
 * layout on the codec. AddFrame, UpdateFrame, RefreshFrame, Refresh, RemoveFrame and
 * CompactFrameList then change or resend slots and forward each change through
 * ICodecLayoutInterface. New and updated frames go into the top slot after CompactFrameList slides
 * frames down into gaps, so the frame placed last sits on the highest layer. The Assign methods
 * bind the layout using the output and call ids kept from construction.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Sellano.Codec
{
    /// <summary>
    /// FrameID stays -1 until LayoutInfo stores the id returned by the codec's AddFrame. LayoutInfo
    /// reads -1 as an empty slot.
    /// </summary>
    public class LayoutFrameInfo 
    {
        public string Title;
        public int PositionX;
        public int PositionY;
        public int Width;
        public int Height;
        public int Layer;
        public string VideoSourceType;
        public int VideoSourceId;
        public int InputNumber;
        public int FrameID;
        public Boolean bMaximized;

        public LayoutFrameInfo() 
        { 
            Title = "";
            FrameID = -1;
            bMaximized = false;
            VideoSourceType = "";
        }

        public LayoutFrameInfo(LayoutFrameInfo copyframe)
        {
            // String.Copy throws on null, so Title and VideoSourceType must be non-null in the
            // source frame. The parameterless constructor sets both to empty strings.
            Title = String.Copy(copyframe.Title);
            PositionX = copyframe.PositionX;
            PositionY = copyframe.PositionY;
            Width = copyframe.Width;
            Height = copyframe.Height;
            Layer = copyframe.Layer;
            VideoSourceType = String.Copy(copyframe.VideoSourceType);
            VideoSourceId = copyframe.VideoSourceId;
            InputNumber = copyframe.InputNumber;
            FrameID = copyframe.FrameID;
            bMaximized = copyframe.bMaximized;
        }
    }

    public class LayoutInfo
    {
        static private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds MaxNumFrames + 1 slots, indexed 0..MaxNumFrames. Every empty slot refers to the
        /// same EmptyFrame instance. AddFrame and UpdateFrame fill only the top slot, and
        /// compaction moves frames no lower than slot 1, so slot 0 is never filled.
        /// </summary>
        public ArrayList FrameInfo;

        private int __layoutID;
        public int LayoutID 
        {
            get { return __layoutID; }
            set { __layoutID = value; } 
        }
        
        private int OutputID = -1;
        private int CallID = -1;

        private ICodecLayoutInterface codecLayout;

        private LayoutFrameInfo EmptyFrame;
        
        /// <summary>
        /// This is the frame capacity. With 3, frames live in slots 1..3 and a fourth AddFrame
        /// returns -1.
        /// </summary>
        private int MaxNumFrames;

        public LayoutInfo(ICodecLayoutInterface inCodecLayout, int inOutputID, int inCallID, int inMaxNumFrames) 
        {
            MaxNumFrames = inMaxNumFrames;
            // codecLayout must be set before AddLayout runs, because AddLayout calls through it to
            // create the codec layout whose id becomes LayoutID.
            codecLayout = inCodecLayout;
            LayoutID = AddLayout();
            OutputID = inOutputID;
            CallID = inCallID;

            logger.Trace("LayoutInfo() - LayoutID: {0}", LayoutID);

            EmptyFrame = new LayoutFrameInfo();
            FrameInfo = new ArrayList(MaxNumFrames + 1);
            for(int i = 0; i < MaxNumFrames + 1; i++)
                FrameInfo.Add(EmptyFrame);
        }

        /// <summary>
        /// Shares codecLayout and LayoutID with the source, so no new codec layout is created and
        /// both objects address the same one.
        /// </summary>
        public LayoutInfo(LayoutInfo srclayout) 
        {
            MaxNumFrames = srclayout.MaxNumFrames;
            codecLayout = srclayout.codecLayout;

            LayoutID = srclayout.LayoutID;
            OutputID = srclayout.OutputID;
            CallID = srclayout.CallID;

            EmptyFrame = new LayoutFrameInfo();
            FrameInfo = new ArrayList(MaxNumFrames + 1);
            for (int i = 0; i < MaxNumFrames + 1; i++)
            {
                // a copy of each of the source's frames; its empty slots stay empty
                var srcframe = (LayoutFrameInfo)srclayout.FrameInfo[i];
                FrameInfo.Add(srcframe.FrameID == -1 ? EmptyFrame : new LayoutFrameInfo(srcframe));
            }
        }

        public int AddFrame(string Title, Rectangle r, int SourceID, string VideoSourceType, bool bMaximized)
        {
            LayoutFrameInfo frame = new LayoutFrameInfo();
            frame.bMaximized = bMaximized;
            // A maximized frame ignores r and spans 0..10000 on both axes.
            if (frame.bMaximized)
            {
                frame.PositionX = 0;
                frame.PositionY = 0;
                frame.Width = 10000;
                frame.Height = 10000;
            }
            else
            {
                frame.PositionX = r.X;
                frame.PositionY = r.Y;
                frame.Width = r.Width;
                frame.Height = r.Height;
            }

            frame.VideoSourceId = SourceID;
            frame.VideoSourceType = VideoSourceType;
            frame.Title = Title;

            logger.Trace(string.Format("AddFrame - X:{0}, Y:{1}, VideoSourceId:{2}, VideoSourceType:{3}", frame.PositionX, frame.PositionY, frame.VideoSourceId, VideoSourceType));

            // first compact the list
            CompactFrameList();
            // After compaction the top slot is free whenever fewer than MaxNumFrames frames are
            // held. If it is still occupied, -1 is returned and no frame is sent.
            int index = MaxNumFrames;
            if (((LayoutFrameInfo)FrameInfo[index]).FrameID != -1)
            {
                logger.Trace(string.Format("AddFrame: error, all frame slots are occupied."));
                return -1;
            }
            // The slot index goes to the codec as the layer id. A -1 reply leaves the slot empty,
            // though the moves made by compaction have already been sent.
            int frameId =  codecLayout.AddFrame(LayoutID.ToString(), index.ToString(), frame);
            if (frameId == -1)
            {
                logger.Trace(string.Format("AddFrame: error, no frame ID was found ."));
                return -1;
            }
            frame.FrameID = frameId;
            FrameInfo[index] = frame;

            return frameId;

        }

        /// <summary>
        /// change setting for a frame
        /// </summary>
        public void UpdateFrame(int FrameID, Rectangle r, string VideoSourceType)
        {
            // Moves the frame to the top layer. With MaxNumFrames 3 and slots 1..3 holding A, B,
            // C, updating A empties slot 1. Compaction then moves B to 1 and C to 2, and A lands
            // in slot 3 with the new rectangle.
            LayoutFrameInfo exframe = null;

            //search the frame
            for (int framenum = 0; framenum < FrameInfo.Count; framenum++)
            {
                LayoutFrameInfo lframe = (LayoutFrameInfo)FrameInfo[framenum];
                if (lframe.FrameID == FrameID)
                {
                    exframe = (LayoutFrameInfo)FrameInfo[framenum];
                    // Emptying the slot before compacting lets the gap travel up to the top slot,
                    // which the frame then takes.
                    FrameInfo[framenum] = EmptyFrame;
                    break;
                }
            }
            if (exframe == null)
            {
                return;
            }

            //re-compact the list
            CompactFrameList();
            
            FrameInfo[MaxNumFrames] = exframe;
            LayoutFrameInfo lastframe = (LayoutFrameInfo) FrameInfo[MaxNumFrames];

            lastframe.PositionX = r.X; 
            lastframe.PositionY = r.Y; 
            lastframe.Width = r.Width; 
            lastframe.Height = r.Height;

            logger.Trace(string.Format("UpdateFrame:{0}, X:{1}, Y:{2}, W:{3}, H{4}, VideoSourceId:{5}", lastframe.FrameID, lastframe.PositionX, lastframe.PositionY, lastframe.Width, lastframe.Height, lastframe.VideoSourceId));

            // The codec receives the frame with the top slot index as its layer.
            codecLayout.UpdateFrame(LayoutID.ToString(), MaxNumFrames.ToString(), lastframe);
        }

        /// <summary>
        /// change setting for a frame
        /// </summary>
        public void RefreshFrame(int FrameID, Rectangle r, string VideoSourceType)
        {
            // Unlike UpdateFrame, keeps the frame in its slot and resends it with that slot index
            // as its layer, so the stacking order does not change.
            LayoutFrameInfo exframe = null;


            //search the frame
            for (int framenum = 0; framenum < FrameInfo.Count; framenum++)
            {
                LayoutFrameInfo lframe = (LayoutFrameInfo)FrameInfo[framenum];
                if (lframe.FrameID == FrameID)
                {
                    exframe = (LayoutFrameInfo)FrameInfo[framenum];
                    exframe.PositionX = r.X;
                    exframe.PositionY = r.Y;
                    exframe.Width = r.Width;
                    exframe.Height = r.Height;
                    logger.Trace(string.Format("RefreshFrame:{0}, X:{1}, Y:{2}, W:{3}, H{4}, VideoSourceId:{5}", exframe.FrameID, exframe.PositionX, exframe.PositionY, exframe.Width, exframe.Height, exframe.VideoSourceId));
                    codecLayout.UpdateFrame(LayoutID.ToString(), framenum.ToString(), exframe);
                    return;
                }

            }
        }

        /// <summary>
        /// Resends each occupied slot with its current index. Nothing changes locally.
        /// </summary>
        public void Refresh()
        {
            LayoutFrameInfo lframe = null;

            for (int framenum = 0; framenum < FrameInfo.Count; framenum++)
            {
                lframe = (LayoutFrameInfo)FrameInfo[framenum];
                if (lframe.FrameID != -1)
                {
                    logger.Trace(string.Format("Refresh:{0}, X:{1}, Y:{2}, W:{3}, H{4}, VideoSourceId:{5}", lframe.FrameID, lframe.PositionX, lframe.PositionY, lframe.Width, lframe.Height, lframe.VideoSourceId));
                    codecLayout.UpdateFrame(LayoutID.ToString(), framenum.ToString(), lframe);
                }
            }
        }

        /// <summary>
        /// The argument is matched against FrameID, not against a slot index. The slot is emptied
        /// without compaction, and the gap closes at the next AddFrame or UpdateFrame.
        /// </summary>
        public void RemoveFrame(int FrameIndex) 
        {
            //search the frame
            for(int i=0; i < FrameInfo.Count; i++)
            {
                LayoutFrameInfo lframe = (LayoutFrameInfo)FrameInfo[i];
                if (lframe.FrameID == FrameIndex)
                {
                    FrameInfo[i]=EmptyFrame; 
                    // The codec is given the frame id, not the slot index.
                    codecLayout.RemoveFrame(LayoutID.ToString(), lframe.FrameID.ToString());
                    return;
                }
            }
             
            return;//just ignore, if one doesn't exist on layout, no need to update layout
        }
        /// <summary>
        /// Makes one upward pass, moving a frame down a single slot into an empty one below it.
        /// With slots 1..3 holding empty, empty, A, the pass moves A to slot 2 and leaves slot 3
        /// free.
        /// </summary>
        public void CompactFrameList()
        {
            for (int framenum = 1; framenum <= MaxNumFrames - 1; framenum++)
            {
                LayoutFrameInfo lframe = (LayoutFrameInfo)FrameInfo[framenum];

                LayoutFrameInfo nextframe = (LayoutFrameInfo)FrameInfo[framenum + 1];
                if (lframe.FrameID == -1 && nextframe.FrameID != -1)
                {
                    FrameInfo[framenum] = FrameInfo[framenum + 1];
                    FrameInfo[framenum + 1] = EmptyFrame;

                    LayoutFrameInfo lastframe = (LayoutFrameInfo)FrameInfo[framenum];
                    // Each moved frame is resent with its new, lower slot as its layer.
                    codecLayout.UpdateFrame(LayoutID.ToString(), framenum.ToString(), lastframe);

                }
            }
        }

        /// <summary>
        /// Only the local mirror forgets its frames. Nothing is sent to the codec.
        /// </summary>
        public void Clear()
        {
            // every slot stays, emptied
            for (int i = 0; i < FrameInfo.Count; i++)
                FrameInfo[i] = EmptyFrame;
        }

        /// <summary>
        /// Returns the first slot whose FrameID matches, or null if none does.
        /// </summary>
        public LayoutFrameInfo GetFrame(int FrameID)
        {
            foreach (LayoutFrameInfo fi in FrameInfo)
            {
                if (fi.FrameID == FrameID)
                    return fi;
            }
            return null;

        }

        /// <summary>
        /// Returns a new codec layout id without storing it. Only the constructor assigns the
        /// result to LayoutID.
        /// </summary>
        public int AddLayout() 
        {
            int id = codecLayout.AddLayout();
            logger.Trace("AddLayout() - Layout ID: {0}", id);
            return id;
        }

        public void AssignLayout() 
        {
            logger.Trace("LayoutInfo: AssignLayout(OutputID: {0}, LayoutID: {1}, CallID: {2})", OutputID, LayoutID, CallID);
            codecLayout.AssignLayout(OutputID.ToString(), LayoutID.ToString(), CallID.ToString());
        }

        public void AssignLayoutPresentation()
        {
            logger.Trace("LayoutInfo: AssignLayoutPresentation(LayoutID: {0})", LayoutID);
            codecLayout.AssignLayoutPresentation(LayoutID.ToString());
        }

        public void AssignLayoutCall()
        {
            logger.Trace("LayoutInfo: AssignLayoutCall (LayoutID: {0} CallId:{1})", LayoutID, CallID);
            codecLayout.AssignLayoutCall(LayoutID.ToString(), CallID.ToString());
        }

        /// <summary>
        /// The CallID parameter hides the field of the same name, so the given id is logged and
        /// sent rather than the one from construction. OutputID and LayoutID still come from the
        /// fields.
        /// </summary>
        public void UnassignLayout(int CallID)
        {
            logger.Trace("LayoutInfo: UnassignLayout(OutputID: {0}, CallID: {1})", OutputID, CallID);
            codecLayout.UnassignLayout(OutputID.ToString(), CallID.ToString(), LayoutID.ToString());
        }
    }
}
