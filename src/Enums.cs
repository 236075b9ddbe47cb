/*
 * Maps each Tech to offensive or defensive; any value not listed as offensive counts as defensive.
 */
using UnityEngine;

public struct Enums {

	public static TechCategory GetTechCategory (Tech tech) {
		switch (tech) {
			case Tech.nuke:
			case Tech.defenseTurret:
			case Tech.godzilla:
			case Tech.abaddon:
			case Tech.ignis:
			case Tech.mine:
				return TechCategory.offensive;
			case Tech.shield:
			case Tech.medkit:
			case Tech.emp:
			case Tech.droneMedic:
			case Tech.droneSuicide:
			default:
				return TechCategory.defensive;
		}
	}

}
