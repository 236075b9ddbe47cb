using UnityEngine;

/// <summary>
/// The camera that shows the helicopter crash in the tutorial. Enabling its Animator plays the
/// crash; deployed is set when it ends, crashTime seconds later, and the Animator stops.
/// </summary>
[RequireComponent(typeof(Animator))]
public class HeliCrashCamera : MonoBehaviour
{
	[HideInInspector]
	public bool deployed;

	[SerializeField]
	float crashTime = 3f;

	Animator anim;
	float timer;

	void Awake()
	{
		anim = GetComponent<Animator>();
	}

	void Update()
	{
		if (!anim.enabled)
			return;
		timer += Time.deltaTime;
		if (timer >= crashTime)
		{
			timer = 0f;
			anim.enabled = false;
			deployed = true;
		}
	}
}
