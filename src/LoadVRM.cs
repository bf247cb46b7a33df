/*
 * Lets the user pick a model file through a native file dialog and builds it in the scene with the
 * UniGLTF and VRM importers. The button handler fills an OpenFileName request, reads the chosen
 * path, and passes model extensions on to LoadModel. LoadModel parses the bytes, loads them and
 * shows the meshes.
 */
using VRM;
using System.IO;
using UnityEngine;
using UniGLTF;
using System.Runtime.InteropServices;
using System;
public class LoadVRM : MonoBehaviour
{
    public void OnClick_Button_VRM()
    {
        OpenFileName ofn = new OpenFileName();
        ofn.structSize = Marshal.SizeOf(ofn);
        // The filter text pairs a label and a pattern, separated by a NUL character.
        ofn.filter = "vrm(*.vrm)\0*.vrm";
        // The 256-character buffer receives the chosen path, and maxFile tells the dialog its
        // size. fileTitle works the same way with 64 characters.
        ofn.file = new string(new char[256]);
        ofn.maxFile = ofn.file.Length;
        ofn.fileTitle = new string(new char[64]);
        ofn.maxFileTitle = ofn.fileTitle.Length;
        ofn.initialDir = FilePath.AssetsPath.Replace('/', '\\');//初始路径
        ofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
        string path = "";
        if (LocalDialog.ShowDialog(ofn, DialogType.Save))
        {
            path = ofn.file;
        }
        // A cancelled dialog leaves path empty, and nothing is loaded.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        var ext = Path.GetExtension(path).ToLower();
        switch (ext)
        {
            // .gltf passes here, but LoadModel handles only .vrm and .glb, so it ends in the
            // unknown-type warning. .bvh and other extensions do nothing.
            case ".gltf":
            case ".glb":
            case ".vrm":
                LoadModel(path);
                break;
            case ".bvh":
                break;

            default:
                break;
        }
    }

    private void LoadModel(string path)
    {
        if (!File.Exists(path))
        {
            return;
        }
        Debug.LogFormat("{0}", path);

        var extension = Path.GetExtension(path).ToLower();
        switch (extension)
        {
            case ".vrm":
                {
                    ImporterContext context = new VRMImporterContext();
                    var data = File.ReadAllBytes(path);
                    // Parsing must come before Load, which builds the scene objects from the
                    // parsed data. VRMImporterContext adds VRM handling on top of the plain glTF
                    // import used for .glb.
                    context.ParseGlb(data);
                    context.Load();
                    context.ShowMeshes();
                    context.EnableUpdateWhenOffscreen();
                    context.ShowMeshes();
                }
                break;
            case ".glb":
                {
                    ImporterContext context = new ImporterContext();
                    var data = File.ReadAllBytes(path);
                    context.ParseGlb(data);
                    context.Load();
                    context.ShowMeshes();
                    context.EnableUpdateWhenOffscreen();
                    context.ShowMeshes();
                }
                break;

            default:
                Debug.LogWarningFormat("unknown file type: {0}", path);
                break;
        }
    }
}
