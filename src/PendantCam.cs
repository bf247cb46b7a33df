/*
 * Produces snapshots for PendantWindow. While the app's pendant mode is on, an extra camera copies
 * the main camera's pose and projection and renders into a reduced render texture. Each frame in
 * that mode starts a coroutine. After rendering ends, the coroutine reads that texture into a
 * Texture2D, converts it to a System.Drawing bitmap held in a static field, destroys the Texture2D
 * and calls PendantWindow.PendantOn. Start must run before any snapshot, since it creates the
 * render texture the camera draws into.
 */
using UnityEngine;
using System.Collections;

public class PendantCam : MonoBehaviour
{
    public Camera pendantCam;
    
    /// <summary>
    /// 缓存屏幕图片.
    /// </summary>
    public static System.Drawing.Bitmap bitmap;

    private RenderTexture renderTexture;
    /// <summary>
    /// One instance is reused for every yield, so a snapshot does not allocate a new wait object.
    /// </summary>
    private WaitForEndOfFrame ofFrame = new WaitForEndOfFrame();

    // Use this for initialization
    void Start()
    {
        // The size comes from screen width with integer division: for width 1920, the texture is
        // 1920/6 = 320 wide and 320/3*4 = 106*4 = 424 high, a 3:4 portrait frame with a 32-bit
        // depth buffer.
        renderTexture = new RenderTexture(Screen.currentResolution.width / 6, Screen.currentResolution.width / 6 / 3 * 4, 32);
        pendantCam.targetTexture = renderTexture;
    }

    // Update is called once per frame
    void Update()
    {
        if (AppMain.AppMain.GetInstance().isPendantMode)
        {
            StartCoroutine(TakeSnapshot());
            
        }

        // Turning the mode off disables the camera, so it stops rendering into the texture until
        // the mode returns.
        pendantCam.enabled = AppMain.AppMain.GetInstance().isPendantMode;
    }

    /// <summary>
    /// 快照方法
    /// </summary>
    public IEnumerator TakeSnapshot()
    {
        // Waiting for the end of the frame ensures the camera has rendered this frame before its
        // pixels are read.
        yield return ofFrame;
        Texture2D tex2D = GetCamTexture2D();

        ParseBitmap(tex2D);
        Tex2D2Bitmap(tex2D);
        Destroy(tex2D);
        PendantWindow.PendantOn();
    }

    /// <summary>
    /// 获取当前摄像机的截图.
    /// </summary>
    /// <returns>The camera snapshot.</returns>
    private Texture2D GetCamTexture2D()
    {
        if (pendantCam == null)
        {
            pendantCam = new GameObject("pendantCam").AddComponent<Camera>();
            pendantCam.clearFlags = CameraClearFlags.SolidColor;
        }
        
        Camera cam = Camera.main;
        if (cam != null)
        {
            //调整 Pendant Camera的参数
            //1. Position
            //2. Rotation
            //3. Ortho and Field of View
            Transform srcTr = cam.transform;
            Transform targetTr = pendantCam.transform;

            //1. Position
            targetTr.position = srcTr.position;

            //2 Rotation
            targetTr.rotation = srcTr.rotation;

            //3. Ortho
            pendantCam.orthographic = cam.orthographic;
            pendantCam.orthographicSize = cam.orthographicSize;
            pendantCam.fieldOfView = cam.fieldOfView;
        }
        // ReadPixels copies from the active render texture, so that texture is made active for the
        // read and reset to null afterwards; Apply uploads the copied pixels.
        RenderTexture.active = renderTexture;
        Texture2D tex2D = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
        tex2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        tex2D.Apply();
        RenderTexture.active = null;
        return tex2D;
    }
    /// <summary>
    /// 将截图的纹理转换为位图
    /// </summary>
    /// <param name="tex2D">Tex2D.</param>
    private void ParseBitmap(Texture2D tex2D)
    {
        var screenshotWidth = pendantCam.targetTexture.width;
        var screenshotHeight = pendantCam.targetTexture.height;
        bitmap?.Dispose();
        bitmap = new System.Drawing.Bitmap(screenshotWidth, screenshotHeight);

        //Bitmap 	
        System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                                                       System.Drawing.Imaging.ImageLockMode.ReadWrite,
                                                                       System.Drawing.Imaging.PixelFormat.Format32bppArgb);



        //以字节数新建一个数组（每像素4字节），并将 Bitmapdata 的数据 copy 到该数组里
        byte[] buff = new byte[screenshotWidth * screenshotHeight * 4];
        // The bytes already in the locked bitmap are copied out first, then overwritten pixel by
        // pixel and copied back in one block.
        System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, buff, 0, buff.Length);
        //将 2DTexture 图进行遍历，得到32 位像素信息，Unity 从左至右，从下到上遍历。

        Color32[] texBuffer = tex2D.GetPixels32();
        // At 32 bits per pixel a bitmap row is exactly width*4 bytes, so pixel i starts at byte
        // 4*i with no row padding between rows.
        for (int i = 0; i < texBuffer.Length; ++i)
        {
            //位图的字节顺序为 B、G、R、A
            buff[4 * i] = texBuffer[i].b;
            buff[4 * i + 1] = texBuffer[i].g;
            buff[4 * i + 2] = texBuffer[i].r;
            buff[4 * i + 3] = texBuffer[i].a;
        }

        System.Runtime.InteropServices.Marshal.Copy(buff, 0, bitmapData.Scan0, buff.Length);
        bitmap.UnlockBits(bitmapData);
        // Rows were written in Unity's bottom-up order, so a vertical flip puts the top row first,
        // as the bitmap expects.
        bitmap.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipY);
    }
    /// <summary>
    /// 将Texture2D的像素直接按bitmap的字节顺序写入bitmap，
    /// 不需要额外的中间数组
    /// </summary>
    public unsafe void Tex2D2Bitmap(Texture2D tex2D)
    {
        var screenshotWidth = pendantCam.targetTexture.width;
        var screenshotHeight = pendantCam.targetTexture.height;
        // Disposes whatever bitmap the static field held before, including one ParseBitmap has
        // just built, and replaces it.
        bitmap?.Dispose();
        bitmap = new System.Drawing.Bitmap(screenshotWidth, screenshotHeight);                     

        //将bitmap设置为锁定状态，以便直接写入像素数据
        System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                                                       System.Drawing.Imaging.ImageLockMode.ReadWrite,
                                                                       System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        //启用非安全模式，用指针直接访问地址，减少内存消耗
        byte* scan0 = (byte*)bitmapData.Scan0.ToPointer();
        Color32[] texBuffer = tex2D.GetPixels32();
        for (int i = 0; i < texBuffer.Length; ++i)
        {
            // Writes go straight into the locked pixel memory through scan0, which is valid only
            // until UnlockBits below; this method needs unsafe code enabled in the project.
            scan0[4 * i] = texBuffer[i].b;
            scan0[4 * i + 1] = texBuffer[i].g;
            scan0[4 * i + 2] = texBuffer[i].r;
            scan0[4 * i + 3] = texBuffer[i].a;
        }
        bitmap.UnlockBits(bitmapData);
        bitmap.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipY);
    }
}
