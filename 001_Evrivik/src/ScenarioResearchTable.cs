/*
 * Serializable research entry: title, image, coin and ticket costs, duration in minutes, card
 * pack.
 */
using System;

[Serializable]
public class ScenarioResearchTable
{
	public string title;
	public string image;
	public int coin;
	public int ticket;
	public int duration;
	public string cardPackId;
}
