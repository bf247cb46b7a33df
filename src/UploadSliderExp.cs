/*
 * Plays a sequence of textures on a RawImage at 15 frames per second, loading the frames from the
 * uploadgiftex asset bundle on the first StartGif. After each pass it shows the first frame. If
 * loop is set, it waits timeInterval seconds and replays; otherwise it stops. EndGif halts
 * playback and leaves whatever frame is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// 标表上传子面板动画播放
/// </summary>
public class UploadSliderExp : MonoBehaviour {
    public RawImage rawImage;
    public float timeInterval;
    public bool loop = true;
    public const int Fps = 15;

    private string gifPath = FilePath.AssetsPath + "Others/UploadGifTex";
    private List<Texture2D> tex2DList = new List<Texture2D>();

    private bool play = false;
    private bool playing = false;
    private float timer;
    private float loopTimer;

    public void StartGif() {
        // Frames are fetched only while the list is empty, so later starts reuse them.
        if (tex2DList.Count == 0) {
            LoadGifTexWithBundle();
        }
        play = true;
        playing = true;
        timer = 0;
        loopTimer = 0;
    }

    public void EndGif() {
        play = false;
        playing = false;
    }

    void LoadGifTex() {
        var files = new List<string>();
        // Files are collected by extension, one pattern after another, not sorted by name.
        // LoadImage replaces the placeholder 100x100 size with the image's own size.
        var extArray = "*.BMP|*.JPG|*.GIF|*.PNG".Split('|');
        for (int i = 0; i < extArray.Length; ++i) {
            var subFolderfiles = Directory.GetFiles(gifPath, extArray[i]);
            for (int j = 0; j < subFolderfiles.Length; ++j) {
                files.Add(subFolderfiles[j]);
            }
        }

        for (int i = 0; i < files.Count; ++i) {
            var temp = new Texture2D(100, 100);
            temp.LoadImage(LoadUtils.LoadImageByte(files[i]));
            tex2DList.Add(temp);
        }
    }

    void LoadGifTexWithBundle() {
        tex2DList = new List<Texture2D>(AssetsManager.LoadAllAsset<Texture2D>("uploadgiftex"));
    }

    private static byte[] GetImageByte(string imagePath) {
        // Reads the whole file into an array sized to the stream length.
        Stream stream = new FileStream(imagePath, FileMode.Open);
        Byte[] imageBytes = new Byte[stream.Length];
        stream.Read(imageBytes, 0, imageBytes.Length);
        stream.Close();
        return imageBytes;
    }

    void Update() {
        if (play) {
            if (playing) {
                // With fewer than two frames there is nothing to animate, and this return also
                // stops the loop timer from advancing.
                if (tex2DList.Count < 2) { return; }
                timer += Time.deltaTime;
                // The frame is elapsed time times Fps, so 0.5 seconds gives frame 7. With 10
                // frames, the pass ends once the timer reaches 10/15, about 0.67 seconds.
                int frame = (int)(timer * Fps);
                if (frame >= tex2DList.Count) {
                    rawImage.texture = tex2DList[0];
                    playing = false;
                    return;
                }
                rawImage.texture = tex2DList[frame];
                return;
            } else {
                if (loop) {
                    loopTimer += Time.deltaTime;
                    // loopTimer counts only after a pass ends, so timeInterval is the pause
                    // between passes, not their period.
                    if (loopTimer >= timeInterval) {
                        playing = true;
                        timer = 0;
                        loopTimer = 0;
                    }
                }
                else {
                    play = false;
                    return;
                }
            }
        }
    }
}
