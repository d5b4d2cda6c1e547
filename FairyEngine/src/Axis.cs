using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    /// <summary>
    /// List of the three axis.
    /// </summary>
    public enum Axis : int
    {
        /// <summary>
        /// X axis.
        /// </summary>
        X = 0,
        /// <summary>
        /// Y axis.
        /// </summary>
        Y = 1,
        /// <summary>
        /// Z axis.
        /// </summary>
        Z = 2,
    }
}
