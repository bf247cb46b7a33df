/*
 * Blinks an Image on and off every 0.8 seconds in a coroutine that starts on enable and stops on
 * disable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// 标表语音输入状态
/// </summary>
public class FlashingImage : MonoBehaviour {

    public Image image;

    /// <summary>
    /// A single cached wait object is reused for every yield.
    /// </summary>
    WaitForSeconds forSeconds = new WaitForSeconds(0.8f);

    void OnEnable() {
        StartCoroutine(Flashing());
    }
    void OnDisable() {
        StopAllCoroutines();
    }

    IEnumerator Flashing() {
        while (true) {
            image.enabled = true;
            yield return forSeconds;
            image.enabled = false;
            yield return forSeconds;
        }
    }
}
