/*
 * Declares P/Invoke entry points into a native Assimp-based library so managed code can walk an
 * imported scene. A scene pointer yields meshes and material or animation counts, a mesh pointer
 * yields vertices, normals, tangents, colors, faces and morph targets, and a face yields vertex
 * indices. Each call takes and returns raw native pointers or counts; nothing here frees or owns
 * that memory. Two helpers turn a native ANSI name into a managed string.
 */
using System;
using System.Runtime.InteropServices;
using AOT;
using UnityEngine;

public static class FbxHandler2
{
    /// <summary>
    /// Resolved by name at runtime, so the native plugin with this base name must be present for
    /// any call to succeed.
    /// </summary>
    const string DllPath = "assimp-vc142-mt";


    /// <summary>
    /// Scene-level queries; every function here takes the native scene pointer as its first
    /// argument.
    /// </summary>
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern int aiScene_GetNumMeshes(IntPtr scene_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiScene_GetMesh(IntPtr scene_, int index);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiScene_GetMeshByName(IntPtr scene_, IntPtr name);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern bool aiScene_HasMaterials(IntPtr scene_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern int aiScene_GetNumMaterials(IntPtr scene_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern bool aiScene_HasMeshes(IntPtr scene_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern bool aiScene_HasAnimation(IntPtr scene_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern int aiScene_GetNumAnimations(IntPtr scene_);


    /// <summary>
    /// Mesh-level queries; vertex, normal, tangent, bitangent and color getters return native
    /// pointers indexed per vertex or per channel.
    /// </summary>
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern int aiMesh_VertexCount(IntPtr mesh_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiMesh_GetVertex(IntPtr mesh_, int i);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern int aiMesh_GetAnimMeshCount(IntPtr mesh_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiMesh_GetAnimMesh(IntPtr mesh_, int i);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern int aiMesh_GetMatrialIndex(IntPtr mesh_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern bool aiMesh_HasNormals(IntPtr mesh_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern bool aiMesh_HasTangentsAndBitangents(IntPtr mesh_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern bool aiMesh_HasTextureCoords(IntPtr mesh_, int index);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiMesh_GetNormal(IntPtr mesh_, int index);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiMesh_GetTangent(IntPtr mesh_, int index);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiMesh_GetBitangent(IntPtr mesh_, int index);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiMesh_GetVertexColor(IntPtr mesh_, int index);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern int aiMesh_GetNumFaces(IntPtr mesh_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiMesh_GetFace(IntPtr mesh_, int i);

    /// <summary>
    /// Face queries: walk indices 0 to the count minus one to build triangle lists.
    /// </summary>
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern int aiFace_GetNumIndices(IntPtr face_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern int aiFace_GetIndex(IntPtr face_, int i);


    /// <summary>
    /// Morph target queries on pointers obtained from aiMesh_GetAnimMesh.
    /// </summary>
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern int aiAnimMesh_GetVerticesCount(IntPtr eachbs_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiAnimMesh_GetVertex(IntPtr shape_, int i);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern IntPtr aiAnimMesh_GetName(IntPtr shape_);
    [DllImport(DllPath, CharSet = CharSet.Ansi)]
    public static extern float aiAnimMesh_GetWeight(IntPtr shape_);


    /// <summary>
    /// Copies a null-terminated ANSI string into a new managed string; a zero pointer gives null.
    /// </summary>
    public static string ReadStringFromPointer(IntPtr pointer)
    {
        return Marshal.PtrToStringAnsi(pointer);
    }

    /// <summary>
    /// Looks up a morph target's native name and converts it in one step.
    /// </summary>
    public static string _aiAnimMesh_GetName(IntPtr ptrMesh)
    {
        return ReadStringFromPointer(aiAnimMesh_GetName(ptrMesh));
    }

}
