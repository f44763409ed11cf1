/*
 * Loads UI Toolkit visual trees and style sheets, textures and prefabs by file name.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace GARTATRO.Tools
{
    public interface IResourceProvider
    {
        VisualTreeAsset LoadVisualTree(string p_filename);
        StyleSheet LoadStylesheet(string p_filename);
        Texture2D LoadTexture(string p_filename);
        GameObject LoadPrefab(string p_filename);
    }
}
