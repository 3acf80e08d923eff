/*
 * Slides a single notification panel down into view, holds it, then slides it back up, on a
 * primary mouse button press or a direct call. The component's enabled flag marks it as busy: it
 * is set while the sequence runs and cleared on completion, so presses during that time are
 * ignored.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class NotificationSystem : MonoBehaviour {

	public static NotificationSystem current;

	public QuestNotification notification;
	public float notificationShowDuration = 0.225f;
	public float notificationHideDuration = 0.195f;
	public float notificationDuration = 1.5f;
 
	void Start () {
	    current = this;
		// Parks the panel one panel-height above its resting point, which is also where the hide
		// tween returns it.
		notification.transform.localPosition = new Vector3 (0,notification.transform.GetComponent<RectTransform>().rect.height,0);		
		notification.enabled = false;
	}
 
	public void Shownotification()
	{
        if (notification.enabled) {
            return;
        }

		notification.enabled =true;  
		float heightOffset = notification.transform.GetComponent<RectTransform>().rect.height;
	
		Tween show = notification.transform.DOLocalMoveY (0, notificationShowDuration).SetEase(Ease.OutCubic);
		Tween hide = notification.transform.DOLocalMoveY (heightOffset, notificationHideDuration).SetEase(Ease.InCubic);
	    Sequence s = DOTween.Sequence();
	    s.Append(show)
	     .AppendInterval(notificationDuration)
	     .Append(hide)
	     .OnComplete(() => {
	         notification.enabled = false;
	     })
	     .Play();
	}	
	
	// Update is called once per frame
	void Update () {
 
		if(Input.GetMouseButtonDown(0))
		{
			Shownotification();
		}
 
	}
 
}
