/*
 * Shows a loading object shortly after start and swaps an image's sprite through three list
 * entries on a repeating timer that Update drives from frame time.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class Loading : MonoBehaviour
{
    /// <summary>
    /// Needs at least three sprites, since Update reads indexes 0 to 2.
    /// </summary>
    public List<Sprite> list;

    public GameObject loading;
    public Image loadingT;
    float time;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(Startloading());
    }

    IEnumerator Startloading()
    {
        yield return new WaitForSeconds(0.1f);
        loading.SetActive(true);
    }

    IEnumerator loadingTT()
    {
        yield return new WaitForSeconds(0.2f);
        loadingT.sprite = list[0];
        yield return new WaitForSeconds(2f);
        loadingT.sprite = list[1];
        yield return new WaitForSeconds(2f);
        loadingT.sprite = list[2];
    }
    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
        // Each sprite is set inside a half-second window, so at time 2.7 the second sprite shows;
        // between windows the last sprite stays.
        if (time >1.5 && time <2f)
        {
            loadingT.sprite = list[0];
        }
        else if (time >2.5 && time < 3f)
        {
            loadingT.sprite = list[1];
        }
        else if (time >3.5 && time < 4f)
        {
            loadingT.sprite = list[2];
        }
        else if (time >4.5)
        {
            // After 4.5 seconds the cycle restarts, and the first sprite returns once time passes
            // 1.5 again.
            time = 0;
        }
    }
    
}
