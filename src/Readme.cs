using System;
using UnityEngine;

/// <summary>
/// Stores information about the asset.
/// </summary>
public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    /// <summary>
    /// Serialized into the asset, so its value persists with the asset.
    /// </summary>
    public bool loadedLayout;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
