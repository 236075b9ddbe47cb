using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The weapon part of the match HUD: the cooldown bars of the two weapons, the weapon switch and
/// the two tech buttons, the defensive tech and the super weapon (the offensive tech). Each use
/// of a tech costs one of the player's uses of it. A tech won during the match that found its
/// slot taken (extraTech) takes the button of its category until it is used.
/// </summary>
public class WeaponButtons : MonoBehaviour {

	public static WeaponButtons Instance;

	[Header("Weapon Buttons")]
	public CoolDownBar primaryCoolDownBar;
	public CoolDownBar secondayCoolDownBar;
	public Button switchBtn;
	public TechBtn defensiveBtn;
	public TechBtn superWeaponBtn;

	[HideInInspector] public int extraTech = -1;
	[HideInInspector] public bool defensiveBlock;

	bool free;

	void Awake(){
		Instance = this;
		switchBtn.onClick.AddListener(SwitchWeapon);
		defensiveBtn.btn.onClick.AddListener(() => UseTech(defensiveBtn, TechCategory.defensive));
		superWeaponBtn.btn.onClick.AddListener(() => UseTech(superWeaponBtn, TechCategory.offensive));
	}

	void Start(){
		RefreshSuperWeaponBtn(false);
	}

	void SwitchWeapon(){
		TankController tank = CameraSmoothFollow.Instance.tankController;
		if(tank && switchBtn.interactable)
			tank.weaponsController.SwitchWeapon();
	}

	public void InteractabledSwitch(bool interactable){
		switchBtn.interactable = interactable;
	}

	public void ActiveCTA(TechCategory category){
		(category == TechCategory.offensive ? superWeaponBtn : defensiveBtn).cta.SetActive(true);
	}

	/// <summary>
	/// Shows each tech button with its tech and uses left. In the tutorial the super weapon is
	/// given: its button shows and works whatever the uses left.
	/// </summary>
	public void RefreshSuperWeaponBtn(bool tutorial){
		free = tutorial;
		Refresh(defensiveBtn, TechOf(TechCategory.defensive), false);
		Refresh(superWeaponBtn, TechOf(TechCategory.offensive), free);
	}

	void Refresh(TechBtn b, int id, bool given){
		b.gameObject.SetActive(id != -1 || given);
		int uses = Uses(id);
		b.count.text = given ? string.Empty : uses.ToString();
		b.btn.interactable = given || uses > 0;
		if(!b.btn.interactable)
			b.Disable();
	}

	int TechOf(TechCategory category){
		if(extraTech != -1 && Enums.GetTechCategory((Tech)extraTech) == category)
			return extraTech;
		return category == TechCategory.offensive ? MyProfile.Instance.profile.activeOffensive : MyProfile.Instance.profile.activeDefensive;
	}

	static int Uses(int id){
		int uses;
		return MyProfile.Instance.profile.techs.TryGetValue(id, out uses) ? uses : 0;
	}

	/// <summary>
	/// Medkit, shield and EMP act on the vehicle through its ActiveTech RPC; drones, mines and
	/// turrets are spawned for every client. A drone blocks the defensive button until it dies.
	/// The tutorial's given super weapon is the nuke: it destroys every other vehicle.
	/// </summary>
	void UseTech(TechBtn b, TechCategory category){
		int id = TechOf(category);
		bool given = free && category == TechCategory.offensive;
		TankController tank = CameraSmoothFollow.Instance.tankController;
		if(id == -1 && !given || !tank || b.coolDown.coolingDown || (!given && Uses(id) <= 0) || (category == TechCategory.defensive && defensiveBlock))
			return;
		NetworkTank nt = tank.GetComponent<NetworkTank>();
		if(nt.dead) return;

		Tech tech = given ? Tech.nuke : (Tech)id;
		switch(tech){
			case Tech.nuke:
				foreach(NetworkTank other in GamePool.Instance.networkTank.ToArray())
					if(other != nt)
						other.photonView.RPC("AddDamage", PhotonTargets.All, (short)-100, (byte)nt.MyId(), (byte)WeaponType.nuke, Utils.ByteAngle(other.transform.position, tank.transform.position));
				break;
			case Tech.medkit:
			case Tech.shield:
			case Tech.emp:
				nt.photonView.RPC("ActiveTech", PhotonTargets.All, (byte)tech);
				break;
			case Tech.droneMedic:
				Spawn("Tech/DroneMedic", tank, new object[] { (byte)nt.MyId(), PhotonNetwork.time });
				defensiveBlock = true;
				break;
			case Tech.droneSuicide:
				Spawn("Tech/DroneSuicide", tank, new object[] { (byte)nt.MyId(), PhotonNetwork.time });
				defensiveBlock = true;
				break;
			case Tech.mine:
				Spawn("Tech/Mine", tank, new object[] { (byte)nt.MyId() });
				break;
			case Tech.defenseTurret:
				Spawn("Tech/DefenseTurret", tank, new object[] { (byte)nt.MyId() });
				break;
			default:
				return;
		}

		b.cta.SetActive(false);
		if(!given){
			MyProfile.Instance.profile.techs[id] = Uses(id) - 1;
			if(id == extraTech)
				extraTech = -1;
			float lifeTime = Catalog.Instance.GetTech(id).lifeTime;
			if(lifeTime > 0f)
				b.coolDown.StartCoolDown(lifeTime);
		}
		RefreshSuperWeaponBtn(free);
	}

	static void Spawn(string prefab, TankController tank, object[] data){
		PhotonNetwork.Instantiate(prefab, tank.transform.position, tank.transform.rotation, 0, data);
	}
}
