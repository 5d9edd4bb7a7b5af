/*
 * Serializable build menu records: a full filter with display name, icon and active flag; a
 * category, subcategory and filter triple that names one to hide; and an icon for a theme and
 * seasonal filter pair.
 */
using System;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Database
{
    [Serializable]
    public class BuildMenuFilter
    {
        public CategoryEnum category;
        public SubCategoryEnum subCategory;
        public FilterEnum filter;
        public string filterString;
        public bool isActive;
        public string displayName;
        public string icon;

        public BuildMenuFilter()
        {
        }

        // Copy constructor
        public BuildMenuFilter(BuildMenuFilter buildMenuFilter)
        {
            // Field-by-field copy; strings are immutable, so the copy shares no mutable state with
            // the source. A null argument throws NullReferenceException.
            category = buildMenuFilter.category;
            subCategory = buildMenuFilter.subCategory;
            filter = buildMenuFilter.filter;
            filterString = buildMenuFilter.filterString;
            isActive = buildMenuFilter.isActive;
            displayName = buildMenuFilter.displayName;
            icon = buildMenuFilter.icon;
        }
    }

    [Serializable]
    public class BuildMenuFilterToHide
    {
        public CategoryEnum category;
        public SubCategoryEnum subCategory;
        public FilterEnum filter;
    }
    
    [Serializable]
    public class SeasonalThemeIcons
    {
        public FilterEnum theme;
        public FilterEnum seasonal;
        public string icon;
    }
}
