// Stand-in for Photon PUN classic's PhotonView and its companions (not the library): view ids and
// ownership, RPC, Photon.MonoBehaviour, [PunRPC], PhotonMessageInfo, PhotonStream, PhotonTargets.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum PhotonTargets
{
	All = 0,
	Others = 1,
	AllBuffered = 3,
	AllViaServer = 5
}

public enum OwnershipOption
{
	Fixed,
	Takeover
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute {}

public struct PhotonMessageInfo
{
	readonly int timeInt;

	public PhotonMessageInfo(int timestamp)
	{
		timeInt = timestamp;
	}

	public double timestamp { get { return (uint)timeInt / 1000.0; } }
}

public class PhotonStream
{
	readonly bool write;

	public PhotonStream(bool write)
	{
		this.write = write;
	}

	public bool isWriting { get { return write; } }

	/// <summary>
	/// Serialize has an empty body in this stub, so the float is neither written nor read, while in
	/// PUN it writes the value when isWriting and otherwise replaces it with the next value
	/// received.
	/// </summary>
	public void Serialize(ref float obj)
	{
	}
}

public class PhotonView : UnityEngine.MonoBehaviour
{
	[SerializeField] int viewIdField;
	public int ownerId;
	public int instantiationId;
	public OwnershipOption ownershipTransfer = OwnershipOption.Fixed;
	// Components whose OnPhotonSerializeView runs while this client owns the view (the host sets them).
	public List<Component> ObservedComponents;

	public object[] instantiationData { get; internal set; }

	public int viewID
	{
		get { return viewIdField; }
		set { ownerId = value / PhotonNetwork.MAX_VIEW_IDS; viewIdField = value; }
	}

	public PhotonPlayer owner { get { return PhotonPlayer.Find(ownerId); } }

	bool isOwnerActive { get { return ownerId != 0 && PhotonPlayer.Find(ownerId) != null; } }

	public bool isMine
	{
		get { return ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient); }
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.RPC(this, methodName, target, null, parameters);
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		PhotonNetwork.RPC(this, methodName, null, targetPlayer, parameters);
	}

	void Awake()
	{
		if (viewID != 0) PhotonNetwork.views[viewID] = this;
	}

	void OnDestroy()
	{
		PhotonView registered;
		if (PhotonNetwork.views.TryGetValue(viewID, out registered) && registered == this) PhotonNetwork.views.Remove(viewID);
	}

	public override string ToString()
	{
		return "View (" + viewID + ") on " + (gameObject != null ? gameObject.name : "null") + (ownerId == 0 ? " (scene)" : "");
	}
}

public static class Extensions
{
	public static PhotonView GetPhotonView(this GameObject go)
	{
		return go.GetComponent<PhotonView>();
	}
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		PhotonView pvCache;

		public PhotonView photonView
		{
			get
			{
				if (pvCache == null) pvCache = GetComponent<PhotonView>();
				return pvCache;
			}
		}
	}
}
