/* Stand-in for the face-tracking camera library ksu_pubs_unity_dll (a device), built as
 * libksu_pubs_unity_dll.so. Two cameras; each gives 640x480 RGB24 frames (bottom row first) whose
 * pattern moves every frame. The face comes from the text file that the environment variable
 * KSAVATAR_FEED names: each run_frame reads its next line, "yaw pitch roll" in radians then the 52
 * expression values (0..1, A01..A52 order), optionally then the face rectangle "x y width height" in
 * image pixels; at the end of the file the last face stays and lines written later are read on. Without
 * a feed the face is neutral and blinks every 3 seconds. Without a rectangle in the feed it follows the
 * head. Hands and body are at rest. KSAVATAR_CAMERA=none: no camera is attached; KSAVATAR_CAMERA=fail:
 * the cameras are listed but do not open. Then there are no frames (width and height 0), and each
 * attempt to open a camera is reported on stderr. */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int track_id; float expressions[52]; float pitch, yaw, roll, xpos, ypos, zpos, scale; float rect[4]; } KsFaceInfo;
typedef struct { int valid; float betas[10], translation[3], pose_rotvec[72], pose_euler_zxy[72], kps2D[32]; } KsBodyInfo;
typedef struct { int valid; float param3d[67]; } KsHandInfo;
typedef struct { int window_width, window_height; char keyboard_key[128]; } KsAvatarSceneConfig_C;

/* UTF-8 names of even length with zero padding: the caller reads them as UTF-16 up to a 16-bit zero. */
static const char names[2][20] = {"Virtual Camera 0", "Virtual Camera 1"};
static int inited, cam, frame, width = 640, height = 480, body_on = 1, hand_on = 1, cam_count = 2, opened, has_rect;
static float face[59]; /* yaw, pitch, roll, expressions[52], rect[4] */
static FILE *feed;

static void open_camera(int index)
{
    const char *setting = getenv("KSAVATAR_CAMERA");
    opened = index >= 0 && index < cam_count && !(setting && !strcmp(setting, "fail"));
    if (!opened)
        fprintf(stderr, "ksavatar: cannot open camera %d\n", index);
}

void ksavatar_init(const char *model_dir)
{
    const char *path = getenv("KSAVATAR_FEED");
    if (feed)
        fclose(feed);
    feed = path && *path ? fopen(path, "r") : 0;
    const char *setting = getenv("KSAVATAR_CAMERA");
    cam_count = setting && !strcmp(setting, "none") ? 0 : 2;
    memset(face, 0, sizeof face);
    has_rect = 0;
    frame = 0;
    inited = 1;
    open_camera(0);
}

void ksavatar_close(void)
{
    if (feed)
        fclose(feed);
    feed = 0;
    inited = 0;
}

int ksavatar_get_device_name(const char **out)
{
    for (int i = 0; i < cam_count; i++)
        out[i] = names[i];
    return cam_count;
}

void ksavatar_set_camera_index(int index)
{
    if (index >= 0 && index < 2)
        cam = index;
    open_camera(index);
}

void ksavatar_set_camera_resolution(int w, int h)
{
    if (w > 0 && h > 0 && w * h * 3 <= 640 * 480 * 3)
        width = w, height = h;
}

void ksavatar_setbody_hand(int body, int hand) { body_on = body != 0, hand_on = hand != 0; }

int ksavatar_camera_good(void) { return inited && opened; }

void ksavatar_run_frame(int use_crop)
{
    char line[4096];
    if (!inited || !opened)
        return;
    frame++;
    if (feed)
    {
        while (fgets(line, sizeof line, feed))
        {
            float v[59] = {0};
            int n = 0;
            char *p = line, *end;
            for (; n < 59; n++, p = end)
            {
                v[n] = strtof(p, &end);
                if (end == p)
                    break;
            }
            if (n >= 3)
            {
                memcpy(face, v, sizeof v);
                has_rect = n == 59;
                return;
            }
        }
        clearerr(feed);
        return;
    }
    int t = frame % 90; /* a blink: closing and opening over 4 frames */
    face[3 + 8] = face[3 + 9] = t == 1 || t == 4 ? 0.5f : t == 2 || t == 3 ? 1.0f : 0.0f;
}

void ksavatar_getInfo(KsFaceInfo *f, KsHandInfo *left, KsHandInfo *right, KsBodyInfo *body)
{
    memset(f, 0, sizeof *f);
    memset(left, 0, sizeof *left);
    memset(right, 0, sizeof *right);
    memset(body, 0, sizeof *body);
    if (!inited)
        return;
    if (opened) /* no camera frame, no face */
    {
        f->track_id = 1;
        f->yaw = face[0], f->pitch = face[1], f->roll = face[2];
        memcpy(f->expressions, face + 3, sizeof f->expressions);
        f->xpos = -sinf(face[0]) * 0.5f, f->ypos = sinf(face[1]) * 0.5f, f->zpos = 0, f->scale = 1;
        f->rect[2] = width / 2.0f, f->rect[3] = height / 2.0f;
        f->rect[0] = width / 4.0f * (1 + f->xpos), f->rect[1] = height / 4.0f * (1 - f->ypos);
        if (has_rect)
            memcpy(f->rect, face + 55, sizeof f->rect);
    }
    KsHandInfo *hands[2] = {left, right};
    for (int h = 0; h < 2; h++)
    {
        hands[h]->valid = hand_on;
        hands[h]->param3d[3] = 1; /* root rotation x y z w, position, then 15 joint rotations */
        for (int j = 0; j < 15; j++)
            hands[h]->param3d[7 + 4 * j + 3] = 1;
    }
    body->valid = body_on;
    for (int j = 0; j < 24; j++)
        body->pose_rotvec[3 * j] = 1e-4f; /* at rest (a zero axis has no direction) */
}

int ksavatar_get_camera_image_width(void) { return inited && opened ? width : 0; }
int ksavatar_get_camera_image_height(void) { return inited && opened ? height : 0; }

void ksavatar_get_camera_image_bytes(uint8_t *dst, int len)
{
    if (!inited || !opened || !dst)
        return;
    for (int i = 0; i < len && i < width * height * 3; i += 3)
    {
        int x = (i / 3) % width, y = height - 1 - (i / 3) / width;
        int bar = ((x + frame * 8) % width) < 16;
        dst[i] = bar ? 255 : (uint8_t)(x * 255 / width);
        dst[i + 1] = bar ? 255 : (uint8_t)(y * 255 / height + frame);
        dst[i + 2] = (uint8_t)(cam ? 200 : 60);
    }
}

void ksavatar_get_scene_config(KsAvatarSceneConfig_C *c)
{
    c->window_width = width;
    c->window_height = height;
    c->keyboard_key[0] = 0;
}
