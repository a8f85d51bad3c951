/*
 * Lists a D3 codec's camera presets by running PresetList on the default-protocol channel of the
 * D3CodecDriver in Parent, keeping only presets that have a name.
 */
using NLog;
using System;
using System.Collections.Generic;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    class D3CodecPresetInterface : ICodecPresetInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public List<Preset> QueryPresets()
        {
            logger.Trace("{0} started.", LogHelper.LogMethod());
            List<Preset> presets = new List<Preset>();
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            ID3CommandChannel chnl = ((D3CodecDriver)Parent).commandChannel[protocol];

            Object xobj = chnl.ExecCommand("PresetList");
            // A null result yields an empty list rather than null. Each element of an array result
            // is cast to Preset, and those with a null or empty Name are dropped.
            if (xobj == null) { return presets; }
            
            Object[] ret = (Object[])xobj;
            foreach (Preset p in ret)
            {
                if (!String.IsNullOrEmpty(p.Name))
                {
                    presets.Add(p);
                }
            }
            return presets;
        }
        public ICodecDriver Parent
        {
            get;
            set;
        }
    }
}
