/// <summary>
/// An EpicAttack with no attack animation whose handler always returns false.
/// </summary>
public class NoAttack : EpicAttack {
	protected override string actualAttackAnimation {
		get { return null; }
	}

	protected override bool EpicHandleAttack(GameCharacter target) {
		return false;
	}
}
