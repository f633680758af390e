// Stand-in for Actipro's data filters (ActiproSoftware.Windows.Data.Filtering), as TreeListBox applies them.
using System;

namespace ActiproSoftware.Windows.Data.Filtering
{
    public enum DataFilterResult
    {
        Included,                // shown; its children are filtered one by one
        IncludedWithDescendants, // shown with all its descendants, unfiltered
        IncludedByDescendants,   // shown only when one of its descendants is shown
        Excluded                 // hidden with all its descendants
    }

    public abstract class DataFilterBase
    {
        public abstract DataFilterResult Filter(object item, object context);
    }

    public abstract class StringFilterBase : DataFilterBase
    {
        public string Value { get; set; }

        // True when text contains value (ignoring case), or when value is empty.
        protected static bool FilterByString(string text, string value)
        {
            return string.IsNullOrEmpty(value) || (text != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
