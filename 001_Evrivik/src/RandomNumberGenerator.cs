using System;

/// <summary>
/// The game's shared random source.
/// </summary>
public class RandomNumberGenerator
{
	private static RandomNumberGenerator instance;

	private readonly Random random = new Random();

	public static RandomNumberGenerator Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new RandomNumberGenerator();
			}
			return instance;
		}
	}

	/// <summary>
	/// From min included to max excluded; min when max is not above it.
	/// </summary>
	public int Range(int min, int max)
	{
		return max <= min ? min : random.Next(min, max);
	}

	/// <summary>
	/// From min to max, both included.
	/// </summary>
	public float Range(float min, float max)
	{
		return min + (float)random.NextDouble() * (max - min);
	}
}
