using Xunit;

/// <summary>The start: the scene builds, a fresh game begins with the tutorial, frames run cleanly, a quit's save loads at the next start.</summary>
public class StartTests : GameTest
{
	[Fact]
	public void FreshStartShowsTutorialRunsCleanAndQuitSaveLoadsNextStart()
	{
		Assert.True(Game.IsLoaded());
		Runner.Wait(10);
		Assert.Contains("Tap the ground floor", Runner.Print("DialogManager"));
		Assert.Empty(Errors);

		Game.Slime.Slime.Amount = (Number)1234;
		Runner.Quit();
		Restart();
		Runner.Wait(1);
		Assert.Equal(1234.0, Game.Slime.Slime.Amount.ValueD, 0);
		Assert.Empty(Errors);
	}
}
