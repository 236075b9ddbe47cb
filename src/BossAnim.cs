using UnityEngine;

/// <summary>
/// The boss's body animation. fire is true while the attack plays, and the boss's gun fires
/// with it.
/// </summary>
public class BossAnim : MonoBehaviour {
	[HideInInspector] public bool fire;

	Animator animator;

	void Awake(){
		animator = GetComponent<Animator>();
	}

	public void Attack(bool attack){
		if(fire == attack) return;
		fire = attack;
		if(animator)
			animator.Play(attack ? "attack" : "walk");
	}
}
