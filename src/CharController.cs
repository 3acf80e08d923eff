/*
 * Animates a character's skinned meshes with a short forward punch for attacks and with alpha
 * fades in and out. Awake gathers the child renderers once. Each coroutine starts DOTween tweens
 * and then waits out their duration, so a caller yielding on it resumes when the effect ends.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class CharController : MonoBehaviour
{
    private SkinnedMeshRenderer[] m_MeshRenderers;

    void Awake()
    {
        m_MeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
    }

    public IEnumerator AttackCoroutine()
    {
        transform.DOPunchPosition(transform.right * 0.1f, 0.25f);
        yield return new WaitForSeconds(0.25f);
    }

    public void SetColorAlpha(float value)
    {
        // j walks from 0 up to the renderer count; i only holds the length.
        for (int i = m_MeshRenderers.Length, j = 0; i > j; j++)
        {
            // Color is a struct, so it is copied, changed and assigned back to the material.
            Color color = m_MeshRenderers[j].material.color;
            color.a = value;
            m_MeshRenderers[j].material.color = color;
        }
    }

    public IEnumerator FadeInCoroutine()
    {
        // Alpha is zeroed first, so the fade always starts from fully transparent.
        SetColorAlpha(0.0f);

        int rendererCount = m_MeshRenderers.Length;
        for (int i = 0; rendererCount > i; i++)
        {
            m_MeshRenderers[i].material.DOFade(1f, 0.1f);
        }

        yield return new WaitForSeconds(0.1f);
    }

    public IEnumerator FadeOutCoroutine()
    {
        int rendererCount = m_MeshRenderers.Length;
        for (int i = 0; rendererCount > i; i++)
        {
            m_MeshRenderers[i].material.DOFade(0f, 0.25f);
        }

        yield return new WaitForSeconds(0.25f);
    }
}
