using System;
using UnityEngine;

/// <summary>
/// Plain data asset. Section is Serializable so its array is saved with the asset and shown in the
/// inspector.
/// </summary>
public class Readme : ScriptableObject
{
    public Texture2D icon;          // Can be used to give the Readme an icon in the inspector.
    public string title;            // The title of the Readme shown in the inspector.
    public Section[] sections;      // The various sections of the Readme.
    public bool loadedLayout;       // Can be used to test if the custom inspector layout has been loaded.

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
