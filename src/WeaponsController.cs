using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The vehicle's weapons: which one is active, the layers they aim through, and the fire-rate and
/// damage modifiers of boosts and EMP.
/// </summary>
public class WeaponsController : MonoBehaviour {

	[HideInInspector] public WeaponBase activeWeapon;
	[HideInInspector] public NetworkTank networkTank;
	[HideInInspector] public LayerMask weaponShootLayers;
	[HideInInspector] public ObscuredFloat bulletDelayMod = 1f;
	[HideInInspector] public ObscuredFloat damageMultiMod = 1f;

	TankController tankController;
	WeaponBase primary, secondary, extra;
	ObscuredFloat delayBoost = 1f, empMod = 1f;

	void Awake(){
		networkTank = GetComponent<NetworkTank>();
		tankController = GetComponent<TankController>();
	}

	/// <summary>
	/// Runs once the model has handed its turrets to the weapons. The weapons that the catalog gives
	/// this vehicle, and the spread gun kept for pickups, are switched on; the primary one is active.
	/// </summary>
	public void Setup(){
		VehicleData data = Catalog.Instance.GetVehicle(tankController.vehicleId);
		WeaponBase[] weapons = GetComponents<WeaponBase>();
		for(int i = 0; i < weapons.Length; i++){
			if(weapons[i].type == data.primaryWeapon)
				primary = weapons[i];
			else if(weapons[i].type == data.secondaryWeapon)
				secondary = weapons[i];
			else if(weapons[i].type == WeaponType.spreadGun)
				extra = weapons[i];
			else
				continue;
			weapons[i].enabled = true;
		}
		SetShootLayers(tankController.underBridge);
		Activate(primary ? primary : secondary);
		if(networkTank.IsMineAndNotNpc && WeaponIndicator.Instance)
			WeaponIndicator.Instance.weaponController = this;
	}

	void Activate(WeaponBase weapon){
		if(activeWeapon)
			activeWeapon.Deactivate();
		activeWeapon = weapon;
		if(weapon)
			weapon.Activate();
	}

	public void SwitchWeapon(){
		if(activeWeapon == extra)
			Activate(primary ? primary : secondary);
		else if(primary && secondary)
			Activate(activeWeapon == primary ? secondary : primary);
	}

	/// <summary>
	/// A pickup's weapon (weaponId 110 is the spread gun) takes the place of the active weapon
	/// until the next switch.
	/// </summary>
	public void AddExtraWeapon(int weaponId){
		if(extra && activeWeapon != extra)
			Activate(extra);
	}

	public void SetShootLayers(bool underBridge){
		if(underBridge){
			weaponShootLayers = GameParams.Instance.waterUnderBridge;
			return;
		}
		switch(tankController.vehicleType){
			case VehicleType.ground:
				weaponShootLayers = GameParams.Instance.groundShootMask;
				break;
			case VehicleType.water:
				weaponShootLayers = GameParams.Instance.waterShootMask;
				break;
			case VehicleType.sky:
				weaponShootLayers = GameParams.Instance.skyShootMask;
				break;
		}
	}

	public void UnderBridge(){
		if(primary) primary.UnderBridge();
		if(secondary) secondary.UnderBridge();
		if(extra) extra.UnderBridge();
		SetShootLayers(true);
	}

	public void NotUnderBridge(){
		if(primary) primary.NotUnderBridge();
		if(secondary) secondary.NotUnderBridge();
		if(extra) extra.NotUnderBridge();
		SetShootLayers(false);
	}

	public void Dead(){
		if(primary) primary.Dead();
		if(secondary) secondary.Dead();
		if(extra) extra.Dead();
	}

	public CurrentPowerUp PowerUpState(){
		if(damageMultiMod > 1f)
			return CurrentPowerUp.damage;
		if(delayBoost < 1f)
			return CurrentPowerUp.haste;
		return CurrentPowerUp.none;
	}

	public void BulletDelayBoostPicked(float mod, float time){
		delayBoost = mod;
		bulletDelayMod = delayBoost * empMod;
		PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.bulletDelayMulti, time);
		if(networkTank.IsMineAndNotNpc)
			PowerUpUI.Instance.AddPowerUp(PlayerState.bulletDelayMulti, time);
		CancelInvoke("BulletDelayReset");
		Invoke("BulletDelayReset", time);
	}

	void BulletDelayReset(){
		delayBoost = 1f;
		bulletDelayMod = delayBoost * empMod;
	}

	public void DamageBoostPicked(){
		float time = PickUps.pickups[PickUpList.damageMulti].time;
		damageMultiMod = PickUps.pickups[PickUpList.damageMulti].mod;
		PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.damageMulti, time);
		if(networkTank.IsMineAndNotNpc)
			PowerUpUI.Instance.AddPowerUp(PlayerState.damageMulti, time);
		CancelInvoke("DamageReset");
		Invoke("DamageReset", time);
	}

	void DamageReset(){
		damageMultiMod = 1f;
	}

	/// <summary>
	/// The fire rate is multiplied by amount for the duration, so every delay is divided by it.
	/// </summary>
	public void EMPAffect(float amount, float duration){
		empMod = 1f / amount;
		bulletDelayMod = delayBoost * empMod;
		CancelInvoke("EMPReset");
		Invoke("EMPReset", duration);
	}

	void EMPReset(){
		empMod = 1f;
		bulletDelayMod = delayBoost * empMod;
	}
}
