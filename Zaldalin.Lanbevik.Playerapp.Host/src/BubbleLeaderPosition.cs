using System;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// Enum that determines position of the bubble's leader line. 
    /// </summary>
    public enum BubbleLeaderPosition
    {
        /// <summary>
        /// None means the bubble is drawn with no leader line.
        /// </summary>
        None,
        Left,
        Right,
        Top,
        Bottom
    }
}
