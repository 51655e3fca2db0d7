/*
 * Re-sorting is handed to the grid's DataContext: whenever the attached DataGrid's ItemsSource
 * changes, or SortDescriptions is set, a public method named RestoreSorting is looked up by
 * reflection on the DataContext and invoked with the grid. OnAttached and OnDetaching add and
 * remove the same ItemsSource handler, and any exception along the way is logged rather than
 * thrown.
 */
namespace Intuit.VALRENO.BillPay.Helper
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using Intuit.Dalvevik.Quicken.Interface;
    using Intuit.Dalvevik.Quicken.Interface.ErrorReport;


    using System.Windows.Interactivity;


    public class DataGridSortBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// The descriptions themselves are never read here; only a change of value matters, because
        /// it triggers the same reflection call.
        /// </summary>
        public static readonly DependencyProperty SortDescriptionsProperty =
                DependencyProperty.Register("SortDescriptions", typeof(IEnumerable<SortDescription>), typeof(DataGridSortBehavior), new FrameworkPropertyMetadata(null, SortDescriptionsPropertyChanged));

        public IEnumerable<SortDescription> SortDescriptions
        {
            get { return (IEnumerable<SortDescription>)GetValue(SortDescriptionsProperty); }
            set { SetValue(SortDescriptionsProperty, value); }
        }

        protected override void OnAttached()
        {
            var dpd = DependencyPropertyDescriptor.FromProperty(DataGrid.ItemsSourceProperty, typeof(DataGrid));

            if (dpd != null)
            {
                dpd.AddValueChanged(this.AssociatedObject, this.OnItemsSourceChanged);
            }
        }

        protected override void OnDetaching()
        {
            var dpd = DependencyPropertyDescriptor.FromProperty(DataGrid.ItemsSourceProperty, typeof(DataGrid));

            if (dpd != null)
            {
                dpd.RemoveValueChanged(this.AssociatedObject, this.OnItemsSourceChanged);
            }
        }

        /// <summary>
        /// Changing SortDescriptions reapplies sorting through the same path, passing the grid as
        /// sender.
        /// </summary>
        private static void SortDescriptionsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // If this fires before attachment, AssociatedObject is null, so the cast yields null
            // and the DataContext access throws, which the catch below logs.
            if (d is DataGridSortBehavior)
            {
                ((DataGridSortBehavior)d).OnItemsSourceChanged(((DataGridSortBehavior)d).AssociatedObject, EventArgs.Empty);
            }
        }

        public void OnItemsSourceChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                DataGrid dataGrid = (DataGrid)sender;
                // A null DataContext throws here and is logged; the grid is left unsorted.
                Type objType = dataGrid.DataContext.GetType();
                MethodInfo methodInfo = objType.GetMethod("RestoreSorting");
                if (methodInfo != null)
                {
                    // RestoreSorting must take exactly one parameter that accepts a DataGrid, or
                    // Invoke throws and the error is logged.
                    methodInfo.Invoke(dataGrid.DataContext, new object[] { dataGrid });
                }
            }
            catch (Exception ex)
            {
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(ex.Message, logType.Error);
            }
        }
    }
}
