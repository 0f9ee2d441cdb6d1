using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Stores statistics about Players resources and structures every amount of time for displaying on a graph.
/// </summary>
public class Statistics : MonoBehaviour, ISaveLoad {
	public event Action OnDataChanged;

	/// <summary>
	/// Starts fresh buffers of 20 slots; on load the saved arrays replace them, and recording
	/// resumes in OnLoadFinished instead of here.
	/// </summary>
	public void Init(bool gameLoading)
	{
		Population = new int[20];
		Structures = new int[20]; // maps does not exceed 900-1000 secs or 16-17 minutes (resulting in 17-ish elements)
		dataCount = 0;
		if(!gameLoading) {
			StartCoroutine (StatisticsCoroutine ());
		}
	}

	/// <summary>
	/// Array of statistics for the player's population count (nth element corresponds to (n+1)*60 seconds into the level).
	/// </summary>
	public int[] Population {
		get;
		private set;
	}

	/// <summary>
	/// Array of statistics for the player's structure count (nth element corresponds to (n+1)*60 seconds into the level).
	/// </summary>
	public int[] Structures {
		get;
		private set;
	}

	public int dataCount {
		get;
		private set;
	}

	private void AddStatistics(int population, int structures)
	{
		// Doubling keeps appends amortised constant; a level past 20 minutes grows 20 to 40 slots.
		if (dataCount == Population.Length)
			DoubleArraySizes ();

		Population[dataCount] = population;
		Structures[dataCount] = structures;

		dataCount++;
	}

	private void DoubleArraySizes()
	{
		int[] population = new int[Population.Length * 2];
		int[] structures = new int[Structures.Length * 2];

		// Only the first dataCount slots hold samples; slots after them stay zero and readers must
		// stop at dataCount.
		Array.Copy (Population, population, Population.Length);
		Array.Copy (Structures, structures, Structures.Length);
		Population = population;
		Structures = structures;
	}

	IEnumerator StatisticsCoroutine()
	{
		while (true) {
			// When it is time to record (every minute), record.
			if ((dataCount+1) * 60 <= GameLogic.instance.playTime) {
				AddStatistics (GameLogic.instance.player.resources.population, GameLogic.instance.player.structures.structuresCount);
				if (OnDataChanged != null) {
					OnDataChanged ();
				}
			} 
			else { // Wait until it is time to record.
				// Sleeps only the remaining gap, e.g. dataCount 2 at playTime 150 waits 30
				// seconds.
				yield return new WaitForSeconds ((float)((dataCount+1) * 60 - GameLogic.instance.playTime));
				// Disable the coroutine if the game is loading/saving.
				if (GameLogic.isLoadingSaving) {
					// Holds the loop while a save or load runs so a sample cannot be taken
					// mid-operation.
					yield return new WaitWhileLoadingSaving ();
				}
			}
		}
	}

	public void SaveGame( ISaveLoadContext ctx ) {
		ctx.Custom("Population", Population);
		ctx.Custom("Structures", Structures);
		// dataCount is stored because the arrays carry unused trailing slots beyond it.
		ctx.Custom("dataCount", dataCount);
	}

	public void LoadGame( ISaveLoadContext ctx ) {
		Population = (int[])ctx.Custom("Population");
		Structures = (int[])ctx.Custom("Structures");
		dataCount = (int)ctx.Custom("dataCount");
	}

	public void OnLoadFinished() {
		StartCoroutine (StatisticsCoroutine ());
	}
}
