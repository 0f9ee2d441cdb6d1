/*
 * Slows one enemy and fades in a freeze material while a timed freeze lasts. Assign binds the
 * enemy and shows the material at zero strength. InitParameters or UpdateParameters then scale
 * duration and strength by the enemy's freezeModifier and call Update with zero delta so the slow
 * applies at once. Each Update counts down, shapes the reduction with a settings curve, and pushes
 * it to the enemy's speed and the material's alpha. Unassign restores full speed and removes the
 * material, and SaveGame/LoadGame carry the countdown across saves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyBuffFreeze : EnemyBuff, ISaveLoad
{
	[Serializable]
	public struct Parameters
	{
		public float time;

		public float speedReductionRatio;
	}

	private EnemyController enemy;

	/// <summary>
	/// Tinted by UpdateFreezeEffect and cleared in HideFreezeEffect, so it holds entries only while
	/// the effect is shown.
	/// </summary>
	private List<Material> freezeMaterials = new List<Material>();

	private Material prototypeFreezeMaterial;

	private bool freezeMaterialShown;

	private Parameters parameters;

	/// <summary>
	/// Upper bound on any reduction, and also the reduction at which the material alpha reaches 1.
	/// </summary>
	private const float MAX_SPEED_REDUCTION_RATIO = 0.9f;

	public float timeLeft { get; private set; }

	public float speedReductionRatio { get; private set; }

	public override bool Assign(EnemyController enemy)
	{
		this.enemy = enemy;
		prototypeFreezeMaterial = enemy.enemySettings.commonEnemySettings.freezeEffectMaterial;
		ShowFreezeEffect();
		// Zero time means Update does nothing until InitParameters or UpdateParameters sets a
		// duration.
		timeLeft = 0f;
		speedReductionRatio = 0f;
		return true;
	}

	public override bool Update(EnemyController enemy, float deltaTime)
	{
		// The parameters.time check keeps the progress division below from dividing by zero.
		if (timeLeft > 0f && parameters.time > 0f)
		{
			timeLeft -= deltaTime;
			timeLeft = Mathf.Max(timeLeft, 0f);
			// Progress runs from 0 at the start to 1 at expiry; with time 4 and timeLeft 1 it is
			// 0.75.
			float progress = 1f - timeLeft / parameters.time;
			speedReductionRatio = parameters.speedReductionRatio * enemy.enemySettings.commonEnemySettings.freezeEffectAffectRatio.Evaluate(progress);
			enemy.SetSpeedRatio(1f - speedReductionRatio);
			UpdateFreezeEffect(speedReductionRatio);
			return true;
		}
		// False means the freeze has run out; Update has left the speed and alpha at their last
		// values.
		return false;
	}

	public override void Unassign(EnemyController enemy)
	{
		enemy.SetSpeedRatio(1f);
		// Alpha is cleared before HideFreezeEffect empties freezeMaterials, or the materials would
		// never be reset.
		UpdateFreezeEffect(0f);
		timeLeft = 0f;
		speedReductionRatio = 0f;
		HideFreezeEffect();
		this.enemy = null;
	}

	public void InitParameters(Parameters parameters)
	{
		// Reads enemy, so Assign must run first.
		float freezeModifier = enemy.enemySettings.freezeModifier;
		// The cap sits halfway between the base ratio and 1, and never above 0.9. For 0.5 it is
		// 0.75, so with modifier 2 the scaled 1.0 clamps to 0.75.
		float speedReductionRatioCap = Mathf.Min(parameters.speedReductionRatio + (1f - parameters.speedReductionRatio) / 2f, MAX_SPEED_REDUCTION_RATIO);
		this.parameters.time = parameters.time * freezeModifier;
		this.parameters.speedReductionRatio = Mathf.Clamp(parameters.speedReductionRatio * freezeModifier, 0f, speedReductionRatioCap);
		timeLeft = this.parameters.time;
		speedReductionRatio = this.parameters.speedReductionRatio;
		Update(enemy, 0f);
	}

	public void UpdateParameters(Parameters parameters)
	{
		float freezeModifier = enemy.enemySettings.freezeModifier;
		float speedReductionRatioCap = Mathf.Min(parameters.speedReductionRatio + (1f - parameters.speedReductionRatio) / 2f, MAX_SPEED_REDUCTION_RATIO);
		// Stacking keeps the longer of the remaining time and the new scaled duration, and the
		// countdown restarts from it, so curve progress goes back to 0.
		this.parameters.time = Mathf.Max(timeLeft, parameters.time * freezeModifier);
		float newSpeedReductionRatio = parameters.speedReductionRatio * freezeModifier;
		// Keeps the stronger of the current curve-shaped reduction and the new clamped one.
		this.parameters.speedReductionRatio = Mathf.Max(speedReductionRatio, Mathf.Clamp(newSpeedReductionRatio, 0f, speedReductionRatioCap));
		timeLeft = this.parameters.time;
		speedReductionRatio = this.parameters.speedReductionRatio;
		Update(enemy, 0f);
	}

	private void UpdateFreezeEffect(float speedReductionRatio)
	{
		for (int i = 0; i < freezeMaterials.Count; i++)
		{
			Material material = freezeMaterials[i];
			Color color = material.color;
			// Alpha scales linearly with the reduction, so 0.45 gives 0.5.
			color.a = Mathf.Clamp01(speedReductionRatio / MAX_SPEED_REDUCTION_RATIO);
			material.color = color;
		}
	}

	private void ShowFreezeEffect()
	{
		if (enemy != null && !freezeMaterialShown)
		{
			// The flag is set even with no prototype material, so a second call does not retry.
			freezeMaterialShown = true;
			if (prototypeFreezeMaterial != null)
			{
				enemy.AddMaterial(prototypeFreezeMaterial, freezeMaterials);
				UpdateFreezeEffect(0f);
			}
		}
	}

	private void HideFreezeEffect()
	{
		if (enemy != null && freezeMaterialShown)
		{
			freezeMaterialShown = false;
			if (prototypeFreezeMaterial != null)
			{
				enemy.RemoveMaterial(prototypeFreezeMaterial);
				freezeMaterials.Clear();
			}
		}
	}

	public void SaveGame(ISaveLoadContext ctx)
	{
		ctx.Custom("timeLeft", timeLeft);
		ctx.Custom("enemy", enemy);
		ctx.Custom("parameters", parameters);
	}

	public void LoadGame(ISaveLoadContext ctx)
	{
		// speedReductionRatio is not saved; the Update call below rebuilds it from timeLeft and
		// parameters.
		timeLeft = (float)ctx.Custom("timeLeft");
		enemy = (EnemyController)ctx.Custom("enemy", enemy);
		parameters = (Parameters)ctx.Custom("parameters");
		// An expired freeze restores no visuals; the enemy keeps whatever speed ratio it already
		// has.
		if (timeLeft > 0f)
		{
			prototypeFreezeMaterial = enemy.enemySettings.commonEnemySettings.freezeEffectMaterial;
			ShowFreezeEffect();
			Update(enemy, 0f);
		}
	}
}
