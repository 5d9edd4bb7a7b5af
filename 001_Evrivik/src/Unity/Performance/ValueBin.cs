namespace Unity.Performance
{
    /// <summary>
    /// One bin of a histogram: its upper bound v and the count f of values in it.
    /// </summary>
    [System.Serializable]
    public struct ValueBin
    {
        public float v;
        public int f;
    }
}
