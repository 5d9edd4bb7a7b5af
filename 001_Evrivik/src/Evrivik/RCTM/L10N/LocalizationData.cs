/*
 * Pairs a string id with its localized value in a struct marked [Serializable], with both fields
 * public.
 */
using System;

namespace Evrivik.RCTM.L10N
{
    [Serializable]
    public struct LocalizationData
    {
        public string strId;
        public string strValue;
    }
}
