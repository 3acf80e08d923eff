/*
 * Fills a quest-progress toast with a title, a description, a bar and a "progress/max" label, so 3
 * and 10 show "3/10".
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;

public class QuestNotification : MonoBehaviour
{
	[SerializeField]
	TextMeshProUGUI titleText;
	[SerializeField]
	TextMeshProUGUI descriptionText;
	[SerializeField]
	ResourceBar progressBar;
	[SerializeField]
	TextMeshProUGUI progressText;

	public void UpdateToast(string title, string description, int progress, int progressMax)
	{
		titleText.text = title;
		descriptionText.text = description;
		progressBar.UpdateBar(progress, progressMax);
		progressText.text = string.Format("{0}/{1}", progress, progressMax);
	}
}
