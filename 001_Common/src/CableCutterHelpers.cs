using System;
using Newtonsoft.Json;

namespace Sellano.Codec
{

    /// <summary>
    /// Delegate to hold input handler methods for inputs coming from the Cable Cutter
    /// </summary>
    /// <param name="input">The string input to handle</param>
    public delegate void InputHandler(string input);
}
