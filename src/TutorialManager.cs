using System.Collections;
using UnityEngine;

/// <summary>
/// The offline tutorial's spawn points and flow: TutorialCanvas's steps in turn, from the supply
/// crates through the primary weapon on bot 1 and the secondary on bot 5 to the super weapon,
/// which leaves no bot; the result shows those kills and the money collected.
/// </summary>
public class TutorialManager : MonoBehaviour
{
	public static TutorialManager Instance;

	public Transform playerSpawnPoint;
	public Transform[] npcSpawnPoint;
	public HeliCrashCamera heliCrashCamera;

	[SerializeField]
	Transform[] supplyPoints;

	void Awake()
	{
		Instance = this;
	}

	IEnumerator Start()
	{
		TutorialCanvas canvas = TutorialCanvas.Instance;
		// TutorialCanvas takes each press only in the step that asks for it.
		WeaponButtons.Instance.switchBtn.onClick.AddListener(() => canvas.StopStateHud(TutorialHudState.secondarySelect));
		WeaponButtons.Instance.superWeaponBtn.btn.onClick.AddListener(() => canvas.StopStateHud(TutorialHudState.superWeaponSelect));
		while (CameraSmoothFollow.Instance.tankController == null)
			yield return null;
		yield return NpcSays(NpcText.Welcome);

		canvas.ShowFirstHud();
		for (int i = 0; i < supplyPoints.Length; i++)
			PickupsManager.Instance.AddPickup(PickUpList.money, supplyPoints[i].position);
		while (FindObjectsOfType<PickUpScript>().Length > 0)
			yield return null;

		canvas.SetState(TutorialState.primary);
		while (NpcAlive(1) || canvas.animating)
			yield return null;
		canvas.StopStateHud(TutorialHudState.primaryShoot);

		canvas.SetState(TutorialState.secondary);
		while (NpcAlive(5) || canvas.animating)
			yield return null;
		canvas.StopStateHud(TutorialHudState.secondaryShoot);

		canvas.SetState(TutorialState.superweapon);
		canvas.AnimateThis(new GameObject[] { WeaponButtons.Instance.superWeaponBtn.gameObject });
		while (NpcAlive(0))
			yield return null;

		yield return NpcSays(NpcText.Victory);
		MyProfile.Instance.inGameData.result = MatchResult.win;
		MyProfile.Instance.inGameData.kill = npcSpawnPoint.Length;
		MyProfile.Instance.inGameData.money = CashCounter.cash;
		ResultScreen.data = MyProfile.Instance.inGameData.Clone();
		ResultScreen.Instance.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows the companion's line and waits until the player has read it.
	/// </summary>
	IEnumerator NpcSays(NpcText text)
	{
		bool read = false;
		TutorialCanvas.Instance.HideCallback = () => read = true;
		TutorialCanvas.Instance.ShowNpcText(text);
		while (!read)
			yield return null;
	}

	/// <summary>
	/// Whether bot n (bot ids start at 101, as GamePool.NpcName counts them) is alive; n = 0 asks
	/// for any bot.
	/// </summary>
	bool NpcAlive(int n)
	{
		for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
		{
			NetworkTank tank = GamePool.Instance.networkTank[i];
			if (tank.tankController.npc && !tank.dead && (n == 0 || tank.npcId == 100 + n))
				return true;
		}
		return false;
	}
}
