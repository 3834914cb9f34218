/*
 * Declares a test class marked for runtime unit testing, with one runtime test.
 */
namespace BirdGame.Tests;

[RuntimeUnitTestClass]
public class ProfanityFilterAllowListTests {
	[RuntimeTest]
	public void ConfirmAllInGameTextIsNotCensorable() {
	}
}
