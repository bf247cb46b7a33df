/*
 * Static helpers for textures, images and folders. Texture resizing comes in a CPU form that
 * resamples pixel arrays and in GPU forms that draw or blit into a new RenderTexture and read it
 * back with ReadPixels. The remaining helpers crop a square, make a readable copy, load and save
 * PNG data, copy folder trees and build sprites from base64 text. The GPU helpers switch the
 * active render target and set RenderTexture.active to null when done, except getUnreadTexture,
 * which puts the previous one back. All of them use the Unity API and so belong on the main
 * thread.
 */
using UnityEngine;
using System.IO;
using System;

public class LoadUtils
{
    //存放的函数集合
    /// <summary>
    /// 采样方法
    /// </summary>
    public enum ImageFilterMode
    {
        /// <summary>
        /// These values pick the branch in ResizeTexture. Any other value leaves every output pixel
        /// transparent black.
        /// </summary>
        Nearest = 0,
        Biliner = 1,
        Average = 2,
    }

    /// <summary>
    /// Resamples on the CPU, so pSource must be readable. The result is always a new RGBA32 texture
    /// without mipmaps.
    /// </summary>
    public static Texture2D ResizeTexture(Texture2D pSource, ImageFilterMode pFilterMode, int xWidth, int xHeight)
    {
        //*** Variables
        int i;

        //*** Get All the source pixels
        Color[] aSourceColor = pSource.GetPixels(0);
        Vector2 vSourceSize = new Vector2(pSource.width, pSource.height);

        //*** Make New
        Texture2D oNewTex = new Texture2D(xWidth, xHeight, TextureFormat.RGBA32, false);

        //*** Make destination array
        int xLength = xWidth * xHeight;
        Color[] aColor = new Color[xLength];

        // Source pixels per destination pixel on each axis, used only by Average as its sampling
        // window. Going from 512 to 128 gives 4.
        Vector2 vPixelSize = new Vector2(vSourceSize.x / xWidth, vSourceSize.y / xHeight);

        //*** Loop through destination pixels and process
        Vector2 vCenter = new Vector2();
        for (i = 0; i < xLength; i++)
        {
            //*** Figure out x&y 
            float xX = (float)i % xWidth;
            // Walks the output row by row. With xWidth 128, i = 300 gives x = 44 and y = 2.
            float xY = Mathf.Floor((float)i / xWidth);

            //*** Calculate Center 
            vCenter.x = (xX / (float)xWidth) * vSourceSize.x;
            // Maps the destination pixel to source coordinates. x = 44 with a 512-wide source and
            // a 128-wide target gives 176.
            vCenter.y = (xY / (float)xHeight) * vSourceSize.y;

            //*** Do Based on mode
            //*** Nearest neighbour
            if (pFilterMode == ImageFilterMode.Nearest)
            {
                //*** Nearest neighbour (testing)
                vCenter.x = Mathf.Min(Mathf.Round(vCenter.x), vSourceSize.x - 1);
                // Rounding can reach the source width, so both axes are clamped to the last column
                // and row before indexing.
                vCenter.y = Mathf.Min(Mathf.Round(vCenter.y), vSourceSize.y - 1);

                //*** Calculate source index
                int xSourceIndex = (int)((vCenter.y * vSourceSize.x) + vCenter.x);

                //*** Copy Pixel
                aColor[i] = aSourceColor[xSourceIndex];
            }
            //*** Bilinear
            else if (pFilterMode == ImageFilterMode.Biliner)
            {
                //*** Get Ratios
                float xRatioX = vCenter.x - Mathf.Floor(vCenter.x);
                // The fractional parts weight the four neighbours. An integer centre gives weight
                // 0 and copies the top-left pixel.
                float xRatioY = vCenter.y - Mathf.Floor(vCenter.y);

                //*** Get Pixel index's
                int xIndexTL = Mathf.Min((int)(Mathf.Floor(vCenter.y) * vSourceSize.x + Mathf.Floor(vCenter.x)), aSourceColor.Length - 1);
                int xIndexTR = Mathf.Min((int)(Mathf.Floor(vCenter.y) * vSourceSize.x + Mathf.Min(Mathf.Ceil(vCenter.x), vSourceSize.x - 1)), aSourceColor.Length - 1);
                int xIndexBL = Mathf.Min((int)(Mathf.Min(Mathf.Ceil(vCenter.y), vSourceSize.y - 1) * vSourceSize.x + Mathf.Floor(vCenter.x)), aSourceColor.Length - 1);
                int xIndexBR = Mathf.Min((int)(Mathf.Min(Mathf.Ceil(vCenter.y), vSourceSize.y - 1) * vSourceSize.x + Mathf.Min(Mathf.Ceil(vCenter.x), vSourceSize.x - 1)), aSourceColor.Length - 1);

                //*** Calculate Color
                aColor[i] = Color.Lerp(
                                    Color.Lerp(aSourceColor[xIndexTL], aSourceColor[xIndexTR], xRatioX),
                                    Color.Lerp(aSourceColor[xIndexBL], aSourceColor[xIndexBR], xRatioX),
                                    xRatioY);
            }
            //*** Average
            else if (pFilterMode == ImageFilterMode.Average)
            {
                //*** Calculate grid around point
                int xXFrom = (int)Mathf.Max(Mathf.Floor(vCenter.x - (vPixelSize.x * 0.5f)), 0);
                // A window the size of one destination pixel's footprint, centred on the point and
                // clipped to the source. A centre of 176 with size 4 spans columns 174 to 177.
                int xXTo = (int)Mathf.Min(Mathf.Ceil(vCenter.x + (vPixelSize.x * 0.5f)), vSourceSize.x);
                int xYFrom = (int)Mathf.Max(Mathf.Floor(vCenter.y - (vPixelSize.y * 0.5f)), 0);
                int xYTo = (int)Mathf.Min(Mathf.Ceil(vCenter.y + (vPixelSize.y * 0.5f)), vSourceSize.y);

                //*** Loop and accumulate
                Color oColorTemp = new Color();
                float xGridCount = 0;
                for (int iy = xYFrom; iy < xYTo; iy++)
                {
                    for (int ix = xXFrom; ix < xXTo; ix++)
                    {
                        //*** Get Color
                        oColorTemp += aSourceColor[(int)(((float)iy * vSourceSize.x) + ix)];

                        //*** Sum
                        xGridCount++;
                    }
                }

                //*** Average Color
                aColor[i] = oColorTemp / xGridCount;
            }
        }

        //*** Set Pixels
        oNewTex.SetPixels(aColor);
        oNewTex.Apply();

        //*** Return
        return oNewTex;
    }

