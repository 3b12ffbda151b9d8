/*
 * A tutorial run by TutorialManager: started once, advanced step by step by taps and game events,
 * ended early when the player leaves it.
 */
public interface ITutorial
{
	void Run();

	void AdvanceTutorial();

	void ForceEndTutorial();

	bool IsCompleted();
}
