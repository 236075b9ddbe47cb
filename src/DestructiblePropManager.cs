/*
 * Keeps destructible prop states in step across clients, naming each prop by its index in
 * syncedProps. A local change is sent to the other clients as a state and an index. The master
 * client sends a newcomer who has a nickname the state of every prop in one array.
 */
using UnityEngine;


[RequireComponent(typeof(PhotonView))]
public class DestructiblePropManager : Photon.MonoBehaviour {


	[Header("DestructibleProp Manager")]
	[SerializeField]
	public DestructibleProp[] syncedProps;

	public static DestructiblePropManager Instance;


	private void Awake() {
		Instance = this;
	}

	public void ChangeState (byte state, DestructibleProp me) {

		for (int i=0; i<syncedProps.Length; i++){
			if (me && me == syncedProps[i]) {
				photonView.RPC ("ChangeState", PhotonTargets.Others, state, (byte)i);
				break;
			}
		}

	}

	private void SendAll (PhotonPlayer otherPlayer) {
		byte[] states = new byte[syncedProps.Length];
		for (int i=0; i<syncedProps.Length; i++) {
			if (syncedProps[i]) {
				states[i] = (byte)syncedProps[i].currentState;
			} else { 
				// 254 marks a prop that no longer exists; ReceiveAll destroys the matching prop on
				// the receiver.
				states[i] = 254;
			}
		}
		photonView.RPC ("ReceiveAll", otherPlayer, states);
	}

	private void OnPhotonPlayerConnected (PhotonPlayer newPlayer) {
		if (PhotonNetwork.isMasterClient) {
			if (string.IsNullOrEmpty (newPlayer.NickName)) {
				return;
			}
			SendAll (newPlayer);
		}
	}

	[PunRPC]
	private void ChangeState (byte state, byte id) {
		// Ignores indexes outside the array and props already gone.
		if (id < syncedProps.Length && syncedProps [id]) {
			syncedProps [id].SetState ((PropState)state, runParticle: true, runAnim: false);
		}
	}

	[PunRPC]
	private void ReceiveAll (byte[] states) {
		for (int i = 0; i < states.Length && i < syncedProps.Length; i++) {
			if (states[i] == 254) {
				if (syncedProps [i]) {
					Destroy (syncedProps [i].gameObject);
				}
			} else if (syncedProps [i]) {
				syncedProps [i].SetState ((PropState)states [i], runParticle: true, runAnim: false);
			}
		}
	}


}
