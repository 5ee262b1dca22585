using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
//original file path, file path of compressed file

/// <summary>
/// A holder with all the original textures in the project along with their walhalla/compressed counterparts.
/// </summary>
public class CompressedTextures : ScriptableObject
{
    /// <summary>
    /// The names of the original textures in the project.
    /// </summary>
    public string[] originalNames;
    public string[] compressedPaths;

    /// <summary>
    /// Filled only through Add; Save copies it into the serialized arrays and fails if nothing was
    /// added.
    /// </summary>
    private Dictionary<string, string> data;

    /// <summary>
    /// Call this when all textures are determined.
    /// </summary>
    public void Save()
    {
        originalNames = new string[data.Keys.Count];
        compressedPaths = new string[originalNames.Length];

        int i = 0;
        foreach (string key in data.Keys)
        {
            originalNames[i] = key;
            compressedPaths[i] = data[key];
            i++;
        }
    }
    
    public void Add(string original, string compressed)
    {
        if (data == null)
        {
            data = new Dictionary<string, string>();
        }

        if (data.ContainsKey(original))
        {
            data[original] = compressed;
        }
        else
        {
            data.Add(original, compressed);
        }
    }

    private static CompressedTextures instance;

    /// <summary>
    /// Linear search over the asset that is loaded once; returns null for unknown names.
    /// </summary>
    public static Texture2D Get(string original)
    {
        if (instance == null)
        {
            instance = Resources.Load("compressedTextures") as CompressedTextures;
        }

        for (int i = 0; i < instance.originalNames.Length; i++)
        {
            if (instance.originalNames[i] == original)
            {
                return Resources.Load(instance.compressedPaths[i]) as Texture2D;
            }
        }

        return null;
    }
}
