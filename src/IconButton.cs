/*
 * A button that raises OnButtonPress on the first pointer release after each press, and dims its
 * icon to 0.32 alpha while disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class IconButton : MonoBehaviour
{
    [SerializeField]
    public Image icon;

    [SerializeField]
    public Image disableIcon;

    protected Button button;

    public event Action OnButtonPress;

    protected virtual void Awake()
    {
        button = GetComponent<Button>();
        // Each pointer-down subscribes a one-shot pointer-up listener, and Take(1) ends that
        // listener after the first release.
        button.OnPointerDownAsObservable().SubscribeWithState( button, ( e, btn ) => {
            btn.OnPointerUpAsObservable().Take( 1 ).Subscribe( _ => {
                OnButtonPress?.Invoke();
            } );
        } );
    }

    public void SetIcon( Sprite s )
    {
        icon.sprite = s;
    }

    /// <summary>
    /// Enabling the button restores the icon to full alpha, undoing the dimming applied in
    /// OnDisable.
    /// </summary>
    protected virtual void OnEnable()
    {
        if( icon != null )
        {
            icon.SetAlpha( 1f );
        }
    }

    protected virtual void OnDisable()
    {
        if( icon != null )
        {
            icon.SetAlpha( .32f );
        }
    }
}
