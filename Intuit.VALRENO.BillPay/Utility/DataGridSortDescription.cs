/*
 * Holds a SortDescriptionCollection alongside a dictionary mapping each DataGridColumn to a
 * nullable ListSortDirection, both as public mutable fields.
 */
namespace Intuit.VALRENO.BillPay.Utility
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Controls;

    internal struct DataGridSortDescription
    {
        public SortDescriptionCollection sortDescriptions;
        public IDictionary<DataGridColumn, ListSortDirection?> sortDirections;
    }
}
