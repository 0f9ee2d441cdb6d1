/*
 * Shows one influence type's out-area and minimap overlays on a player's influencing structures,
 * with reference-counted enabling. The first Enable shows overlays on the current structures of
 * that type and subscribes to add and remove events, so structures that appear or vanish later are
 * shown or hidden too. The Disable that brings the count back to zero unsubscribes and hides the
 * overlays again. Disable calls made at zero are ignored.
 */
using UnityEngine;

public class PlayerStructuresInfluenceEffectController
{
	/// <summary>
	/// Number of unmatched Enable calls; overlays stay visible while it is one or more.
	/// </summary>
	private int activeCount;
	
	public PlayerStructuresInfluenceEffectController(PlayerStructures playerStructures, StructureInfluenceType influenceType)
	{
		this.activeCount = 0;
		this.playerStructures = playerStructures;
		this.influenceType = influenceType;
	}

	public bool active => this.activeCount >= 1;
	
	public StructureInfluenceType influenceType { get; private set; }
	
	private PlayerStructures playerStructures;
	
	public void Enable()
	{
		this.activeCount ++;
		// Only the 0 to 1 step shows overlays and subscribes, so nested Enable calls never attach
		// the handlers twice.
		if(this.activeCount==1)
		{
			foreach(var structure in playerStructures.InfluencingStructuresWithType(this.influenceType))
			{
				structure.ShowInfluenceOutArea(this.influenceType);
				structure.ShowMinimapInfluence(this.influenceType);
			}
			playerStructures.influencingStructuresStructureAdded += PlayerStructures_influencingStructuresStructureAdded;
			playerStructures.influencingStructuresStructureRemoved += PlayerStructures_influencingStructuresStructureRemoved;
		}
	}

	void PlayerStructures_influencingStructuresStructureAdded(PlayerStructures playerStructures, StructureInfluenceType type, StructureController structure)
	{
		if (this.active && type == this.influenceType)
		{
			structure.ShowInfluenceOutArea(this.influenceType);
			structure.ShowMinimapInfluence(this.influenceType);
		}
	}

	void PlayerStructures_influencingStructuresStructureRemoved(PlayerStructures playerStructures, StructureInfluenceType type, StructureController structure)
	{
		if (this.active && type == this.influenceType)
		{
			structure.HideInfluenceOutArea(this.influenceType);
			structure.HideMinimapInfluence();
		}
	}
	
	public void Disable()
	{
		if(this.activeCount > 0)
		{
			this.activeCount --;
			// Example: Enable, Enable, Disable leaves the count at 1 with overlays still shown; a
			// second Disable reaches 0 and hides them.
			if(this.activeCount==0)
			{
				playerStructures.influencingStructuresStructureAdded -= PlayerStructures_influencingStructuresStructureAdded;
				playerStructures.influencingStructuresStructureRemoved -= PlayerStructures_influencingStructuresStructureRemoved;
				foreach(var structure in playerStructures.InfluencingStructuresWithType(this.influenceType))
				{
					structure.HideInfluenceOutArea(this.influenceType);
					structure.HideMinimapInfluence();
				}
				
			}
		}
	}
}