    /// <summary>
    /// GPU stretch of tex over the whole target, with no aspect correction. It leaves no render
    /// target active. Shader.Find only finds shaders included in the build.
    /// </summary>
    public static Texture2D ReSetTextureSize(Texture2D tex, int width, int height)
    {
        // Colour plus a 24-bit depth buffer. Both are cleared to transparent black before the quad
        // is drawn.
        RenderTexture rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
        rt.Create();

        Graphics.SetRenderTarget(rt);
        GL.PushMatrix();
        GL.Clear(true, true, Color.clear);
        GL.PopMatrix();

        Material renderMat = new Material(Shader.Find("Unlit/Transparent"));
        renderMat.mainTexture = tex;

        Graphics.SetRenderTarget(rt);

        GL.PushMatrix();
        // LoadOrtho maps 0..1 to the whole target, so this unit quad with UVs 0..1 stretches all
        // of tex over it.
        GL.LoadOrtho();
        renderMat.SetPass(0);
        GL.Begin(GL.QUADS);

        GL.TexCoord2(0, 0);
        GL.Vertex3(0, 0, 0);
        GL.TexCoord2(0, 1);
        GL.Vertex3(0, 1, 0);
        GL.TexCoord2(1, 1);
        GL.Vertex3(1, 1, 0);
        GL.TexCoord2(1, 0);
        GL.Vertex3(1, 0, 0);

        GL.End();
        GL.PopMatrix();
        Texture2D ret = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);

