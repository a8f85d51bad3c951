/*
 * Pairs a preset number with its name. The parameterless constructor leaves Index at 0 and Name
 * null.
 */
using System;

namespace Sellano.Codec
{
    public class Preset
    {
        public int Index;
        public string Name;
        public Preset()
        {

        }
        public Preset(int index, string name)
        {
            this.Index = index;
            this.Name = name;
        }
    }
}
