/*
 * Abstract base for a bird's actions, which subclasses implement with start, replace and
 * timed-update hooks plus state queries.
 */
namespace BirdGame.Birds;

public abstract class BirdAction
{
	protected readonly Bird Bird;

	public abstract void OnStart();
		
	public abstract void OnReplace();

	public abstract void Update(float dt);

	public abstract bool IsFlying();

	public abstract bool ShouldFaceMovementDirection();

        public abstract bool IsAbleToThink();

	/// <summary>
	/// Returns false unless a subclass overrides it.
	/// </summary>
	public virtual bool CanRunWhileMigrating() => false;

	protected BirdAction(Bird bird)
	{
		Bird = bird;
	}
}
