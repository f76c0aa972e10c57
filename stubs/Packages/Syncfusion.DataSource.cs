// Stand-in for Syncfusion.DataSource: a plain pass-through, DisplayItems is Source in order (the app
// sets no sort, group or filter). Only the members the app calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        public object Source { get; set; }

        public IList DisplayItems => (Source as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
    }
}

namespace Syncfusion.DataSource.Extensions
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Syncfusion.DataSource.Helper
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Syncfusion.XForms.Buttons
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Syncfusion.XForms.ComboBox
{
    internal class NamespacePlaceholder
    {
    }
}
