/// <summary>
/// Abstract lifecycle for an enemy effect: attach, step by a time delta, detach.
/// </summary>
public abstract class EnemyBuff
{
	public abstract bool Assign(EnemyController target);

	public abstract bool Update(EnemyController target, float deltaTime);

	public abstract void Unassign(EnemyController target);
}
