using UnityEngine;

/// <summary>
/// A prop that shells break in steps. The client that hit it tells the others through
/// DestructiblePropManager; a prop never goes back to an earlier state.
/// </summary>
public class DestructibleProp : MonoBehaviour
{
	[SerializeField]
	private int hp = 30;
	[SerializeField]
	private GameObject[] states;
	[SerializeField]
	private ParticleSystem particle;

	[HideInInspector]
	public PropState currentState = PropState.intact;

	private int maxHp;
	private Animator anim;

	private void Awake ()
	{
		maxHp = hp;
		anim = GetComponent<Animator> ();
	}

	public void AddDamage (int damage, bool isMine)
	{
		hp -= damage;
		// Half the hp or less shows the damaged look.
		PropState state = hp <= 0 ? PropState.destroyed : (hp * 2 <= maxHp ? PropState.damaged : PropState.intact);
		if (state > currentState) {
			SetState (state, true, true);
			if (isMine && DestructiblePropManager.Instance) {
				DestructiblePropManager.Instance.ChangeState ((byte)state, this);
			}
		}
	}

	public void SetState (PropState state, bool runParticle, bool runAnim)
	{
		currentState = state;
		for (int i = 0; i < states.Length; i++) {
			states [i].SetActive (i == (int)state);
		}
		if (runParticle && particle) {
			particle.Play ();
		}
		if (runAnim && anim) {
			anim.Play (state.ToString ());
		}
		// A destroyed prop no longer stops shells.
		if (state == PropState.destroyed) {
			GetComponent<Collider> ().enabled = false;
		}
	}
}
