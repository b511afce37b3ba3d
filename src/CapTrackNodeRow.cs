using System.Collections.Generic;
using System;

/// <summary>
/// class CapTrackNodeRow
/// </summary>
[Serializable]
public class CapTrackNodeRow
{
    /// <summary>
    /// nodes
    /// </summary>
    public List<CapTrackNode> nodes = new List<CapTrackNode>();
}
