using System;

/// <summary>
/// Shared tuning values for research, both given in minutes.
/// </summary>
[Serializable]
public class ScenarioResearchParam
{
	public int VIPTimeReduced; // in minutes
	public int skipTimeReduced; // in minutes
}
