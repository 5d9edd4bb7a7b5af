/*
 * Lists the filter categories of a settings view: General, Tech and Languages.
 */
using UnityEngine;

namespace Evrivik.RCTM.Views
{
    public enum SettingViewFilters
    {
        General,
        Tech,
        Languages
    }
}
