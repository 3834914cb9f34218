/*
 * Drives the first-person arms. It reports a non-third-person mode and a fixed mouth offset for
 * the base class's arm setup. Each call to UpdateArmBop sways the arms root along a looping path
 * whose size follows a bob intensity that grows with movement speed and drains while standing
 * still.
 */
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Player;

public partial class PlayerFirstPersonVisuals : PlayerVisuals
{
	private readonly CachedNode<PlayerArms> _arms = new("ArmsRoot/Arms");
	private readonly CachedNode<Node3D> _armsRoot = new("ArmsRoot");

	private float _headBobTimer;
	private ClampedFloat _bobIntensityStrength = new (0, 1);
	
	public override PlayerArms Arms => _arms.Get(this);

	protected override bool IsThirdPerson() => false;

	protected override Vector3 GetMouthPosition() => new Vector3(0, -0.40f, 0);

	public void UpdateArmBop(float effectiveSpeed, float dt)
	{
        // The phase advances with speed. For example, effectiveSpeed 1 and dt 0.1 add 0.325.
        _headBobTimer += dt * 3.25f * effectiveSpeed;
        
        var strength = 0.015f * (float)_bobIntensityStrength;

        // X runs at half the phase of Y, so the arms trace a figure-eight: one side-to-side sweep
        // for every two up-and-down bobs.
        _armsRoot.Get(this).Position = new Vector3(
            Mathf.Cos(_headBobTimer / 2f) * strength, 
            Mathf.Sin(_headBobTimer) * strength, 
            0);

        _bobIntensityStrength += effectiveSpeed;
        if (effectiveSpeed == 0)
        {
	        // With no speed, intensity drains by 10 times dt. Once it reads exactly 0, the phase
	        // resets so the next bob starts from zero.
	        _bobIntensityStrength -= dt * 10f;
	        if ((float)_bobIntensityStrength == 0)
	        {
		        _headBobTimer = 0;
	        }
        }
	}
}
