/*
 * Resizes each overcharge bar to show how far a value runs past successive multiples of max,
 * tweening its width toward a share of the background bar's width over 0.2 seconds.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System;

public class ManaResourceBar : ResourceBar
{

    [SerializeField] protected List<Image> overchargeBars;

    public void UpdateOverchargeBar(int value, int max) {

        for (int i = 0; i < overchargeBars.Count; i++) {
            // Bar i fills with the amount above (i+1)*max as a fraction of max: with value 150 and
            // max 100, bar 0 gets 0.5 and bar 1 clamps to 0.
            float overchargeProportion = Mathf.Clamp01((float)(value - ((i+1) * max)) / (float)max);

            var rect = backgroundBar.rectTransform.rect;

            Action<int, float> update = (idx, proportion) => 
                DOTween.To(
                    () => overchargeBars[idx].rectTransform.sizeDelta,
                    v2 => overchargeBars[idx].rectTransform.sizeDelta = v2,
                    new Vector2(
                        proportion * rect.width,
                        rect.height),
                     0.2f
                );
            update(i, overchargeProportion);
        }
    }
}
