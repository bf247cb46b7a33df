/*
 * Drives a camera from the mouse around the current role from RoleManager. Buttons 0 or 2 pan,
 * button 1 orbits the role (or pans when orthographic), and the wheel changes orthographic size in
 * 2D or dollies the camera in 3D. Each action skips input over certain UI panels and rescales its
 * speed from the current zoom. Role-type changes switch between orthographic 2D and perspective 3D
 * and reset the view. Start must run first, since it fetches the camera and fills the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using VRM;

namespace AppMain{
    public class ViewInteractive:MonoBehaviour
    {
        //鼠标中键 左右平移镜头
        //鼠标右键 围绕spine旋转镜头
        //鼠标滚轮 缩放或推拉镜头
        private int lastFrame = 0;
        /// <summary>
        /// This holds the mouse position from the last GetMouseDelta call and pairs with lastFrame
        /// to tell whether that call was in the directly preceding frame.
        /// </summary>
        [HideInInspector] public Vector3 lastPosition;

        public float panningSpeed = 2;
        public float turnSpeed = 20;
        public float zoomSpeed = 5;
        [HideInInspector] public Vector3 defaultPos;
        [HideInInspector] public Vector3 defaultAng;
        [HideInInspector] public float defalutSize2D;
        [HideInInspector] public Vector3 defaultPos3D;
        [HideInInspector] public Vector3 defaultPos3D_head;
        [HideInInspector] public Vector3 defaultAng3D;

        private bool interabled = true;

        public float sensitivity = 1;
        /// <summary>
        /// This multiplier is recomputed by SensitivitySet before each pan and zoom; it keeps its
        /// last value when no role is loaded.
        /// </summary>
        private float sens = 1;
        [HideInInspector] public bool is2D = true;
        [HideInInspector] public System.Drawing.Bitmap bitmap;
        private Camera cam;

        private static ViewInteractive instance;
        private bool isHalf = true;

        public static ViewInteractive GetInstance()
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ViewInteractive>();
            }
            return instance;
        }

        // Use this for initialization
        void Start()
        {
            cam = GetComponent<Camera>();
            defaultPos = new Vector3(0, 0.91f, -14.27f);
            defaultAng = new Vector3(0, 0, 0);
            defalutSize2D = 4;
            defaultPos3D = new Vector3(0, 2.45f, 4.5f);
            defaultPos3D_head = new Vector3(0, 1.5f, 6.5f);
            defaultAng3D = new Vector3(0, 180, 0);

            RoleManager.OnRoleTypeChanged += OnRoleTypeChanged;
        }

        private void Update()
        {
            if (!interabled)
            {
                return;
            }
            // Pan and orbit can both run in one frame; the second GetMouseDelta call in that frame
            // returns zero because the frame gap is then 0.
            if (Input.GetMouseButton(0) || Input.GetMouseButton(2))
            {
                Panning();
            }
            if (Input.GetMouseButton(1))
            {
                Orbiting();
            }
            if (Input.mouseScrollDelta != Vector2.zero)
            {
                Zooming();
            }
        }

        /// <summary>
        /// Returns the movement in inches (pixels divided by Screen.dpi) since the previous frame;
        /// after any gap, such as the first frame of a press, the delta is zero, so no jump from a
        /// stale position.
        /// </summary>
        private Vector3 GetMouseDelta()
        {
            if (MouseCheck())
            {
                return Vector3.zero;
            }

            int currentFrame = Time.frameCount;
            var t = Input.mousePosition;
            var mouseDelta = Vector3.zero;

            if (currentFrame - lastFrame == 1)
            {
                mouseDelta = t - lastPosition;
            }

            lastPosition = t;
            lastFrame = currentFrame;

            return mouseDelta / Screen.dpi;
        }

        void Panning()
        {
            if (MouseCheck())
            {
                return;
            }
            if (RoleManager.GetCurRole() == null)
            {
                return;
            }

            SensitivitySet();

            // Example: 0.5 inch with panningSpeed 2 and sens 1 gives 3 units in 2D, but 0.75 in 3D
            // after dividing by 4; the negation makes the scene follow the cursor.
            Vector3 v = GetMouseDelta() * panningSpeed * sens * 3*(is2D ? 1 : 1 / defalutSize2D);
            transform.Translate(-v.x, -v.y, 0, Space.Self);
        }

        void Orbiting()
        {
            if (cam.orthographic)
            {
                Panning();
                return;
            }

            GameObject selected = RoleManager.GetCurRole();
            if (selected == null)
            {
                return;
            }

            Vector3 v = GetMouseDelta() * turnSpeed;

            Vector3 spot = selected.transform.position;
            // The yaw is around world up first, then the pitch around the camera's right axis as
            // left by that yaw, both centered on the role.
            transform.RotateAround(spot, Vector3.up, v.x);
            transform.RotateAround(spot, transform.right, -v.y);
        }

        void LookAround()
        {
            Vector3 v = GetMouseDelta() * turnSpeed;

            transform.Rotate(0, v.x, 0, Space.World);
            transform.Rotate(-v.y, 0, 0, Space.Self);
        }

        void Zooming()
        {
            if (MouseCheck())
            {
                return;
            }
            if (RoleManager.GetCurRole() == null)
            {
                return;
            }

            SensitivitySet();

            if (is2D)
            {
                float originalSize = cam.orthographicSize;
                float val = zoomSpeed * sens * Input.mouseScrollDelta.y;
                // The size is clamped to 1.5..70. Example: size 4 gives sens 0.4, so with
                // zoomSpeed 5 one notch subtracts 2 (size 2); two notches would reach 0 and clamp
                // to 1.5.
                if (originalSize - val < 1.5)
                {
                    cam.orthographicSize = 1.5f;
                    return;
                }
                if (originalSize - val > 70)
                {
                    cam.orthographicSize = 70;
                    return;
                }
                cam.orthographicSize -= val;
            }
            else
            {
                float dis = new Vector3(transform.position.x, 0, transform.position.z).magnitude;
                float val = zoomSpeed * sens * Input.mouseScrollDelta.y*defalutSize2D;
                // Scrolling back (val negative) moves only if the horizontal distance stays under
                // 60, and scrolling forward only while more than 2 would remain; a step that would
                // cross either limit is skipped, not shortened.
                if (Input.mouseScrollDelta.y < 0)
                {
                    if (dis - val < 60)
                    {
                        transform.Translate(0, 0, val, Space.Self);
                    }
                }
                else if (dis > val+2)
                {
                    transform.Translate(0, 0, val, Space.Self);
                }
            }
        }

        void SensitivitySet()
        {
            if (RoleManager.GetCurRole() == null)
            {
                return;
            }

            if (is2D)
            {
                sens = sensitivity * cam.orthographicSize / 10;
            }
            else
            {
                float dis = new Vector3(transform.position.x, 0, transform.position.z).magnitude;
                // This value follows the view's half-height at that distance; fieldOfView 60 and
                // distance 6.5 give tan 30° × 6.5 / 4 ≈ 0.94.
                float val = Mathf.Tan(cam.fieldOfView / 2 * Mathf.Deg2Rad) * dis / defalutSize2D;
                sens = sensitivity * val;
            }
        }

        /// <summary>
        /// Returns true when the pointer is over a UI object whose name contains Panel_window or
        /// Panel_camera; with no current EventSystem nothing is raycast and the result is false.
        /// </summary>
        bool MouseCheck()
        {
            PointerEventData mPointerEventData = new PointerEventData(EventSystem.current);
            mPointerEventData.pressPosition = Input.mousePosition;
            mPointerEventData.position = Input.mousePosition;
            List<RaycastResult> list = new List<RaycastResult>();

            if (EventSystem.current)
            {
                EventSystem.current.RaycastAll(mPointerEventData, list);
            }

            for (int i = 0; i < list.Count; i++)
            {
                string name = list[i].gameObject.name;
                if (name.Contains("Panel_window") || name.Contains("Panel_camera"))//目前就是只过滤掉窗口和左侧UI，其他地方无阻拦
                {
                    return true;
                }
            }
            return false;
        }

        private void OnRoleTypeChanged(RoleType roleType)
        {
            // Only None and VRM use the perspective 3D view; every other role type is 2D.
            is2D = roleType != RoleType.None && roleType != RoleType.VRM;
            cam.orthographic = is2D;
            ResetViewWithRole();
        }

        public void ResetView()
        {
            if (is2D)
            {
                transform.position = defaultPos;
                transform.eulerAngles = defaultAng;
                cam.orthographicSize = defalutSize2D;
            }
            else
            {
                transform.position = defaultPos3D_head;
                transform.eulerAngles = defaultAng3D;
                float standBodyHeight = RoleManager.GetCurRoleHeight();
                if(standBodyHeight==0)
                {
                    return;
                }

                // This is the distance at which the framed height (half the body when isHalf, with
                // a 1.25 margin) fills the vertical field of view. Example: height 1.6,
                // fieldOfView 60 and pitch 0 frame 1.0, giving 1.0 / 2 / tan 30° ≈ 0.87.
                float deltaHeight = standBodyHeight * (isHalf ? 0.5f : 1) * 1.25f / Mathf.Cos(defaultAng3D.x * Mathf.Deg2Rad) / 2 / Mathf.Tan(cam.fieldOfView / 2 * Mathf.Deg2Rad);
                float angle = defaultAng3D.x + cam.fieldOfView / 2;
                Vector3 deltaDis = new Vector3(0, Mathf.Sin(angle* Mathf.Deg2Rad), Mathf.Cos(angle * Mathf.Deg2Rad));
                // The camera sits along the direction tilted up by pitch plus half the field of
                // view, raised by 1.25 × half the height when isHalf; the example above gives (0,
                // 1.43, 0.75).
                Vector3 newPos = deltaDis * deltaHeight + (isHalf ? Vector3.up*standBodyHeight/2*1.25f : Vector3.zero);
                transform.position = newPos;
            }
        }

        public void ResetViewWithRole()
        {
            ResetView();
            RoleTrans roleTrans;
            // A stored transform for the current role overrides the defaults just set, including
            // orthographicSize even in 3D.
            if (RoleManager.GetCurRolePlayerTrans(out roleTrans))
            {
                transform.position = roleTrans.playerPos;
                transform.eulerAngles = roleTrans.playerAng;
                cam.orthographicSize = roleTrans.playerSize;
            }
        }

        public void SetInterabled(bool value)
        {
            // When false, Update ignores all mouse input; the reset and mapping-mode methods still
            // move the camera.
            interabled=value;
        }

        public void EenterMappingMode()
        {
            // This shifts 0.35 along world x from the 3D head position; ExitMappingMode returns to
            // that position.
            transform.position = defaultPos3D_head + Vector3.right * 0.35f;
            transform.eulerAngles = defaultAng3D;
        }

        public void ExitMappingMode()
        {
            transform.position = defaultPos3D_head;
            transform.eulerAngles = defaultAng3D;
        }

    }
}
