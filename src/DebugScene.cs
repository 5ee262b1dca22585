/*
 * Draws a debug start screen that can load the Test scene, delete save files, set the screen
 * resolution on macOS players and toggle debugger flags. Once Start Game is pressed, load stays
 * true and the screen draws nothing more.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class DebugScene : MonoBehaviour
{
    private bool load = false;

    public int width = 1920;
    public int heigth = 1080;

    private string widthString;
    private string heightString;

    void Awake()
    {
        widthString = width.ToString();
        heightString = heigth.ToString();
    }

    void OnGUI()
    {
        if (load)
        {
            return;
        }

        GUILayout.Label("DEBUG SCREEN: START A GAME OR DELETE SAVES TO RESET.");

        if (GUILayout.Button("Start Game", GUILayout.Height(200)))
        {
            load = true;
            Application.LoadLevel("Test");
        }

        // Deletes each file directly in the save folder; subfolders and their contents stay.
        if (ThroneRoomData.Exists() && GUILayout.Button("Delete Saves", GUILayout.Height(200)))
        {
            DirectoryInfo folder = new DirectoryInfo(SaveGame.GetPath(false));

            List<FileInfo> files = new List<FileInfo>();
            files.AddRange(folder.GetFiles());

            foreach (FileInfo file in files)
            {
                file.Delete();
            }
        }

        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            widthString = GUILayout.TextField(widthString);
            // The typed text is parsed on every GUI pass, and text that fails to parse sets the
            // value to 0.
            int.TryParse(widthString, out width);

            heightString = GUILayout.TextField(heightString);
            int.TryParse(heightString, out heigth);

            if (GUILayout.Button("Set Resolution"))
            {
                Screen.SetResolution(width, heigth, true);
            }
        }

        EpicDebugger.instance.turbo = GUILayout.Toggle(EpicDebugger.instance.turbo, "Turbo Mode");
        EpicDebugger.instance.debugControls = GUILayout.Toggle(EpicDebugger.instance.debugControls, "Auto Player");
    }
}
