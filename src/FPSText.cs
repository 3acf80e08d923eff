/*
 * Shows a frame-time and frame-rate readout in a TextMeshPro label, measuring in real time and
 * averaging over a window of updateInterval seconds instead of per frame.
 */
using System.Text;
using UnityEngine;
using TMPro;

public class FPSText : MonoBehaviour
{
	private TextMeshProUGUI tmp;
	private StringBuilder sb;
	private string format;
	private double lastInterval;
	private int frames;
	private float fps;

	//The update interval, every X seconds the FPS text will update
	public float updateInterval = 0.5f;

	void Awake()
	{
		tmp = GetComponent<TextMeshProUGUI>();
		sb = new StringBuilder(64);
		format = "{0:0.0} ms ({1:0.} fps)";
	}

	void Start()
	{
		lastInterval = Time.realtimeSinceStartup;
		frames = 0;
	}
	
	void Update()
	{
		++frames;
		float curTime = Time.realtimeSinceStartup;
		if (curTime > lastInterval + updateInterval)
		{
			// This averages over the window: 30 frames in 0.5 s give 60 fps, which is shown as
			// "16.7 ms (60 fps)".
			fps = (float)(frames / (curTime - lastInterval));
			frames = 0;
			lastInterval = curTime;

			//Update FPS text
			sb.Length = 0;
			sb.AppendFormat(format, 1000f / fps, fps);
			tmp.SetText(sb);
		}
	}
}
