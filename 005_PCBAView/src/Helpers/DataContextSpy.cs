/*
 * A Freezable that picks up the data context of wherever it is placed, through an empty binding on
 * a DataContext property shared with FrameworkElement. It also exposes the application's localized
 * string table for bindings.
 */
using PCBA.Data.Localization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace PCBA.View.Helpers
{
    public class DataContextSpy : Freezable
    {
        #region PUBLIC PROPERTY DependencyProperty
        public static readonly DependencyProperty DataContextProperty =
            FrameworkElement.DataContextProperty.AddOwner(typeof(DataContextSpy));
        public Dictionary<string, string> Localizer { get { return AppLocalization.Instance.LocalizedValues; } }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public DataContextSpy()
        {
            // A Binding with no path yields the source object itself, which is the inherited data
            // context.
            BindingOperations.SetBinding(this, DataContextProperty, new Binding());
        }

        protected override Freezable CreateInstanceCore()
        {
            // Freezable requires this factory to create fresh instances when it is cloned.
            return new DataContextSpy();
        }
        #endregion
    }
}
