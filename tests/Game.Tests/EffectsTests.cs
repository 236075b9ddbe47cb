using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class EffectsTests : SceneTest
	{
		// The tutorial's message panel, shown.
		static GameObject ShownTutorialMessage()
		{
			Load("tutorial");
			// Transform.Find matches only a direct child of the canvas named TutorialMsg. If there
			// is none it returns null, and reading gameObject from it throws.
			GameObject go = Object.FindObjectOfType<Canvas>().transform.Find("TutorialMsg").gameObject;
			go.SetActive(true);
			return go;
		}

		[Fact]
		public void BuoyBobsWithinItsRange()
		{
			Load("match");
			Transform buoy = Find<UpDownPong>("Buoy").transform;
			// Both bounds start at 0, so the asserts require the buoy to actually reach -0.5 and
			// 0.5 within 100 steps. A bob that stayed above zero would still leave low at 0 and
			// fail.
			float low = 0f, high = 0f;
			for (int i = 0; i < 100; i++)
			{
				EngineHost.Step();
				low = Mathf.Min(low, buoy.localPosition.y);
				high = Mathf.Max(high, buoy.localPosition.y);
			}
			// Precision 3 rounds both values to three decimals, so for example -0.4996 still
			// counts as -0.5.
			Assert.Equal(-0.5f, low, 3);
			Assert.Equal(0.5f, high, 3);
		}

		[Fact]
		public void FlagKeepsItsPinnedAxis()
		{
			Load("match");
			Transform flag = Find<EdgeFixedRotation>("Flag").transform;
			flag.rotation = Quaternion.Euler(30f, 45f, 0f);
			EngineHost.Step();
			// Vector3 == passes when the squared difference is under about 1e-10. After one step
			// the 30 degree tilt on x must be gone while the 45 degree yaw stays.
			Assert.True(new Vector3(0f, 45f, 0f) == flag.eulerAngles);
		}

		[Fact]
		public void WakeEmitsByDistanceTravelled()
		{
			Load("match");
			TrailEmitter wake = Find<TrailEmitter>("Wake");
			// Two units forward must yield 8 particles in one step, which is four per unit
			// travelled.
			wake.transform.position += Vector3.forward * 2f;
			EngineHost.Step();
			Assert.Equal(8, wake.GetComponent<ParticleSystem>().emitted);
			// A jump leaves no particles across the gap.
			wake.transform.position += Vector3.forward * 20f;
			EngineHost.Step();
			wake.transform.position += Vector3.forward;
			EngineHost.Step();
			Assert.True(Vector3.Distance(wake.transform.position, wake.GetComponent<ParticleSystem>().lastEmitPosition) < 1f);
			// A trail left at its default rate emits nothing while it stands still.
			ParticleSystem still = new GameObject("Trail", typeof(ParticleSystem), typeof(TrailEmitter)).GetComponent<ParticleSystem>();
			EngineHost.Step(3);
			Assert.Equal(0, still.emitted);
		}

		[Fact]
		public void ShineShowsItsFramesInTurnAndRestsOnTheLast()
		{
			Load("hangar");
			Image image = Find<ShineAnimation>("StoreShine").GetComponent<Image>();
			// After 0.2 s the image must show the sprite named shine2 while hidden, and after
			// another second it must be enabled again.
			EngineHost.Run(0.2f);
			Assert.Equal("shine2", image.sprite.name);
			Assert.False(image.enabled);
			EngineHost.Run(1f);
			Assert.True(image.enabled);
		}

		[Fact]
		public void FlagsLoadFromResources()
		{
			Load("hangar");
			// The flags are keyed by country code, and the entry for US holds an object of the
			// same name.
			Assert.Equal("US", FlagsDictionary.Instance.flags["US"].name);
		}

		[Fact]
		public void CounterSumsQuickGainsIntoOnePopupThenCountsUp()
		{
			Load("match");
			// Both gains come in the same frame with no step between them, so the popup must read
			// their sum, +15. After 3 s the popup is inactive and the total has reached 15.
			FuelCounter.Instance.Add(10);
			FuelCounter.Instance.Add(5);
			Text added = Find<Text>("FuelAdded");
			Assert.Equal("+15", added.text);
			EngineHost.Run(3f);
			Assert.False(added.gameObject.activeSelf);
			Assert.Equal("15", Text("FuelTotal"));
		}

		[Fact]
		public void TutorialMessageShowsTextBesideItsIcon()
		{
			TutorialMsg msg = ShownTutorialMessage().GetComponent<TutorialMsg>();
			// With ticket set, the text goes to the label named Left. The label named Centered
			// must not be found at all.
			msg.ShowText("Collect the ticket", ticket: true);
			Assert.Equal("tutorial_text", msg.GetComponent<Animator>().state);
			Assert.Equal("Collect the ticket", Text("Left"));
			Assert.Null(Find<Text>("Centered"));
		}

		[Fact]
		public void ForcedHideWinsOverARunningFadeIn()
		{
			GameObject go = ShownTutorialMessage();
			FadeScript fade = go.GetComponent<FadeScript>();
			// The forced hide comes right after the fade-in starts; after 0.5 s the child text
			// must still be fully transparent.
			fade.Fade(true);
			fade.ShowForce(false);
			EngineHost.Run(0.5f);
			// Passing true includes inactive children, so the text is found even if the hide
			// deactivated its object.
			Assert.Equal(0f, go.GetComponentInChildren<Text>(true).color.a);
		}

		[Fact]
		public void FadeOutHidesThePanel()
		{
			GameObject go = ShownTutorialMessage();
			// Once the 0.5 s fade-out has run, the panel object itself must be inactive, not just
			// transparent.
			go.GetComponent<FadeScript>().Fade(false);
			EngineHost.Run(0.5f);
			Assert.False(go.activeSelf);
		}
	}
}
