 /*
  * Serializable plain data holder for challenge settings, with no behaviour of its own.
  */
 using System;
 using UnityEngine;

[Serializable]
public class ChallengeParameters
{
    public bool isActive;
    public int startingDay;
    public int startingHour;
    public int redWarning;
    public int pushNote;
}
