// The data and services the game keeps across scenes, as login leaves them: the catalog, the
// player's profile (which loads the title data and logs in to the game's server, registered first
// with its player's record), the weapon settings, the assets, the loader, the connection state,
// the sharing and the flags. Each keeps itself with DontDestroyOnLoad, so they are built once, in
// this order.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		static void GameData()
		{
			GameServer.CloudScripts.Register();
			Object("Catalog", null, typeof(Catalog), typeof(VehicleUpgradeTransform));
			Object("MyProfile", null, typeof(MyProfile));
			Object("WeaponsData", null, typeof(WeaponsData));
			Object("AssetsDownloader", null, typeof(AssetsDownloader)).GetComponent<AssetsDownloader>().mapsData = new[]
			{
				new MapData { name = "desert", tier = 1, chance = 1f, loaded = true },
				new MapData { name = "arctic", tier = 1, chance = 1f, loaded = true }
			};
			Object("LoaderScreen", null, typeof(LoaderScreen));
			Object("NetworkSetup", null, typeof(NetworkSetup), typeof(ConnectionStatus));
			Object("FacebookMgr", null, typeof(FacebookMgr));
			Object("FlagsDictionary", null, typeof(FlagsDictionary));
		}
	}
}
