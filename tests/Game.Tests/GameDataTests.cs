/*
 * Checks the game's data lookups and helper maths against fixed expected values. xUnit builds a
 * new instance for each test, so the constructor loads the hangar scene afresh every time, and
 * Catalog, WeaponsData, Utils and FlagsDictionary are read from a freshly loaded state.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class GameDataTests : SceneTest
	{
		public GameDataTests() { Load("hangar"); }

		[Fact]
		public void WeaponSettingsFollowTheVehicleStats()
		{
			// The new player's tank at fire power 3 and supply 2 of 3.
			UIStats stats = Catalog.Instance.GetVehicleStats(3, 2, 0, 0, 0, Catalog.Instance.GetFirstVehicle(), -1, -1);
			WeaponSettings cannon = WeaponsData.Instance.GetSetting(WeaponType.cannon, stats);
			Assert.Equal(40f, cannon.damage);
			Assert.Equal(1, cannon.burst);
			// Precision 3 compares the delay and wait times rounded to three decimals.
			Assert.Equal(0.176f, cannon.delay, 3);
			Assert.Equal(1.331f, cannon.wait, 3);
			// Read with no stats, the spread gun gives a flat 8 damage.
			Assert.Equal(8f, WeaponsData.Instance.GetSetting(WeaponType.spreadGun).damage);
		}

		[Fact]
		public void UtilsReadTheTitleDataTablesAndFormat()
		{
			// The level changes between 99 and 100. The casts to int compare whatever numeric type
			// these lookups return.
			Assert.Equal(1, (int)Utils.GetLevel(99));
			Assert.Equal(2, (int)Utils.GetLevel(100));
			Assert.Equal(10, (int)Utils.GetRank(20000));
			Assert.Equal(3, (int)Utils.GetVipLevel(500));
			// Whole numbers get comma grouping, a fractional double keeps two decimals (1234.5
			// gives 1,234.50), and a whole double prints without decimals.
			Assert.Equal("1,234,567", Utils.GetFormattedNumber(1234567UL));
			Assert.Equal("1,234.50", Utils.GetFormattedNumber(1234.5));
			Assert.Equal("5", Utils.GetFormattedNumber(5.0));
		}

		[Fact]
		public void ByteAnglesEncodeTheDirectionToTheTarget()
		{
			// From the origin, the direction right encodes to 127. Forward from (1,1,1) encodes to
			// 191, and 191 must decode back to within 0.01 of forward.
			Assert.Equal(127, Utils.ByteAngle(Vector3.zero, Vector3.right));
			Assert.Equal(191, Utils.ByteAngle(Vector3.one, Vector3.one + Vector3.forward * 3f));
			Vector3 back = Utils.ByteAngleVector(191);
			Assert.True(Vector3.Distance(Vector3.forward, back) < 0.01f);
		}

		[Fact]
		public void OnWaterAsksTheGroundLayerBelow()
		{
			// The water box is 10 by 1 by 10 at the origin. The floor sits at x = 20 with its
			// collider's default size, and both are on layer 17.
			GameObject water = new GameObject("Water", typeof(BoxCollider)) { tag = "water", layer = 17 };
			water.GetComponent<BoxCollider>().size = new Vector3(10f, 1f, 10f);
			GameObject floor = new GameObject("Floor", typeof(BoxCollider)) { tag = "floor", layer = 17 };
			floor.transform.position = new Vector3(20f, 0f, 0f);
			// One unit up is above the water box's top face, which is at half its height, 0.5.
			// Above the floor, or at x = 40 where nothing lies below, the answer must be false.
			Assert.True(Utils.OnWater(Vector3.zero + Vector3.up));
			Assert.False(Utils.OnWater(new Vector3(20f, 1f, 0f)));
			Assert.False(Utils.OnWater(new Vector3(40f, 1f, 0f)));
		}
	}
}
