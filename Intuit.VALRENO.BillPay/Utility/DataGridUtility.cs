/*
 * Captures a WPF DataGrid's column sort state and reapplies it later. SaveSorting fills the
 * caller's DataGridSortDescription. RestoreSorting reads that object back onto the grid's default
 * collection view and its column headers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Intuit.VALRENO.BillPay.Utility
{ 
    static class DataGridUtility
    {
        public static void SaveSorting(DataGrid grid, ref DataGridSortDescription sortDescription)
        {
            // Every column is recorded, with unsorted ones stored as null, so a restore can also
            // clear their arrows. Only sorted columns produce a SortDescription, in column order,
            // using SortMemberPath as the property name.
            IDictionary<DataGridColumn, ListSortDirection?> sortDirections = new Dictionary<DataGridColumn, ListSortDirection?>();
            SortDescriptionCollection sortDescriptions = new SortDescriptionCollection();
            foreach (var column in grid.Columns)
            {
                sortDirections.Add(column, column.SortDirection);
                if (column.SortDirection != null)
                {
                    SortDescription sd = new SortDescription();
                    sd.PropertyName = column.SortMemberPath;
                    sd.Direction = column.SortDirection.Value;
                    sortDescriptions.Add(sd);
                }
            }
            sortDescription.sortDescriptions = sortDescriptions;
            sortDescription.sortDirections = sortDirections;
        }

        public static void RestoreSorting(DataGrid grid, ref DataGridSortDescription sortDescription)
        {
            // When no column was sorted at save time, nothing is restored and the view and headers
            // stay as they are.
            if (sortDescription.sortDescriptions != null && sortDescription.sortDescriptions.Count > 0)
            {
                // The saved descriptions are added to the default view of ItemsSource, and Refresh
                // then re-sorts the items.
                ICollectionView cv = CollectionViewSource.GetDefaultView(grid.ItemsSource);
                sortDescription.sortDescriptions.ToList().ForEach(x => { cv.SortDescriptions.Add(x); });
                cv.Refresh();
                // Header sort arrows are set again from the saved map; columns missing from the
                // map keep their current direction.
                foreach (var column in grid.Columns)
                {
                    if (sortDescription.sortDirections.ContainsKey(column))
                    {
                        column.SortDirection = sortDescription.sortDirections[column];
                    }
                }
            }
        }
    }
}