        // ReadPixels copies from RenderTexture.active, so the target is made active first.
        RenderTexture.active = rt;

        ret.ReadPixels(new Rect(0, 0, ret.width, ret.height), 0, 0);

        ret.Apply();

        RenderTexture.active = null;
        // Destroy takes effect at the end of the frame, and the returned Texture2D is the only
        // object kept.
        GameObject.Destroy(rt);
        GameObject.Destroy(renderMat);
        return ret;
    }

    public static Texture2D ReSetTextureSize(RenderTexture frameRenderTexture, Texture2D tex, int width, int height)
    {
        Texture2D ret = null;
        try
        {
            // frameRenderTexture only supplies the pixel format. The rest keeps tex's aspect ratio
            // by widening the UV range on one axis instead of stretching.
            RenderTexture rt = new RenderTexture(width, height, 24, frameRenderTexture.format);
            rt.Create();

            Material renderMat = new Material(Shader.Find("Hidden/CaptureCamera"));
            renderMat.mainTexture = tex;

            Graphics.SetRenderTarget(rt);
            GL.PushMatrix();
            GL.LoadOrtho();
            renderMat.SetPass(0);
            GL.Begin(GL.QUADS);

            int texWidth = tex.width;
            int texHeight = tex.height;

            // When the target is wider than tex, UVs extend past 0..1 on x. For a 100x100 tex and
            // a 200x100 target the offset is (2 / 1 - 1) * 0.5 = 0.5, so u runs from -0.5 to 1.5
            // and the image fills the middle half. What shows outside depends on tex's wrap mode
            // and the shader.
            if ((float)texWidth / (float)texHeight < (float)width / (float)height)
            {
                float uvXOfffset = ((float)width / (float)height / ((float)texWidth / (float)texHeight) - 1f) * 0.5f;
                GL.TexCoord2(-uvXOfffset, 0);
                GL.Vertex3(0, 0, 0);
                GL.TexCoord2(-uvXOfffset, 1);
                GL.Vertex3(0, 1, 0);
                GL.TexCoord2(1f + uvXOfffset, 1);
                GL.Vertex3(1, 1, 0);
                GL.TexCoord2(1f + uvXOfffset, 0);
                GL.Vertex3(1, 0, 0);
            }
            else
            {
                // The same idea on y when the target is as wide as tex or narrower. A 200x100 tex
                // into 100x100 gives (1 / 0.5 - 1) * 0.5 = 0.5, so v runs from -0.5 to 1.5.
                float uvYOfffset = ((float)height / (float)width / ((float)texHeight / (float)texWidth) - 1f) * 0.5f;
                GL.TexCoord2(0, -uvYOfffset);
                GL.Vertex3(0, 0, 0);
                GL.TexCoord2(0, 1f + uvYOfffset);
                GL.Vertex3(0, 1, 0);
                GL.TexCoord2(1, 1f + uvYOfffset);
                GL.Vertex3(1, 1, 0);
                GL.TexCoord2(1, -uvYOfffset);
                GL.Vertex3(1, 0, 0);
            }

            GL.End();
            GL.PopMatrix();

            ret = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);

            RenderTexture.active = rt;
            ret.ReadPixels(new Rect(0, 0, ret.width, ret.height), 0, 0);

            ret.Apply();

            RenderTexture.active = null;
            GameObject.Destroy(rt);
            GameObject.Destroy(renderMat);
        }
        catch (System.Exception e)
        {
            // On any failure only the message is logged. ret is null if the failure came before it
            // was created.
            Debug.LogError("[LoadUtils][ReSetTextureSize] error:" + e.Message);
        }
        return ret;
    }

    /// <summary>
    /// 当前渲染贴图宽高比与tex宽高比不同时缩放，以保证match当前宽高比，不够的部分用透明色填充
    /// </summary>
    public static Texture2D ReSetTextureSize2(RenderTexture frameRenderTexture, Texture2D tex, int frameWidth, int frameHeight)
    {
        // 防止缩小到渲染贴图以下
        int logicWidth = Mathf.Max(frameRenderTexture.width, frameWidth);
        // Example: with a 1920x1080 render texture and a 1280x1080 frame, the logic size is
        // 1920x1080.
        int logicHeight = Mathf.Max(frameRenderTexture.height, frameHeight);

        // 等比缩小到不超过逻辑宽高的最大矩形
        float scaleX = (float)frameWidth / (float)frameRenderTexture.width;
        float scaleY = (float)frameHeight / (float)frameRenderTexture.height;
        // In the example scaleX is 0.667 and scaleY is 1, so scale is 0.667 and the blit target is
        // 1280x720.
        float scale = Mathf.Min(scaleX, scaleY);
        int scaleWidth = (int)(logicWidth * scale);
        int scaleHeight = (int)(logicHeight * scale);

        RenderTexture rt = new RenderTexture(scaleWidth, scaleHeight, 24, frameRenderTexture.format);
        // Blit stretches tex over the whole scaled target, ignoring tex's own aspect ratio.
        Graphics.Blit(tex, rt);

        Texture2D ret = new Texture2D(frameWidth, frameHeight, TextureFormat.ARGB32, false);
        ret.wrapMode = TextureWrapMode.Repeat;

        RenderTexture.active = rt;

        // 计算缩放前后变化的比值，乘以实际宽度就是读取宽度。
        float readWidth = Mathf.Min((float)rt.width, (1f - (scaleX - scale)) * logicWidth);
        // In the example readWidth is min(1280, 1 * 1920) = 1280 and readHeight is min(720, about
        // 0.667 * 1080) = 720.
        float readHeight = Mathf.Min((float)rt.height, (1f - (scaleY - scale)) * logicHeight);

        int retX = (int)((ret.width - readWidth) / 2);
        // Centring offsets: retX = 0 and retY = (1080 - 720) / 2 = 180, so rows outside that band
        // are not written here.
        int retY = (int)((ret.height - readHeight) / 2);

        // The copy spans readWidth columns and readHeight rows, centred in ret.
        ret.ReadPixels(new Rect(0, 0, readWidth, readHeight), retX, retY);
        ret.Apply();

        RenderTexture.active = null;
        GameObject.Destroy(rt);
        return ret;
    }

    public static Texture2D getChestTexture(Texture2D bodytexture)
    {
        // Cuts the rightmost square whose side is the height, so a 300x100 texture yields the
        // block starting at x = 200. The source must be readable and at least as wide as it is
        // tall. The copy has mipmaps.
        Texture2D newTexture = new Texture2D(bodytexture.height, bodytexture.height, TextureFormat.RGBA32, true);
        Color[] newColor = bodytexture.GetPixels(bodytexture.width - bodytexture.height, 0, bodytexture.height, bodytexture.height);
        newTexture.SetPixels(newColor);
        newTexture.Apply();
        return newTexture;
    }
    public static Texture2D getUnreadTexture(Texture2D texture)
    {

        // Blits into a temporary linear render texture so that a texture which is not CPU-readable
        // can still be read back. Linear avoids an sRGB conversion on the blit.
        RenderTexture temp = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
        Graphics.Blit(texture, temp);
        //暂时缓存一份RenderTexture
        RenderTexture previous = RenderTexture.active;
        //获取RenderTexture
        RenderTexture.active = temp;

        Texture2D useTexture = new Texture2D(texture.width, texture.height);
        useTexture.ReadPixels(new Rect(0, 0, temp.width, temp.height), 0, 0);
        useTexture.Apply();

        // The previous active target is restored and the temporary is released to Unity's pool.
        // The returned texture is a new readable copy.
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(temp);
        return useTexture;
    }
    public static Texture2D loadTexture(string path, bool compress = false)
    {
        // Path.Combine with a single argument returns it unchanged. A missing file gives null
        // rather than an exception.
        string pngPath = Path.Combine(path);
        if (!File.Exists(pngPath))
        {
            return null;
        }

        byte[] buffer = File.ReadAllBytes(pngPath);

        Texture2D tex = new Texture2D(1, 1, TextureFormat.RGBA32, true);
        // LoadImage resizes the 1x1 placeholder to the decoded image's size.
        tex.LoadImage(buffer);

        return tex;
    }

    public static void saveTexture(Texture2D png, string strSaveFile)
    {
        byte[] bytes = png.EncodeToPNG();
        // FileMode.Create overwrites an existing file.
        Stream sw = File.Open(strSaveFile, FileMode.Create);
        sw.Write(bytes, 0, bytes.Length);
        sw.Flush();
        sw.Close();
    }

    public static void OutputRt(RenderTexture rt, string strSaveFile)
    {
        // ReadPixels reads the active render texture, so rt is made active for the copy.
        // RenderTexture.active is cleared afterwards rather than restored.
        RenderTexture.active = rt;
        Texture2D test = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);
        test.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        byte[] bytes = test.EncodeToPNG();
        Stream sw = File.Open(strSaveFile, FileMode.Create);
        sw.Write(bytes, 0, bytes.Length);
        sw.Flush();
        sw.Close();
        RenderTexture.active = null;
    }

    //复制文件
    public static void CopyFolder(string from, string to)
    {
        // Recurses depth-first. It creates the target, copies each subfolder into a same-named
        // folder under it, then copies the files, overwriting existing ones.
        if (Directory.Exists(to) == false)
            Directory.CreateDirectory(to);

        // 子文件夹
        foreach (string sub in Directory.GetDirectories(from))
            CopyFolder(sub + "\\", to + "/" + Path.GetFileName(sub) + "\\");

        // 文件
        foreach (string file in Directory.GetFiles(from))
            File.Copy(file, to + "/" + Path.GetFileName(file), true);
    }

    public static Sprite LoadSpriteFromBase64(string base64)
    {
        if (!string.IsNullOrEmpty(base64))
        {
            // Strips data-URI prefixes for png, jpg and jpeg, plus the "jgp" spelling as written,
            // leaving bare base64. Invalid base64 makes FromBase64String throw, and that exception
            // is not caught here.
            base64 = base64.Replace("data:image/png" + ";base64,", "").Replace("data:image/jgp" + ";base64,", "").Replace("data:image/jpg" + ";base64,", "").Replace("data:image/jpeg" + ";base64,", "");
            byte[] bytes = System.Convert.FromBase64String(base64);
            Texture2D NewTexture = new Texture2D(0, 0);
            NewTexture.LoadImage(bytes);

            if (NewTexture)
            {
                // The sprite covers the whole texture, with its pivot at the bottom-left corner.
                return Sprite.Create(NewTexture, new Rect(0, 0, NewTexture.width, NewTexture.height), new Vector2(0, 0));
            }
        }
        return null;
    }


    public static Sprite LoadSpriteFromUrl(string url)
    {
        // The response body is treated as base64 image text and handed to LoadSpriteFromBase64. A
        // null response or an empty body gives null.
        var response = HttpHelper.CreatePostHttpResponse(url, null, string.Empty, null);
        if (response != null)
        {
            string result = HttpHelper.GetResponseString(response);
            if (!string.IsNullOrEmpty(result))
            {
               return LoadSpriteFromBase64(result);
            }
        }

        return null;
    }


    public static byte[] LoadImageByte(string imagePath)
    {
        try
        {
            // FileMode.Open throws when the file is missing. Every exception is logged and turned
            // into a null result.
            Stream sw = new FileStream(imagePath, FileMode.Open);
            byte[] imgByte = new byte[sw.Length];
            sw.Read(imgByte, 0, imgByte.Length);
            sw.Close();
            return imgByte;
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            return null;
        }
    }
}
