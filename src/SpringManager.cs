/*
 * Pushes shared alpha and beta settings into every assigned spring bone each late frame, then
 * steps each bone.
 */
using UnityEngine;
using VRM;

public class SpringManager : MonoBehaviour
{
    public float alpha = 0.9f;
    public float beta = 0.5f;

    public SpringBone[] springBones;

    private void LateUpdate() {
        // Null slots are skipped, so removed bones leave the others running.
        for (int i = 0; i < springBones.Length; i++) {
            if (springBones[i] != null) {
                springBones[i].alpha = alpha;
                springBones[i].beta = beta;
                springBones[i].UpdateSpring();
            }
        }
        
    }

    public void CallLateUpate() {
        LateUpdate();
    }
}
